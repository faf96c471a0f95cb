// Stand-in for the copy-protection runtime's licence file (feature key -> expiry date). No licence
// file is decoded here (HostRuntime.LicenseStateTracker.Load refuses), so its entries are refused too.
using System.Collections;
using System.ComponentModel;

namespace LicenseFileLib
{
    public class LicenseFile
    {
        public SortedList GetEntries()
        {
            throw new LicenseException(typeof(LicenseFile));
        }
    }
}
