// Stand-in for DRATELIO.Common.FeedbackReportingService (IFeedbackReportingService,
// FeedbackReportingService): the feedback server can't be had, so the feedback is kept in the local
// log, the main program's %ProgramData%\HearSIM\Logs\Lordevan.log (rating, properties, comment, user
// and session ids, product version), and that counts as sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;

namespace DRATELIO.Common.FeedbackReportingService
{
    public interface IFeedbackReportingService
    {
        Task<(bool success, Exception exception)> SendAsync(int rating, string comment,
            IDictionary<string, string> additionalProperties, string userId, string sessionId);
    }

    public class FeedbackReportingService : IFeedbackReportingService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FeedbackReportingService));

        private readonly string productVersion;

        public FeedbackReportingService(string subscriptionKey, string productVersion, string userId, string sessionId)
        {
            this.productVersion = productVersion;
        }

        /// <summary>
        /// Succeeds once the feedback is in the log; a failure to keep it is handed back.
        /// </summary>
        public Task<(bool success, Exception exception)> SendAsync(int rating, string comment,
            IDictionary<string, string> additionalProperties, string userId, string sessionId)
        {
            if (!Log.IsInfoEnabled)
            {
                return Task.FromResult<(bool, Exception)>((false, new InvalidOperationException("The local log keeps no feedback.")));
            }

            try
            {
                var properties = string.Join(", ", additionalProperties.Select(property => $"{property.Key}={property.Value}"));
                Log.Info($"Feedback kept (no feedback server), version {productVersion}, user {userId}, session {sessionId}: rating {rating}, {properties}, comment: {comment}");
                return Task.FromResult<(bool, Exception)>((true, null));
            }
            catch (Exception exception)
            {
                return Task.FromResult<(bool, Exception)>((false, exception));
            }
        }
    }
}
