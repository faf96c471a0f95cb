// Stand-in for Microsoft.Data.Services.Client (WCF Data Services client): the exception a failed query to a
// data service throws, which the main program's last-chance handler tells apart from other errors.
using System;

namespace Microsoft.Data.Services.Client
{
    public class DataServiceQueryException : InvalidOperationException
    {
    }
}
