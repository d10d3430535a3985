using System;
using System.Net;
using System.Text.Json;
using Fusion.MobileHealthFund.Core.Models;
using Refit;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class take the error from API and displays a singe friendly message. 
    /// e.g when a user authentication, expired token/while loadubg member or application form details
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// To get the generic friendly error message from an api error 
        /// </summary>
        /// <param name="e">The exception object which is either ApiException or Exception.</param>
        /// <returns>The errors in single line message</returns>
        public static string ApiErrorMessage(this Exception e)
        {
            // Stays null unless the error is a 400 response with a body that parses into ApiError,
            // so callers must supply their own fallback text.
            string message = null;

            if (e is ApiException apiException)
            {
                if (apiException.StatusCode == HttpStatusCode.BadRequest && apiException.HasContent)
                {
                    try
                    {
                        // Malformed JSON, or a body of just null that leaves error null, throws
                        // here and is swallowed below, so message stays null.
                        var error = JsonSerializer.Deserialize<ApiError>(apiException.Content);

                        message = error.Message;
                    }
                    catch
                    {
                    }
                }
            }
            return message;
        }
    }
}
