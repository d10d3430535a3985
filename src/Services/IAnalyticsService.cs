/*
 * Declares four analytics calls: logging a named event with optional parameters that default to
 * null, setting the current screen name and class, and setting the user id or a user property.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Services
{
    public interface IAnalyticsService
    {
        void LogEvent(string name, IDictionary<string, object> parameters = null);

        void SetCurrentScreen(string screenName, string screenClass);

        void SetUserId(string userId);

        void SetUserProperty(string name, string value);
    }
}
