// Stand-in for DRATELIO.Common.AutoUpdate.Common.Models.UpdateRequestResult: the answer to an update check.
namespace DRATELIO.Common.AutoUpdate.Common.Models
{
    public class UpdateRequestResult
    {
        public bool UpdateAvailable { get; set; }

        /// <summary>
        /// The version offered.
        /// </summary>
        public string Version { get; set; }

        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Where the offered version's file (installer or firmware) is downloaded from.
        /// </summary>
        public string FilePath { get; set; }
    }
}
