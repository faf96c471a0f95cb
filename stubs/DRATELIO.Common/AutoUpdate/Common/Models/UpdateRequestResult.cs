// Stand-in for DRATELIO.Common.AutoUpdate.Common.Models.UpdateRequestResult: the answer to an update check.
namespace DRATELIO.Common.AutoUpdate.Common.Models
{
    public class UpdateRequestResult
    {
        public bool UpdateAvailable { get; set; }
    }
}
