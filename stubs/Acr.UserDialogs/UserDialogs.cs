// Stands for the Acr.UserDialogs library: the dialog service interface, its config types and the
// static instance, with only the members the core calls.
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public static class UserDialogs
    {
        /// <summary>The dialog service; set by the host.</summary>
        public static IUserDialogs Instance { get; set; }
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }
}
