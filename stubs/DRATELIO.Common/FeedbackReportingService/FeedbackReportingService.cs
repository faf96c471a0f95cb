// Stand-in for DRATELIO.Common.FeedbackReportingService (IFeedbackReportingService,
// FeedbackReportingService): the feedback server can't be had, so sending always fails and says why;
// the feedback is kept in the local log.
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

        public FeedbackReportingService(string subscriptionKey, string productVersion, string userId, string sessionId)
        {
        }

        public Task<(bool success, Exception exception)> SendAsync(int rating, string comment,
            IDictionary<string, string> additionalProperties, string userId, string sessionId)
        {
            var properties = string.Join(", ", additionalProperties.Select(property => $"{property.Key}={property.Value}"));
            Log.Info($"Feedback not sent (no feedback server): rating {rating}, {properties}, comment: {comment}");
            return Task.FromResult<(bool, Exception)>((false, new InvalidOperationException("There is no feedback server; the feedback was not sent.")));
        }
    }
}
