/*
 * Gives widget view models shared services, status flags and wrappers that run asynchronous data
 * calls and turn their failures into display state. The constructor copies each service from an
 * IBvmConstructor, reads the current sign-in, connectivity, suspension and inbox state, and
 * subscribes to sign-in and inbox events so those flags follow later changes. DataCall runs a data
 * function with a token from one shared cancellation source, toggles IsBusy, and maps failures
 * onto AlertText, ErrorText and a RetryFunction that reruns the same call; BackgroundDataCall only
 * logs failures. ContactFund fetches contact details through DataCall and then dials, offers to
 * copy the number, or offers an email. Change notifications for the auto-properties come from
 * PropertyChanged weaving, with RaisePropertyChanged for raising them by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

using MvvmCross.Commands;

using PropertyChanged;

using Polly.Timeout;

using Refit;

using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

// Only the widgets are woven: the screens and models raise their own changes in their setters.
[assembly: FilterType("Fusion.MobileHealthFund.Core.ViewModels.Widgets.")]

namespace Fusion.MobileHealthFund.Core.ViewModels.Widgets
{
    public abstract class BaseWidgetViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One source serves every DataCall on this widget that has no token override, so starting
        /// such a call cancels the one before it.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        protected IDataService DataService { get; }
        protected IGlobalSettings GlobalSettings { get; }
        protected IUserSettings UserSettings { get; }

        protected IUserDialogs UserDialogs { get; }
        protected IPermissions Permissions { get; }
        protected IDeviceInfo DeviceInfo { get; }
        protected IConnectivity Connectivity { get; }
        protected IVersionTracking VersionTracking { get; }
        protected IBrowser Browser { get; }
        protected IEmail Email { get; }
        protected IPhoneDialer PhoneDialer { get; }
        protected IClipboard Clipboard { get; }
        protected ILauncher Launcher { get; }

        protected ICreditCardHelper CreditCardHelper { get; }
        protected IFilePicker FilePicker { get; }

        protected ICrashService CrashService { get; }
        protected IAuthenticationHelper Authentication { get; }
        protected IAnalyticsService AnalyticsService { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Takes the name of the member the lambda reads, so () =&gt; Title raises "Title"; a body
        /// that is not a plain member access fails the cast with InvalidCastException.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property) => RaisePropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

        public BaseWidgetViewModel(IBvmConstructor constructor)
        {
            this.AnalyticsService = constructor.AnalyticsService;
            this.DataService = constructor.DataService;
            this.GlobalSettings = constructor.GlobalSettings;
            this.UserSettings = constructor.UserSettings;
            this.UserDialogs = constructor.UserDialogs;
            this.Permissions = constructor.Permissions;
            this.DeviceInfo = constructor.DeviceInfo;
            this.Connectivity = constructor.Connectivity;
            this.VersionTracking = constructor.VersionTracking;
            this.Browser = constructor.Browser;
            this.Email = constructor.Email;
            this.PhoneDialer = constructor.PhoneDialer;
            this.Clipboard = constructor.Clipboard;
            this.Launcher = constructor.Launcher;
            this.CreditCardHelper = constructor.CreditCardHelper;
            this.FilePicker = constructor.FilePicker;
            this.CrashService = constructor.CrashService;
            this.Authentication = constructor.AuthenticationHelper;

            // Flags are seeded here because the event handlers below only fire on later changes.
            IsAuthenticated = Authentication.IsAuthenticated;

            // On an Unknown platform IsNotConnected keeps its default of false, so the widget is
            // treated as online.
            if (DeviceInfo.Platform != DevicePlatform.Unknown)
                IsNotConnected = Connectivity.NetworkAccess != NetworkAccess.Internet;

            // A suspended flag in settings counts only while signed in; a signed-out user never
            // shows as suspended.
            IsMembershipSuspended = UserSettings.IsMembershipSuspended && Authentication.IsAuthenticated;

            InboxHasNewMessages = InboxHelper.HasNewMessages;

            // A widget has no view lifecycle of its own, so it follows sign-in and the inbox from the start.
            Authentication.AuthenticatedChanged += AuthenticatedChanged;
            InboxHelper.NewMessagesChanged += InboxHasNewMessagesChanged;
        }

        public bool IsInitialised { get; set; }

        /// <summary>
        /// Overrides that do not call this base leave IsInitialised false.
        /// </summary>
        public virtual async Task Initialize()
        {
            IsInitialised = true;
            await Task.CompletedTask;
        }

        public virtual async Task Refresh()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Runs dataFunc without touching IsBusy, AlertText or RetryFunction; cancellation is
        /// ignored and any other exception is logged, and onSuccess runs only when dataFunc
        /// completes.
        /// </summary>
        internal async Task BackgroundDataCall(Func<CancellationToken, Task> dataFunc, CancellationToken cancellationToken, Action onSuccess = null)
        {
            try
            {
                await dataFunc.Invoke(cancellationToken);

                onSuccess?.Invoke();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                CrashService.LogException(ex);
            }
        }

        /// <summary>
        /// Returns default(T) whenever dataFunc is cancelled or throws. On failure onError runs
        /// before the exception is logged, and neither callback runs on cancellation.
        /// </summary>
        internal async Task<T> BackgroundDataCall<T>(Func<CancellationToken, Task<T>> dataFunc, CancellationToken cancellationToken, Action<T> onSuccess = null, Action onError = null)
        {
            var data = default(T);

            try
            {
                data = await dataFunc.Invoke(cancellationToken);

                onSuccess?.Invoke(data);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)

            {
                onError?.Invoke();
                CrashService.LogException(ex);
            }

            return data;
        }

        /// <summary>
        /// The first catch clause whose filter matches handles the exception, so a BadRequest
        /// without content skips its clause and reaches the general one. IsBusy is cleared only
        /// when no exception escapes the catches, for example one thrown by onError.
        /// </summary>
        internal async Task DataCall(Func<CancellationToken, Task> dataFunc, Func<Task> onSuccess = null, Func<Exception, Task> onError = null, bool setBusy = true)
        {
            var cancellationToken = default(CancellationToken);

            if (setBusy)
                IsBusy = true;

            try
            {
                // A new attempt starts with no alert, so an earlier failure's message does not
                // outlive the retry.
                if (!String.IsNullOrWhiteSpace(AlertText))
                    AlertText = String.Empty;

                // The earlier source is only scheduled to cancel 2000 ms from now, so a call
                // started before this one keeps running for up to two seconds before its token
                // trips.
                if (_cancellationTokenSource != null)
                    _cancellationTokenSource.CancelAfter(2000);

                   _cancellationTokenSource = new CancellationTokenSource();

                cancellationToken = _cancellationTokenSource.Token;

                // The token comes from the source created just above, so this call is cancelled by
                // a later DataCall, not by its own start.
                await dataFunc.Invoke(cancellationToken);

                if (onSuccess != null)
                    await onSuccess.Invoke();
            }
            catch (OperationCanceledException)
            {
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.BadRequest && e.HasContent)
            {
                // With no onError, a server message found in the body goes to ErrorText with no
                // retry; an unreadable body is logged and shown as the generic alert with a retry.
                if (onError == null)
                {
                    var apiErrorMessage = GetApiErrorMessage(e);
                    if (String.IsNullOrWhiteSpace(apiErrorMessage))
                    {
                        CrashService.LogException(e);

                        // The retry closure captures the same arguments, so RetryFunction reruns
                        // this exact call.
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);

                        AlertText = Resources.UnknownErrorMessage;
                    }
                    else
                        ErrorText = apiErrorMessage;
                }
                else
                    await onError.Invoke(e);
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // Rate limiting is not logged; the user gets a retry and a message instead.
                if (onError == null)
                {
                    RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                    AlertText = Resources.YouHaveMadeTooManyRequest;
                }
                else
                    await onError.Invoke(e);
            }
            catch (Exception ex)
            {
                // On Android, a failure that arrives after this call's token was cancelled is
                // dropped without logging or alert; on other platforms it is handled in full.
                if (!(DeviceInfo.Platform == DevicePlatform.Android && cancellationToken.IsCancellationRequested))
                {
                    CrashService.LogException(ex);

                    if (onError == null)
                    {
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        // Only Polly's TimeoutRejectedException gets the timeout text plus the
                        // connection hint; every other failure gets the generic message.
                        AlertText = ex is TimeoutRejectedException ? $"{Resources.TimeoutErrorMessage} {Resources.PleaseCheckYourConnectionAndTryAgain}" : Resources.UnknownErrorMessage;
                    }
                    else
                        await onError.Invoke(ex);
                }
            }

            if (setBusy)
                IsBusy = false;
        }

        /// <summary>
        /// Same error handling as the non-generic DataCall, but returns the data, or default(T)
        /// after any failure or cancellation. A supplied cancellationTokenOverride is used as is
        /// and leaves the shared source untouched.
        /// </summary>
        internal async Task<T> DataCall<T>(Func<CancellationToken, Task<T>> dataFunc, Func<T, Task> onSuccess = null, Func<Exception, Task> onError = null, bool setBusy = true, CancellationToken? cancellationTokenOverride = null)
        {
            var cancellationToken = default(CancellationToken);

            if (setBusy)
                IsBusy = true;

            var data = default(T);

            try
            {
                if (!String.IsNullOrWhiteSpace(AlertText))
                    AlertText = String.Empty;

                if (cancellationTokenOverride != null)
                    cancellationToken = cancellationTokenOverride.Value;
                else
                {
                    if (_cancellationTokenSource != null)
                    {
                        // Unlike the non-generic overload, the earlier source is cancelled at once
                        // and disposed before being replaced.
                        _cancellationTokenSource.Cancel();
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = null;
                    }

                    _cancellationTokenSource = new CancellationTokenSource();

                    cancellationToken = _cancellationTokenSource.Token;
                }

               data = await dataFunc.Invoke(cancellationToken);

                if (onSuccess != null)
                    await onSuccess.Invoke(data);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.BadRequest && e.HasContent)
            {
                if (onError == null)
                {
                    var apiErrorMessage = GetApiErrorMessage(e);
                    if (String.IsNullOrWhiteSpace(apiErrorMessage))
                    {
                        CrashService.LogException(e);

                        // The retry closure omits cancellationTokenOverride, so a retry always
                        // draws a new token from the shared source.
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);

                        AlertText = Resources.UnknownErrorMessage;
                    }
                    else
                        ErrorText = apiErrorMessage;
                }
                else
                    await onError.Invoke(e);
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.TooManyRequests)
            {
                if (onError == null)
                {
                    RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                    AlertText = Resources.YouHaveMadeTooManyRequest;
                }
                else
                    await onError.Invoke(e);
            }
            catch (Exception ex)
            {
                if (!(DeviceInfo.Platform == DevicePlatform.Android && cancellationToken.IsCancellationRequested))
                {
                    CrashService.LogException(ex);

                    if (onError == null)
                    {
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        AlertText = ex is TimeoutRejectedException ? $"{Resources.TimeoutErrorMessage} {Resources.PleaseCheckYourConnectionAndTryAgain}" : Resources.UnknownErrorMessage;
                    }
                    else
                        await onError.Invoke(ex);
                }
            }

            if (setBusy)
                IsBusy = false;

            return data;
        }

        /// <summary>
        /// Returns null when the exception has no content, when the body is not valid JSON for
        /// ApiError, when it deserializes to null (the Message access throws and is caught) or when
        /// Message is empty.
        /// </summary>
        internal string GetApiErrorMessage(ApiException apiException)
        {
            string message = null;
            if (apiException.HasContent)
            {
                try
                {
                    var error = JsonSerializer.Deserialize<ApiError>(apiException.Content);
                    message = error.Message;
                }
                catch
                {
                }
            }

            return message;
        }

        public virtual string Title { get; }

        public string ErrorText { get; set; }

        public string AlertText { get; set; }

        public string SuccessText { get; set; }

        /// <summary>
        /// Set by DataCall on a failure it handles itself, then left in place; a later successful
        /// call does not clear it.
        /// </summary>
        public Func<Task> RetryFunction { get; set; }

        public bool IsBusy { get; set; }

        public bool PreventBackOnIsBusy { get; set; }

        /// <summary>
        /// A new command is built on each read of this property.
        /// </summary>
        public IMvxAsyncCommand ContactCommand => new MvxAsyncCommand(ContactFund);

        public bool IsNotConnected { get; set; }

        public bool IsAuthenticated { get; private set; }

        public bool IsMembershipSuspended { get; private set; }

        public bool InboxHasNewMessages { get; private set; }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IsNotConnected = e.NetworkAccess != NetworkAccess.Internet;
        }

        /// <summary>
        /// As an event handler it returns void, so whatever raises AuthenticatedChanged does not
        /// wait for OnAuthenticationUpdated to finish.
        /// </summary>
        async void AuthenticatedChanged(object sender, EventArgs e)
        {
            IsAuthenticated = Authentication.IsAuthenticated;
            // Uses the same rule as the constructor: suspension counts only while signed in.
            IsMembershipSuspended = UserSettings.IsMembershipSuspended && Authentication.IsAuthenticated;
            await OnAuthenticationUpdated();
        }

        /// <summary>
        /// Runs after IsAuthenticated and IsMembershipSuspended are updated, so overrides see the
        /// new values.
        /// </summary>
        protected virtual async Task OnAuthenticationUpdated()
        {
            await Task.CompletedTask;
        }

        void InboxHasNewMessagesChanged(object sender, EventArgs e)
        {
            InboxHasNewMessages = InboxHelper.HasNewMessages;
            // InboxHasNewMessages is set first so an override reads the current value.
            OnInboxHasNewMessagesChanged();
        }

        protected virtual void OnInboxHasNewMessagesChanged()
        {
        }

        async Task ContactFund()
        {
            // DataCall clears AlertText and may set its own alert. The widget's existing alert is
            // restored unless a failed contact lookup set one.
            var currentAlert = AlertText;

            // The method group binds to the generic DataCall, so IsBusy is set for the lookup and
            // the result is null when the lookup fails or is cancelled.
            var contactDetails = await DataCall(DataService.GetFundContactDetails);

            if (string.IsNullOrWhiteSpace(AlertText)) { AlertText = currentAlert; }

            if (contactDetails == null)
                return;

            // Dialling needs both a number and an open contact centre; a number while closed takes
            // the else branch, as does an empty number.
            if (!String.IsNullOrWhiteSpace(contactDetails?.PhoneNumber) && contactDetails.IsOpen)
            {
                try
                {
                    // If the dialer throws, for example on a device that cannot place calls, the
                    // number is shown in a dialog offering to copy it to the clipboard.
                    PhoneDialer.Open(contactDetails.PhoneNumber);
                }
                catch
                {
                    var confirmClipboard = await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Title = Resources.Phone,
                        Message = contactDetails.PhoneNumber,
                        CancelText = Resources.Close,
                        OkText = Resources.Copy
                    });
                    if (confirmClipboard)
                    {
                        await Clipboard.SetTextAsync(contactDetails.PhoneNumber);
                    }
                }
            }
            else
            {
                // Android shows the closed notice as the message with no title; other platforms
                // show it as the title with no message.
                var confirmContact = await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Title = DeviceInfo.Platform == DevicePlatform.Android ? null : Resources.ContactCentreIsCurrentlyCloseMessage,
                    Message = DeviceInfo.Platform == DevicePlatform.Android ? Resources.ContactCentreIsCurrentlyCloseMessage : null,
                    CancelText = Resources.Cancel,
                    OkText = Resources.Yes
                });
                if (confirmContact)
                {
                    // Agreeing with no email address on record closes the dialog and does nothing.
                    if (!String.IsNullOrWhiteSpace(contactDetails?.EmailAddress))
                    {
                        // The email is plain text with a fixed subject and empty body, addressed
                        // only to the fund's address.
                        var message = new EmailMessage
                        {
                            To = new List<string> { contactDetails.EmailAddress },
                            Subject = "General Enquiry",
                            Body = "",
                            BodyFormat = EmailBodyFormat.PlainText
                        };
                        await Email.ComposeAsync(message);
                    }
                }
            }
        }
    }
}
