/*
 * Base view model that every screen builds on. It takes its services from one constructor bundle,
 * tracks connectivity, sign-in, membership suspension and inbox state, and runs server calls
 * through DataCall and BackgroundDataCall. DataCall holds one cancellation source per view model,
 * which it replaces on each call and which ViewDisappeared cancels. It turns failures into
 * AlertText, ErrorText and RetryFunction for the view, or hands them to an onError callback, and
 * on a 401 outside the login-flow screens it opens sign-in and repeats the call if login succeeds.
 * ViewAppearing subscribes to the connectivity, authentication and inbox events and
 * ViewDisappeared unsubscribes, while the shared commands open contact, terms, payment, rebate and
 * URL targets.
 */
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Polly.Timeout;
using Refit;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Fusion.MobileHealthFund.Core.ViewModels.ChangePassword;
using Fusion.MobileHealthFund.Core.ViewModels.PersonVerification;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// This is the base class for all viewmodels to inherit
    /// Add things that are for all viewmodels here
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        /// <summary>
        /// Source for the token of the latest DataCall that had no token override. DataCall
        /// replaces it, CancelCurrentDataCall cancels it, and ViewDisappeared cancels, disposes and
        /// clears it. It is null before the first call and after the view disappears.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Backing field for IsInitialised; only Initialize sets it true, after base initialisation
        /// has finished.
        /// </summary>
        bool _initialised;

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
        protected IMediaPicker MediaPicker { get; }

        /// <summary>
        /// Raises a change only when the value differs, so a view can bind to it and wait for setup
        /// to end.
        /// </summary>
        public bool IsInitialised
        {
            get => _initialised;
            set
            {
                if (_initialised == value) { return; }
                _initialised = value;
                RaisePropertyChanged(() => IsInitialised);
            }
        }

        /// <summary>
        /// Read from FundConfiguration on every access; ContactFund uses it to choose the enquiry
        /// web view over composing an email.
        /// </summary>
        protected bool UseEnquiriesInsteadOfEmail => FundConfiguration.UseEnquiriesInsteadOfEmail;
        protected bool UsesNewMfaRegisterAndResetPasswordFlows => FundConfiguration.Authentication.UsesNewMfaRegisterAndResetPasswordFlows;

        public BaseViewModel(IBvmConstructor constructor)
        {
            _navigationService = constructor.NavigationService;
            AnalyticsService = constructor.AnalyticsService;
            DataService = constructor.DataService;
            GlobalSettings = constructor.GlobalSettings;
            UserSettings = constructor.UserSettings;
            UserDialogs = constructor.UserDialogs;
            Permissions = constructor.Permissions;
            DeviceInfo = constructor.DeviceInfo;
            Connectivity = constructor.Connectivity;
            VersionTracking = constructor.VersionTracking;
            Browser = constructor.Browser;
            Email = constructor.Email;
            PhoneDialer = constructor.PhoneDialer;
            Clipboard = constructor.Clipboard;
            Launcher = constructor.Launcher;
            CreditCardHelper = constructor.CreditCardHelper;
            FilePicker = constructor.FilePicker;
            CrashService = constructor.CrashService;
            Authentication = constructor.AuthenticationHelper;
            MediaPicker = constructor.MediaPicker;

            // Snapshot for the first binding; while the view is visible, AuthenticatedChanged
            // keeps it in step with the helper.
            IsAuthenticated = Authentication.IsAuthenticated;

            // Connectivity is only consulted on a known platform; on DevicePlatform.Unknown,
            // IsNotConnected stays false.
            if (DeviceInfo.Platform != DevicePlatform.Unknown)
            {
                IsNotConnected = Connectivity.NetworkAccess != NetworkAccess.Internet;
            }
            // Suspension only counts while signed in: a stored suspended flag with a signed-out
            // user gives false.
            IsMembershipSuspended = UserSettings.IsMembershipSuspended && Authentication.IsAuthenticated;

            // Read once here; later changes arrive through InboxHelper.NewMessagesChanged, which
            // is only subscribed while the view is visible.
            InboxHasNewMessages = InboxHelper.HasNewMessages;
        }

        protected IDataService DataService { get; }

        protected IGlobalSettings GlobalSettings { get; }

        /// <summary>
        /// IsInitialised turns true only after base.Initialize completes; if that call throws, the
        /// flag stays false.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            IsInitialised = true;
        }

        /// <summary>
        /// On iOS 14 or later the request goes through the polling helper, which returns once the
        /// status is no longer Unknown. Other platforms await RequestAsync directly.
        /// </summary>
        internal async Task<PermissionStatus> RequestLocationPermissionsStatusAsync()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 14)
            {
                return await RequestPermissionsStatus<Permissions.LocationWhenInUse>();
            }
            else
            {
                return await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
        }

        /// <summary>
        /// Starts the permission request without awaiting it, then checks the status every 50 ms
        /// and returns the first value other than Unknown. The loop has no limit of its own, so it
        /// ends only when the status changes.
        /// </summary>
        private async Task<PermissionStatus> RequestPermissionsStatus<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            // The task is discarded on purpose; the result comes from polling CheckStatusAsync,
            // not from this request.
            _ = Permissions.RequestAsync<TPermission>();

            while (true)
            {
                var status = await Permissions.CheckStatusAsync<TPermission>();

                if (status != PermissionStatus.Unknown)
                {
                    return status;
                }

                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Cancels the token of the latest DataCall that created a source, and does nothing when
        /// there is none. The source is neither disposed nor cleared here; the next DataCall
        /// replaces it.
        /// </summary>
        internal void CancelCurrentDataCall()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Silent variant: it never touches IsBusy, AlertText or RetryFunction. Cancellation is
        /// ignored and any other exception goes to CrashService. onSuccess runs only after dataFunc
        /// completes, and an exception thrown by onSuccess itself is caught and logged the same
        /// way.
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
        /// Returns the data, or default(T) when the call is cancelled or fails before data is
        /// assigned. onError runs only for failures that are not cancellations, and it runs before
        /// logging. If onSuccess throws, data was already assigned, so that data is still returned.
        /// </summary>
        internal async Task<T> BackgroundDataCall<T>(Func<CancellationToken, Task<T>> dataFunc, CancellationToken cancellationToken, Action<T> onSuccess = null, Action onError = null)
        {
            T data = default;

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
        /// Uses CancellationToken.None, so neither CancelCurrentDataCall nor ViewDisappeared can
        /// stop these calls.
        /// </summary>
        internal Task BackgroundDataCall(Func<CancellationToken, Task> dataFunc) => BackgroundDataCall(dataFunc, CancellationToken.None);

        /// <summary>
        /// Passes no onError, so failures through this overload are only logged.
        /// </summary>
        internal Task<T> BackgroundDataCall<T>(Func<CancellationToken, Task<T>> dataFunc, Action<T> onSuccess = null) => BackgroundDataCall(dataFunc, CancellationToken.None, onSuccess);

        /// <summary>
        /// Foreground call. It optionally shows busy, clears any alert, swaps in a new cancellation
        /// source, runs dataFunc and then onSuccess, and maps failures by type. The catch blocks
        /// are tried in order, so cancellation is checked before the specific ApiException status
        /// codes, which are checked before the general handler.
        /// </summary>
        internal async Task DataCall(Func<CancellationToken, Task> dataFunc, Func<Task> onSuccess = null, Func<Exception, Task> onError = null, bool setBusy = true)
        {
            // Declared outside the try so the general catch can test whether this call's own token
            // was cancelled.
            CancellationToken cancellationToken = default;

            if (setBusy) { IsBusy = true; }

            try
            {
                // Clears a previous failure's alert so it does not stay up beside a new result;
                // ContactFund saves and restores the alert around its call because of this.
                if (!string.IsNullOrWhiteSpace(AlertText))
                {
                    AlertText = string.Empty;
                }

                // The old source is not cancelled at once: it is set to cancel in 2000 ms and then
                // dropped from the field, so a call still running gets up to two seconds to
                // finish.
                if (_cancellationTokenSource != null)
                {
                    //We cancel any delayed ones
                    _cancellationTokenSource.CancelAfter(2000);
                }

                //New cancel token
                _cancellationTokenSource = new CancellationTokenSource();
                // The token is captured locally, so the catch blocks see this call's token even if
                // a later DataCall replaces the field in the meantime.
                cancellationToken = _cancellationTokenSource.Token;

                await dataFunc.Invoke(cancellationToken);

                if (onSuccess != null) { await onSuccess.Invoke(); }
            }
            catch (OperationCanceledException ex) //Task Cancelled
            {
                //Do nothing, just dont show error
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized) //401
            {
                // 401 on sign-in, register, MFA, change-password, reset-password and person
                // verification code screens is part of the login flow itself, so it goes only to
                // onError. With no onError it is swallowed and no alert is set.
                if (this is SignInViewModel
                    || this is RegisterViewModel
                    || this is RegisterEnterPasswordViewModel
                    || this is RegisterNoCommunicationViewModel
                    || this is RegisterPasswordCodeErrorViewModel
                    || this is RegisterEnterPasswordViewModel
                    || this is RegisterSelectCommunicationViewModel
                    || this is MFACodeEntryViewModel
                    || this is MFACodeDeliverySelectionViewModel
                    || this is CurrentPasswordViewModel 
                    || this is NewPasswordViewModel 
                    || this is ResetPasswordSubmitViewModel
                    || this is ResetPasswordCodeEntryViewModel 
                    || this is PersonVerificationCodeEntryViewModel
                    || this is ResetPasswordVerificationViewModel 
                    || this is ResetPasswordSelectCommunicationViewModel)
                {
                    //We are on the sign in page, just pass errors on as this is part of login process
                    if (onError != null) { await onError.Invoke(ex); }
                }
                else
                {
                    // Marks the stored token as expired at the current time before sign-in is
                    // shown.
                    UserSettings.TokenExpires = DateTimeOffset.UtcNow;

                    // The parameters stay null on devices; only DevicePlatform.Unknown passes
                    // IsFromWebExpire = true to the sign-in screen.
                    ViewModelNavigationParameters vmParameters = null;

                    if (DeviceInfo.Platform == DevicePlatform.Unknown)
                    {
                        vmParameters = new ViewModelNavigationParameters() { IsFromWebExpire = true };
                    }

                    // Waits until the sign-in view model closes with a SignInResult; a null result
                    // counts as a failed login through the ?? false below.
                    var loginResult = await _navigationService.Navigate<SignInViewModel, ViewModelNavigationParameters, SignInResult>(vmParameters);

                    // A successful login reruns the whole DataCall with the same arguments, so a
                    // second 401 opens sign-in again. The inner call sets and clears IsBusy itself
                    // before the outer call clears it again.
                    if (loginResult?.IsSuccess ?? false)
                    {
                        //We now call again
                        await DataCall(dataFunc, onSuccess, onError, setBusy);
                    }
                    else
                    {
                        // A failed login clears the helper's flag; this view model's
                        // IsAuthenticated is only refreshed through AuthenticatedChanged.
                        Authentication.IsAuthenticated = false;
                    }
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest && ex.HasContent) //400 (So we can show error back from API
            {
                // Reached only for a 400 that has content; a 400 without content falls through to
                // the general catch. With no onError, a readable server message becomes ErrorText,
                // and otherwise the error is logged and a retryable generic alert is shown.
                if (onError == null)
                {
                    var errorMessage = GetApiErrorMessage(ex);

                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        CrashService.LogException(ex);
                        // The lambda captures the same arguments, so the view's retry reruns the
                        // identical call, including the busy and alert handling.
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        AlertText = Resources.UnknownErrorMessage;
                    }
                    else
                    {
                        // This path sets no RetryFunction. ErrorText is also not cleared at the
                        // start of a DataCall; only AlertText is.
                        ErrorText = errorMessage;
                    }
                }
                else
                {
                    await onError.Invoke(ex);
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // A 429 is not logged. Without onError it offers a retry with the
                // too-many-requests message.
                if (onError == null)
                {
                    RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                    AlertText = Resources.YouHaveMadeTooManyRequest;
                }
                else
                {
                    await onError.Invoke(ex);
                }
            }
            catch (Exception ex)
            {
                // On Android, an exception from a call whose token has been cancelled is neither
                // logged nor reported. On every other platform, each exception that reaches this
                // block is logged and then reported as an alert or passed to onError.
                if (DeviceInfo.Platform != DevicePlatform.Android || !cancellationToken.IsCancellationRequested) //2021-02-16 Issue on android with UserDialogs Cancelling requests, it thinks its the same thing as a user cancel
                {
                    CrashService.LogException(ex);

                    if (onError == null)
                    {
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        // A Polly timeout gives the timeout message followed by the connection
                        // hint; any other exception gives the generic message.
                        AlertText = ex is TimeoutRejectedException ? Resources.TimeoutErrorMessage + " " + Resources.PleaseCheckYourConnectionAndTryAgain : Resources.UnknownErrorMessage;
                    }
                    else
                    {
                        await onError.Invoke(ex);
                    }
                }
            }

            // Reached only when no handler throws. An exception from onError escapes before this
            // line and leaves IsBusy true.
            if (setBusy) { IsBusy = false; }
        }

        /// <summary>
        /// Same failure mapping as the non-generic overload, and it returns the data or default(T).
        /// It differs in two ways: an optional token override bypasses the shared source, and
        /// without an override the previous source is cancelled at once rather than after a delay.
        /// </summary>
        internal async Task<T> DataCall<T>(Func<CancellationToken, Task<T>> dataFunc, Func<T, Task> onSuccess = null, Func<Exception, Task> onError = null, bool setBusy = true, CancellationToken? cancellationTokenOverride = default)
        {
            CancellationToken cancellationToken = default;

            if (setBusy) { IsBusy = true; }

            T data = default;

            try
            {
                if (!string.IsNullOrWhiteSpace(AlertText))
                {
                    AlertText = string.Empty;
                }

                // With an override, the shared source is neither replaced nor cancelled, so
                // CancelCurrentDataCall and ViewDisappeared cannot reach this call.
                if (cancellationTokenOverride != null)
                {
                    cancellationToken = cancellationTokenOverride.Value;
                }
                else
                {
                    // A newer generic call cancels the one in flight straight away. If that
                    // earlier call's dataFunc honours its token, it ends in the
                    // OperationCanceledException catch and returns default without an alert.
                    if (_cancellationTokenSource != null)
                    {
                        _cancellationTokenSource.Cancel(); //We stop and dispose
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = null; //Make sure we remove previous one
                    }

                    _cancellationTokenSource = new CancellationTokenSource(); //We create a new one after
                    cancellationToken = _cancellationTokenSource.Token;
                }

                data = await dataFunc.Invoke(cancellationToken);

                if (onSuccess != null) { await onSuccess.Invoke(data); }
            }
            catch (OperationCanceledException ex) //Task Cancelled
            {
                //Do nothing, just dont show error
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized) //401
            {
                // This screen list matches the one in the non-generic overload; a new login-flow
                // screen has to be added to both lists for its 401s to go to onError.
                if (this is SignInViewModel
                    || this is RegisterViewModel
                    || this is RegisterEnterPasswordViewModel
                    || this is RegisterNoCommunicationViewModel
                    || this is RegisterPasswordCodeErrorViewModel
                    || this is RegisterEnterPasswordViewModel
                    || this is RegisterSelectCommunicationViewModel
                    || this is MFACodeEntryViewModel
                    || this is MFACodeDeliverySelectionViewModel
                    || this is CurrentPasswordViewModel
                    || this is NewPasswordViewModel
                    || this is ResetPasswordSubmitViewModel
                    || this is ResetPasswordCodeEntryViewModel
                    || this is PersonVerificationCodeEntryViewModel
                    || this is ResetPasswordVerificationViewModel
                    || this is ResetPasswordSelectCommunicationViewModel)
                {
                    //We are on the sign in page, just pass errors on as this is part of login process
                    if (onError != null) { await onError.Invoke(ex); }
                }
                else
                {
                    UserSettings.TokenExpires = DateTimeOffset.UtcNow;

                    ViewModelNavigationParameters vmParameters = null;

                    if (DeviceInfo.Platform == DevicePlatform.Unknown)
                    {
                        vmParameters = new ViewModelNavigationParameters() { IsFromWebExpire = true };
                    }

                    var loginResult = await _navigationService.Navigate<SignInViewModel, ViewModelNavigationParameters, SignInResult>(vmParameters);

                    // The repeated call passes no cancellationTokenOverride, so it runs on a new
                    // shared source even if the first attempt used an override.
                    if (loginResult?.IsSuccess ?? false)
                    {
                        //We now call again
                        data = await DataCall(dataFunc, onSuccess, onError, setBusy);
                    }
                    else
                    {
                        Authentication.IsAuthenticated = false;
                    }
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest && ex.HasContent) //400 (So we can show error back from API
            {
                if (onError == null)
                {
                    var errorMessage = GetApiErrorMessage(ex);

                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        CrashService.LogException(ex);
                        // The retry lambda discards the returned data and does not carry the token
                        // override over.
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        AlertText = Resources.UnknownErrorMessage;
                    }
                    else
                    {
                        ErrorText = errorMessage;
                    }
                }
                else
                {
                    await onError.Invoke(ex);
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
            {
                if (onError == null)
                {
                    RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                    AlertText = Resources.YouHaveMadeTooManyRequest;
                }
                else
                {
                    await onError.Invoke(ex);
                }
            }
            catch (Exception ex)
            {
                // Same Android cancellation rule as the non-generic overload.
                if (DeviceInfo.Platform != DevicePlatform.Android || !cancellationToken.IsCancellationRequested) //2021-02-16 Issue on android with UserDialogs Cancelling requests, it thinks its the same thing as a user cancel
                {
                    CrashService.LogException(ex);

                    if (onError == null)
                    {
                        RetryFunction = () => DataCall(dataFunc, onSuccess, onError, setBusy);
                        AlertText = ex is TimeoutRejectedException ? Resources.TimeoutErrorMessage + " " + Resources.PleaseCheckYourConnectionAndTryAgain : Resources.UnknownErrorMessage;
                    }
                    else
                    {
                        await onError.Invoke(ex);
                    }
                }
            }

            if (setBusy) { IsBusy = false; }

            // This is default(T), which is null for reference types, after any cancellation or
            // failure; callers such as ContactFund test for null.
            return data;
        }

        /// <summary>
        /// Deserialises the error body as ApiError and returns its Message. A missing body or any
        /// parse or null-access error gives null, and DataCall then falls back to the generic
        /// alert.
        /// </summary>
        internal string GetApiErrorMessage(ApiException apiException)
        {
            string value = null;

            if (apiException.HasContent)
            {
                try
                {
                    value = System.Text.Json.JsonSerializer.Deserialize<Models.ApiError>(apiException.Content).Message;
                }
                catch { }
            }

            return value;
        }

        /// <summary>
        /// Returns the MfaToken only when the Error field equals "mfa_required" exactly, with case
        /// counting. Any other error, a missing body or a parse failure gives null, and parse
        /// failures are also written to the console.
        /// </summary>
        internal string MFARequired(ApiException apiException)
        {
            if (apiException.HasContent)
            {
                try
                {
                    var apiError = System.Text.Json.JsonSerializer.Deserialize<Models.ApiError>(apiException.Content);
                    if (apiError.Error == "mfa_required")
                    {
                        return apiError.MfaToken;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return null;
        }

        #region Standard Items
        /// <summary>
        /// These virtual get-only members default to null or 0 unless a subclass overrides them.
        /// </summary>
        public virtual string Title { get; }
        public virtual string Subtitle { get; }
        public virtual string[] Steps { get; }
        public virtual int CurrentStep { get; }

        /// <summary>
        /// Starts as the Next resource string read when the instance is created; subclasses can
        /// override the property or assign a new value.
        /// </summary>
        string _nextButtonText = Resources.Next;
        public virtual string NextButtonText 
        {
            get => _nextButtonText;
            set
            {
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal)) { return; }
                _nextButtonText = value;
                RaisePropertyChanged(() => NextButtonText);
            }
        }

        public virtual string BackButtonText { get; }
        public virtual string ScreenName { get; }

        /// <summary>
        /// Holds the server message DataCall shows for a 400 with content.
        /// </summary>
        string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal)) { return; }
                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        /// <summary>
        /// Cleared at the start of each DataCall and set, together with RetryFunction, when a call
        /// fails and has no onError.
        /// </summary>
        string _alertText;
        public string AlertText
        {
            get => _alertText;
            set
            {
                if (string.Equals(_alertText, value, StringComparison.Ordinal)) { return; }
                _alertText = value;
                RaisePropertyChanged(() => AlertText);
            }
        }

        string _successText;
        public string SuccessText
        {
            get => _successText;
            set
            {
                if (string.Equals(_successText, value, StringComparison.Ordinal)) { return; }
                _successText = value;
                RaisePropertyChanged(() => SuccessText);
            }
        }

        /// <summary>
        /// Delegate Equals compares target and method. Each failure builds a new closure, so a new
        /// RetryFunction normally raises a change even when it repeats the same call.
        /// </summary>
        Func<Task> _retryFunction;
        public Func<Task> RetryFunction
        {
            get => _retryFunction;
            set
            {
                if (Equals(_retryFunction, value)) { return; }
                _retryFunction = value;
                RaisePropertyChanged(() => RetryFunction);
            }
        }

        /// <summary>
        /// DataCall sets this around a call when setBusy is true.
        /// </summary>
        bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) { return; }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        string _isBusyTitle;
        public string IsBusyTitle
        {
            get => _isBusyTitle;
            set
            {
                if (string.Equals(_isBusyTitle, value, StringComparison.Ordinal)) { return; }
                _isBusyTitle = value;
                RaisePropertyChanged(() => IsBusyTitle);
            }
        }

        string _isBusyDescription;
        public string IsBusyDescription
        {
            get => _isBusyDescription;
            set
            {
                if (string.Equals(_isBusyDescription, value, StringComparison.Ordinal)) { return; }
                _isBusyDescription = value;
                RaisePropertyChanged(() => IsBusyDescription);
            }
        }


        bool _blockOnBackPress;
        public bool PreventBackOnIsBusy
        {
            get => _blockOnBackPress;
            set
            {
                if (_blockOnBackPress == value) { return; }
                _blockOnBackPress = value;
                RaisePropertyChanged(() => PreventBackOnIsBusy);
            }
        }
        #endregion

        public virtual bool CanAccess => true;

        /// <summary>
        /// Each read builds a new command, so bindings receive a fresh instance every time they
        /// read the property.
        /// </summary>
        public virtual IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(() => _navigationService.Close(this));
        /// <summary>
        /// The platform is tested on each read: DevicePlatform.Unknown navigates to the contact
        /// screens, and devices run the phone and email flow in ContactFund.
        /// </summary>
        public IMvxAsyncCommand ContactCommand => DeviceInfo.Platform == DevicePlatform.Unknown ? new MvxAsyncCommand(OpenContactUs) : new MvxAsyncCommand(ContactFund);
        public IMvxAsyncCommand OpenTermsCommand => new AnalyticsAsyncCommand(AnalyticsService, "terms_conditions_pressed", OpenTerms);
        public IMvxAsyncCommand<double> OpenPaymentCommand => new AnalyticsAsyncCommand<double>(AnalyticsService, "payment_amount_entered", OpenPayment);
        public IMvxAsyncCommand ContactUsOnPortalCommand => new MvxAsyncCommand(OpenContactUs);
        public IMvxAsyncCommand OpenRebateCommand => new MvxAsyncCommand(OpenRebate);
        public IMvxAsyncCommand<string> OpenUrlCommand => new MvxAsyncCommand<string>(OpenUrl);

        #region Properties
        bool _isNotConnected;
        public bool IsNotConnected
        {
            get => _isNotConnected;
            set
            {
                if (_isNotConnected == value) { return; }
                _isNotConnected = value;
                RaisePropertyChanged(() => IsNotConnected);
            }
        }

        bool _isAuthenticated;

        /// <summary>
        /// The setter is private; only the constructor and AuthenticatedChanged change the value.
        /// </summary>
        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            private set
            {
                if (_isAuthenticated == value) { return; }
                _isAuthenticated = value;
                RaisePropertyChanged(() => IsAuthenticated);
            }
        }

        bool _isMembershipSuspended;
        public bool IsMembershipSuspended 
        {
            get => _isMembershipSuspended;
            private set
            {
                if (_isMembershipSuspended == value) { return; }
                _isMembershipSuspended = value;
                RaisePropertyChanged(() => IsMembershipSuspended);
            }
        }

        bool _inboxHasNewMessages;
        /// <summary>
        /// When the value changes, the subclass hook runs before the property change is raised, so
        /// an override already sees the new value.
        /// </summary>
        public bool InboxHasNewMessages 
        {
            get => _inboxHasNewMessages;
            private set
            {
                if (_inboxHasNewMessages == value) { return; }
                _inboxHasNewMessages = value;
                OnInboxHasNewMessagesChanged();
                RaisePropertyChanged(() => InboxHasNewMessages);
            }
        }


        #endregion

        /// <summary>
        /// Cached type name that goes to analytics with the screen name; it is computed on the
        /// first appearance.
        /// </summary>
        string _typeName;

        /// <summary>
        /// Refreshes state by calling the handlers directly, which picks up changes made while the
        /// view was hidden, and then subscribes. ViewDisappeared removes the same handlers under
        /// the same platform test, keeping the subscriptions balanced.
        /// </summary>
        public override void ViewAppearing()
        {
            if (string.IsNullOrWhiteSpace(_typeName))
            {
                _typeName = GetType()?.Name;
            }

            // Screens without a ScreenName are not reported to analytics.
            if (!string.IsNullOrWhiteSpace(ScreenName))
            {
                AnalyticsService.SetCurrentScreen(ScreenName, _typeName);
            }
            
            // AuthenticatedChanged is async void, so OnAuthenticationUpdated starts here but is
            // not awaited before appearing continues.
            AuthenticatedChanged(this, EventArgs.Empty);
            InboxHasNewMessagesChanged(this, EventArgs.Empty);

            // Connectivity is subscribed only on a known platform, matching the guard in
            // ViewDisappeared and the constructor.
            if (DeviceInfo.Platform != DevicePlatform.Unknown)
            {
                IsNotConnected = Connectivity.NetworkAccess != NetworkAccess.Internet;
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            

            Authentication.AuthenticatedChanged += AuthenticatedChanged;

            InboxHelper.NewMessagesChanged += InboxHasNewMessagesChanged;

            IsMembershipSuspended = UserSettings.IsMembershipSuspended && Authentication.IsAuthenticated;

            base.ViewAppearing();
        }

        /// <summary>
        /// Unsubscribes the handlers, then cancels and disposes the shared source, so a running
        /// DataCall whose dataFunc honours the token ends silently. Calls made with a token
        /// override or through BackgroundDataCall are not affected.
        /// </summary>
        public override void ViewDisappeared()
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown)
            {
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            Authentication.AuthenticatedChanged -= AuthenticatedChanged;

            InboxHelper.NewMessagesChanged -= InboxHasNewMessagesChanged;

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            base.ViewDisappeared();
        }

        /// <summary>
        /// Keeps IsNotConnected in step with live network changes while the view is visible.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IsNotConnected = e.NetworkAccess != NetworkAccess.Internet;
        }

        /// <summary>
        /// Nothing awaits this handler; an exception from OnAuthenticationUpdated is raised on the
        /// synchronization context, not returned to the event source.
        /// </summary>
        private async void AuthenticatedChanged(object sender, EventArgs e)
        {
            IsAuthenticated = Authentication.IsAuthenticated;
            IsMembershipSuspended = UserSettings.IsMembershipSuspended && Authentication.IsAuthenticated;

            await OnAuthenticationUpdated();
        }

        /// <summary>
        /// Default hook that does nothing. Overrides run after IsAuthenticated and
        /// IsMembershipSuspended have been updated.
        /// </summary>
        protected virtual async Task OnAuthenticationUpdated()
        {
            await Task.CompletedTask;
        }

        private void InboxHasNewMessagesChanged(object sender, EventArgs e)
        {
            // Re-reads the static flag rather than trusting the event arguments, so direct calls
            // from ViewAppearing give the same result.
            InboxHasNewMessages = InboxHelper.HasNewMessages;

            OnInboxHasNewMessagesChanged();
        }

        protected virtual void OnInboxHasNewMessagesChanged() { }

        private async Task ContactFund()
        {
            // DataCall clears AlertText, so the current alert is saved and put back after the
            // lookup unless the lookup set an alert of its own.
            var currentAlert = AlertText;
            // Without an override, this generic DataCall replaces the shared source and cancels
            // any other generic call in flight.
            var contactDetails = await DataCall(DataService.GetFundContactDetails);
            if (string.IsNullOrWhiteSpace(AlertText)) { AlertText = currentAlert; }

            // Null means the lookup failed or was cancelled, and DataCall has already set any
            // alert.
            if (contactDetails == null) { return; }

            // The dialer opens only when a number is present and the contact centre is open. If
            // opening it throws, the user is offered a dialog to copy the number instead.
            if (!string.IsNullOrWhiteSpace(contactDetails?.PhoneNumber) && contactDetails.IsOpen) //This means its open for calling
            {
                try
                {
                    PhoneDialer.Open(contactDetails.PhoneNumber);
                    return;
                }
                catch
                {
                    var copyConfirmed = await UserDialogs.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                    {
                        Title = Resources.Phone,
                        Message = contactDetails.PhoneNumber,
                        CancelText = Resources.Close,
                        OkText = Resources.Copy
                    });

                    if (copyConfirmed)
                    {
                        await Clipboard.SetTextAsync(contactDetails.PhoneNumber);
                    }
                }
            }
            else
            {
                // Otherwise the user is asked whether to send an enquiry. On Android the text goes
                // in Message with no Title, and on other platforms it goes in Title.
                var enquiryConfirmed = await UserDialogs.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                {
                    Title = DeviceInfo.Platform == DevicePlatform.Android ? null : Resources.ContactCentreIsCurrentlyCloseMessage,
                    Message = DeviceInfo.Platform == DevicePlatform.Android ? Resources.ContactCentreIsCurrentlyCloseMessage : null,
                    CancelText = Resources.Cancel,
                    OkText = Resources.Yes
                });

                if (enquiryConfirmed)
                {
                    // The fund configuration chooses the enquiry web view or an email. An email is
                    // composed only when an address is present, so with neither option available
                    // the confirmation leads nowhere.
                    if (UseEnquiriesInsteadOfEmail)
                    {
                        await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
                        {
                            Title = Resources.NewEnquiry,
                            WebViewTarget = WebViewTarget.SubmitEnquiry
                        });
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(contactDetails?.EmailAddress))
                        {
                            var message = new EmailMessage
                            {
                                To = new List<string> { contactDetails.EmailAddress },
                                Subject = "General Enquiry",
                                Body = "",
                                BodyFormat = Xamarin.Essentials.EmailBodyFormat.PlainText
                            };

                            await Email.ComposeAsync(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On DevicePlatform.Unknown it fetches the terms URL and opens it in the browser, falling
        /// back to the in-app terms screen when the call fails or the URL is empty. Devices always
        /// go straight to that screen.
        /// </summary>
        private async Task OpenTerms()
        {
            if (DeviceInfo.Platform == DevicePlatform.Unknown)
            {

                var termsAndConditions = await DataCall(DataService.GetTermsAndConditions);

                if (termsAndConditions != null && !String.IsNullOrEmpty(termsAndConditions.Url))
                {
                    await Browser.OpenAsync(termsAndConditions.Url, BrowserLaunchMode.SystemPreferred);
                }
                else
                {
                    await _navigationService.Navigate<TermsAndConditionsViewModel>();
                }
            }
            else
            {
                await _navigationService.Navigate<TermsAndConditionsViewModel>();
            }
        }

        /// <summary>
        /// Signed-in users get the web contact form; others get the plain contact screen.
        /// </summary>
        async Task OpenContactUs()
        {
            if (IsAuthenticated)
            {
                await _navigationService.Navigate<ContactUsWebViewModel>();
            }
            else
            {
                await _navigationService.Navigate<ContactUsViewModel>();
            }
        }

        /// <summary>
        /// The double is cast to decimal, so 12.5 becomes 12.5m. A NaN or out-of-range amount makes
        /// the cast throw OverflowException before navigation.
        /// </summary>
        async Task OpenPayment(double amount)
        {
            var model = new Models.PaymentModel()
            {
                Amount = (Decimal)amount,
                NeedVerify = true
            };
            await _navigationService.Navigate<Payment.PaymentAmountViewModel, Models.PaymentModel>(model);
        }

        async Task OpenRebate()
        {
            await _navigationService.Navigate<RebateDeclaration.RebateDeclarationDetailsViewModel>();
        }

        /// <summary>
        /// A null URL does nothing. The keyword "contact" in any letter case runs ContactFund
        /// instead of opening a link.
        /// </summary>
        protected async Task OpenUrl(string url)
        {
            if (url != null)
            {
                if (url.Equals("contact", StringComparison.InvariantCultureIgnoreCase))
                {
                    await ContactFund();

                    return;
                }

                if (url.StartsWith("/"))
                {
                    url = "hci:/" + url;
                }

                // Strings that still do not parse as absolute URIs are ignored without any
                // message.
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    switch (uri.Scheme.ToLower())
                    {
                        case "https":
                        case "http":
                            await Browser.OpenAsync(uri);
                            break;

                        // For tel: links, LocalPath holds the number part. If the dialer throws,
                        // the user can copy that number from a dialog.
                        case "tel":
                            var copy = false;

                            try
                            {
                                PhoneDialer.Open(uri.LocalPath);
                            }
                            catch
                            {
                                copy = true;
                            }

                            if (copy && await UserDialogs.ConfirmAsync(new ConfirmConfig
                            {
                                Title = Resources.Phone,
                                Message = uri.LocalPath,
                                CancelText = Resources.Close,
                                OkText = Resources.Copy
                            }))
                            {
                                await Clipboard.SetTextAsync(uri.LocalPath);
                            }
                            break;

                        // The address is rebuilt from UserInfo before the @ and Host after it; any
                        // query such as a subject is not carried over, and compose failures are
                        // swallowed.
                        case "mailto":
                            try
                            {
                                var message = new EmailMessage
                                {
                                    To = new List<string> { uri.UserInfo + "@" + uri.Host }
                                };

                                await Email.ComposeAsync(message);
                            }
                            catch
                            { }
                            break;

                        default:
                            // Passes when the scheme is a prefix of "hci", so "hci" matches and so
                            // does a shorter prefix such as "h". Other schemes are ignored.
                            if ("hci".StartsWith(uri.Scheme.ToLower()))
                            {
                                // Android opens these links through the browser. Other platforms
                                // use the launcher only when CanOpenAsync reports a handler, and
                                // otherwise do nothing.
                                if (DeviceInfo.Platform == DevicePlatform.Android)
                                {
                                    await Browser.OpenAsync(uri);
                                }
                                else
                                {
                                    if (await Launcher.CanOpenAsync(uri))
                                    {
                                        await Launcher.OpenAsync(uri);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
