using System;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class handles Inbox messages notifications.
    /// </summary>
    public class InboxHelper
    {
        /// <summary>
        /// Static, so one flag and one event serve the whole app; subscribers stay referenced by
        /// the event until they unsubscribe.
        /// </summary>
        private static bool _hasNewMessages;
        
        /// <summary>
        /// Whether new messages have been retrieved or requested.
        /// </summary>
        public static bool HasNewMessages
        {
            get
            {
                return _hasNewMessages;
            }
            set
            {
                // Raised only on an actual change, with a null sender, on the thread that set the
                // value.
                if (_hasNewMessages != value)
                {
                    _hasNewMessages = value;
                    NewMessagesChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// NewMessagesChanged event handler, that's invoked when the new messages flag changes.
        /// </summary>
        public static event EventHandler NewMessagesChanged;
    }
}
