// Stand-in for the copy-protection runtime's type lookup by metadata token. The tokens name types of
// the original protected build, not of this one, so the lookup refuses.
using System;
using System.ComponentModel;

namespace ResourceLocator
{
    public static class ResourceStrings
    {
        public static RuntimeTypeHandle GetTypeHandle(int token)
        {
            throw new LicenseException(typeof(ResourceStrings));
        }
    }
}
