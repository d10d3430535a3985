/*
 * Drives the home dashboard: it picks a time-of-day greeting and background, loads the signed-in
 * member's membership and selected person, fetches fund settings and site-wide alerts in the
 * background, and exposes commands that navigate elsewhere or report notification activity to the
 * data service. Initialize awaits the membership load, then starts two background calls whose
 * callbacks copy settings into GlobalSettings and choose at most one alert to show.
 * OnAuthenticationUpdated reloads membership and then either requests inbox messages or clears
 * member-specific state. A separate dependant alert is chosen from the membership and a list of
 * per-person, per-year dismissals kept in UserSettings. Screens that need sign-in are reached
 * through the sign-in screen, which is given the target type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Marked for anonymous access, so the dashboard can be shown before sign-in; this is why the
    /// membership and alert code below checks IsAuthenticated before touching member data.
    /// </summary>
    [AllowAnonymousAccess]
    public class DashboardViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Replaced each time membership loads, after the previous source is cancelled, so only the
        /// most recent benefit-limits request is left running.
        /// </summary>
        private CancellationTokenSource _benefitLimitsCancellationTokenSource;
        private Alert _alert;
        private Models.DependantManagementAlert _dependantManagementAlert;
        private string _dependantManagementAlertTitle;
        private string _dependantManagementAlertMessage;
        private ObservableRangeCollection<NotificationMessage> _notifications = new ObservableRangeCollection<NotificationMessage>();
        private Models.Membership _membership;
        private Person _selectedPerson;
        private string _backgroundImage;
        private string _welcomeText;
        private bool _notificationsVisible;
        private bool _notificationsHistoryVisible;
        private bool _showMyCover;
        private static bool _updateCardsShown;
        /// <summary>
        /// Static hook set by each constructor to that instance's RefreshDependantManagementAlerts;
        /// the most recently constructed dashboard wins, and the hook stays null until one is
        /// created.
        /// </summary>
        internal static Func<Task> RefreshDependantNotifications { get; set; }
        /// <summary>
        /// When the fund config asks for the pre-auth web view, benefit limits open in an
        /// authenticated web page and GetBenefitLimits is never prefetched; a missing
        /// Authentication section counts as false.
        /// </summary>
        private readonly bool UsePreAuthWebViewForBenefitLimits = FundConfiguration.Authentication?.UsePreAuthWebView ?? false;
        /// <summary>
        /// A plain field, not a property, so changing it raises no PropertyChanged and bound views
        /// will not refresh on their own.
        /// </summary>
        public bool PolicyDetailsVisible = true;

        public DashboardViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            // Wires the static hook before anything else so other code can ask this dashboard to
            // rebuild its dependant alert.
            RefreshDependantNotifications = RefreshDependantManagementAlerts;

            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;

            // Local clock hour buckets: 0–11 morning, 12–16 afternoon, 17–23 evening; for example
            // 16:59 gives hour 16 (afternoon) and 17:00 gives evening. ViewAppeared repeats the
            // same rule.
            var hour = DateTime.Now.Hour;
            if (hour < 12)
            {
                BackgroundImage = "background_morning.png";
                WelcomeText = Resources.GoodMorning;
            }
            else if (hour < 17)
            {
                BackgroundImage = "background_afternoon.png";
                WelcomeText = Resources.GoodAfternoon;
            }
            else
            {
                BackgroundImage = "background_evening.png";
                WelcomeText = Resources.GoodEvening;
            }
        }

        public override string ScreenName => "dashboard";

        /// <summary>
        /// Besides Alert itself, the setter raises ShowAlert, ViewAlertCommand and
        /// DismissAlertCommand because all three are computed from the current alert;
        /// DismissAlertCommand in particular turns null for persisted alerts.
        /// </summary>
        public Alert Alert
        {
            get => _alert;

            set
            {
                if (Equals(_alert, value)) return;
                _alert = value;
                this.RaisePropertyChanged(() => ShowAlert);
                this.RaisePropertyChanged(() => ViewAlertCommand);
                this.RaisePropertyChanged(() => DismissAlertCommand);
                this.RaisePropertyChanged(() => Alert);
            }
        }

        public ObservableRangeCollection<NotificationMessage> Notifications
        {
            get => _notifications;

            set
            {
                if (Equals(_notifications, value)) return;
                _notifications = value;
                this.RaisePropertyChanged(() => Notifications);
            }
        }

        /// <summary>
        /// Worked out again on every read: each check rejects in turn (start date in the future,
        /// end date passed, app version outside the range, platform not listed, alert already
        /// dismissed). Because the date window is tested here, re-raising ShowAlert in ViewAppeared
        /// hides an expired alert without fetching alerts again.
        /// </summary>
        public bool ShowAlert
        {
            get
            {
                if (Alert == null)
                {
                    return false;
                }

                if (Alert.DateFrom.HasValue && Alert.DateFrom.Value > DateTimeOffset.Now)
                {
                    return false;
                }

                if (Alert.DateTo.HasValue && DateTimeOffset.Now > Alert.DateTo.Value)
                {
                    return false;
                }

                if (!IsVersionMoreThanOrEqualTo(Alert.MinVersion))
                {
                    return false;
                }

                if (!IsVersionLessThanOrEqualTo(Alert.MaxVersion))
                {
                    return false;
                }

                if (!IsInPlatforms(Alert.Platforms))
                {
                    return false;
                }

                // Only one dismissed identifier is stored, so dismissing a newer alert makes an
                // older dismissed one visible again if it is still chosen.
                if (Alert.GetUniqueIdentifier() == UserSettings.DismissedAlertId)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Lenient by design: a blank or unparseable minimum, or an unreadable current version,
        /// imposes no limit. Version.TryParse needs at least major.minor, so "2" fails to parse and
        /// passes. Comparison is numeric per part: minimum "2.3" against current "2.10" gives 10 ≥
        /// 3, so true.
        /// </summary>
        private bool IsVersionMoreThanOrEqualTo(string minVersionString)
        {
            if (string.IsNullOrWhiteSpace(minVersionString))
            {
                return true;
            }

            if (!Version.TryParse(minVersionString, out var minVersion))
            {
                return true;
            }

            if (!Version.TryParse(VersionTracking.CurrentVersion, out var currentVersion))
            {
                return true;
            }

            return (currentVersion.CompareTo(minVersion) >= 0);
        }

        /// <summary>
        /// Same leniency as the minimum check. A missing part counts as lower than any present one,
        /// so maximum "2.3" against current "2.3.1" compares greater and hides the alert on 2.3.1.
        /// </summary>
        private bool IsVersionLessThanOrEqualTo(string maxVersionString)
        {
            if (string.IsNullOrWhiteSpace(maxVersionString))
            {
                return true;
            }

            if (!Version.TryParse(maxVersionString, out var maxVersion))
            {
                return true;
            }

            if (!Version.TryParse(VersionTracking.CurrentVersion, out var currentVersion))
            {
                return true;
            }

            return currentVersion.CompareTo(maxVersion) <= 0;
        }

        /// <summary>
        /// Platforms is a comma-separated list matched case-insensitively; "mobile" covers both iOS
        /// and Android, and "web" is only matched when the device platform is Unknown. Entries are
        /// not trimmed, so "ios, android" gives " android", which does not match Android. A blank
        /// list, or any other platform, shows the alert.
        /// </summary>
        private bool IsInPlatforms(string platforms)
        {
            if (!string.IsNullOrWhiteSpace(platforms))
            {
                var platformList = platforms.Split(',').ToList();

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return platformList.Any(p => p.Equals("ios", StringComparison.InvariantCultureIgnoreCase) || p.Equals("mobile", StringComparison.InvariantCultureIgnoreCase));
                }
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return platformList.Any(p => p.Equals("android", StringComparison.InvariantCultureIgnoreCase) || p.Equals("mobile", StringComparison.InvariantCultureIgnoreCase));
                }
                if (DeviceInfo.Platform == DevicePlatform.Unknown)
                {
                    return platformList.Any(p => p.Equals("web", StringComparison.InvariantCultureIgnoreCase));
                }
            }

            return true;
        }


        /// <summary>
        /// The setter raises ShowDependantManagementAlert and the view command too, because both
        /// depend on whether an alert is set.
        /// </summary>
        public Models.DependantManagementAlert DependantManagementAlert
        {
            get => _dependantManagementAlert;

            set
            {
                if (Equals(_dependantManagementAlert, value)) return;
                _dependantManagementAlert = value;
                this.RaisePropertyChanged(() => ShowDependantManagementAlert);
                this.RaisePropertyChanged(() => ViewDependantManagementAlertCommand);
                this.RaisePropertyChanged(() => DependantManagementAlert);
            }
        }

        public bool ShowDependantManagementAlert => DependantManagementAlert != null;

        /// <summary>
        /// Written by ConfigureDependantManagementAlert as soon as a candidate dependant is found;
        /// a later run that finds no alert leaves the previous text in place.
        /// </summary>
        public string DependantManagementAlertTitle
        {
            get => _dependantManagementAlertTitle;

            set
            {
                if (string.Equals(_dependantManagementAlertTitle, value, StringComparison.Ordinal)) return;
                _dependantManagementAlertTitle = value;
                this.RaisePropertyChanged(() => DependantManagementAlertTitle);
            }
        }

        public string DependantManagementAlertMessage
        {
            get => _dependantManagementAlertMessage;

            set
            {
                if (string.Equals(_dependantManagementAlertMessage, value, StringComparison.Ordinal)) return;
                _dependantManagementAlertMessage = value;
                this.RaisePropertyChanged(() => DependantManagementAlertMessage);
            }
        }

        /// <summary>
        /// Also raises ShowMemberSelection, which is derived from the membership's people.
        /// </summary>
        public Models.Membership Membership
        {
            get => _membership;

            set
            {
                if (Equals(_membership, value)) return;
                _membership = value;
                this.RaisePropertyChanged(() => ShowMemberSelection);
                this.RaisePropertyChanged(() => Membership);
            }
        }

        public Person SelectedPerson
        {
            get => _selectedPerson;

            set
            {
                if (Equals(_selectedPerson, value)) return;
                _selectedPerson = value;
                this.RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public string BackgroundImage
        {
            get => _backgroundImage;

            set
            {
                if (string.Equals(_backgroundImage, value, StringComparison.Ordinal)) return;
                _backgroundImage = value;
                this.RaisePropertyChanged(() => BackgroundImage);
            }
        }

        public string WelcomeText
        {
            get => _welcomeText;

            set
            {
                if (string.Equals(_welcomeText, value, StringComparison.Ordinal)) return;
                _welcomeText = value;
                this.RaisePropertyChanged(() => WelcomeText);
            }
        }

        public string AppleAppStoreUrl => GlobalSettings.AppleAppStoreUrl;
        public string GooglePlayStoreUrl => GlobalSettings.GooglePlayStoreUrl;

        /// <summary>
        /// False when no membership is loaded, so the member picker stays hidden for signed-out
        /// users.
        /// </summary>
        public bool ShowMemberSelection => Membership?.HasMultiplePeople ?? false;

        /// <summary>
        /// These visibility flags have private setters; only this view model changes them, from
        /// authentication and data callbacks.
        /// </summary>
        public bool NotificationsVisible
        {
            get => _notificationsVisible;

            private set
            {
                if (_notificationsVisible == value) return;
                _notificationsVisible = value;
                this.RaisePropertyChanged(() => NotificationsVisible);
            }
        }

        public bool NotificationsHistoryVisible
        {
            get => _notificationsHistoryVisible;

            private set
            {
                if (_notificationsHistoryVisible == value) return;
                _notificationsHistoryVisible = value;
                this.RaisePropertyChanged(() => NotificationsHistoryVisible);
            }
        }
        
        /// <summary>
        /// Reset to false each time the view appears; nothing shown here sets it to true.
        /// </summary>
        public bool ShowMyCover
        {
            get => _showMyCover;

            private set
            {
                if (_showMyCover == value) return;
                _showMyCover = value;
                this.RaisePropertyChanged(() => ShowMyCover);
            }
        }

        /// <summary>
        /// Always true, so OnAuthenticationUpdated takes its inbox branch whenever the user is
        /// authenticated.
        /// </summary>
        public bool InboxVisible => true;

        /// <summary>
        /// Each command property builds a new command object on every read. The
        /// AnalyticsAsyncCommand ones carry an analytics event name along with the action they run.
        /// </summary>
        public IMvxAsyncCommand SignInCommand => new AnalyticsAsyncCommand(AnalyticsService, "sign_in_pressed", ShowSignIn);
        public IMvxAsyncCommand RegisterCommand => new AnalyticsAsyncCommand(AnalyticsService, "register_pressed", ShowRegister);
        public IMvxAsyncCommand ClaimsHistoryCommand => new AnalyticsAsyncCommand(AnalyticsService, "dashboard_claims_history_tapped", ShowClaimsHistory);
        public IMvxAsyncCommand AddClaimCommand => new AnalyticsAsyncCommand(AnalyticsService, "dashboard_submit_claim_tapped", ShowAddClaim);
        public IMvxAsyncCommand BenefitsCommand => new AnalyticsAsyncCommand(AnalyticsService, "dashboard_benefits_button_tapped", ShowBenefits);
        public IMvxAsyncCommand InboxCommand => new AnalyticsAsyncCommand(AnalyticsService, "dashboard_inbox_button_tapped", ShowInbox);
        public IMvxAsyncCommand PolicyCommand => new MvxAsyncCommand(ShowPolicy);
        public IMvxAsyncCommand CoverCommand => new MvxAsyncCommand(ShowCover);
        public IMvxAsyncCommand MemberSelectionCommand => new MvxAsyncCommand(MemberSelection);
        public IMvxCommand ViewAlertCommand => new MvxCommand(ViewAlert);
        public IMvxCommand ViewDependantManagementAlertCommand => new MvxCommand(ViewDependantManagementAlert);
        /// <summary>
        /// Null when there is no alert or the alert is persisted, so persisted alerts offer no
        /// dismiss action; it must be re-raised whenever Alert changes.
        /// </summary>
        public IMvxCommand DismissAlertCommand =>
            Alert == null || Alert.IsPersisted
                ? null
                : new MvxCommand(DismissAlert);
        public IMvxAsyncCommand DismissDependantManagementAlertCommand => new MvxAsyncCommand(DismissDependantManagementAlert);
        public IMvxAsyncCommand NotificationsHistory => new AnalyticsAsyncCommand(AnalyticsService, "dashboard_notifications_history_tapped", ShowNotificationsHistory);
        /// <summary>
        /// Read, dismiss and reaction commands allow concurrent runs so several notifications can
        /// be updated at once; the two URL action commands below do not, so a second tap is not run
        /// while a URL is still opening.
        /// </summary>
        public IMvxAsyncCommand<NotificationMessage> NotificationDismissedCommand => new MvxAsyncCommand<NotificationMessage>(NotificationDismissed, allowConcurrentExecutions: true);
        public IMvxAsyncCommand<NotificationMessage> NotificationReadCommand => new MvxAsyncCommand<NotificationMessage>(NotificationRead, allowConcurrentExecutions: true);
        public IMvxAsyncCommand<NotificationMessage> NotificationPrimaryActionCommand => new MvxAsyncCommand<NotificationMessage>(NotificationPrimaryAction, allowConcurrentExecutions: false);
        public IMvxAsyncCommand<NotificationMessage> NotificationSecondaryActionCommand => new MvxAsyncCommand<NotificationMessage>(NotificationSecondaryAction, allowConcurrentExecutions: false);
        public IMvxAsyncCommand<NotificationMessage> NotificationPositiveReactionCommand => new MvxAsyncCommand<NotificationMessage>(NotificationPositiveReaction, allowConcurrentExecutions: true);
        public IMvxAsyncCommand<NotificationMessage> NotificationNegativeReactionCommand => new MvxAsyncCommand<NotificationMessage>(NotificationNegativeReaction, allowConcurrentExecutions: true);

        /// <summary>
        /// Membership is awaited first so SelectedPerson is ready before the view uses it; the
        /// settings and alert fetches are then started without awaiting, and their callbacks run
        /// when each one completes.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await LoadMembershipIfAuthenticated();

            // CancellationToken.None: these fetches are not tied to the view's lifetime and
            // nothing here cancels them.
            BackgroundDataCall<FundSettings>(ct => DataService.GetFundSettings(ct),
                CancellationToken.None,
                ct => FundSettingsRetrieved(ct));

            BackgroundDataCall<IList<Alert>>(ct => DataService.GetAlerts(ct),
                CancellationToken.None,
                ct => AlertContentReceived(ct));
        }

        /// <summary>
        /// Refreshes the greeting in case the time of day changed while the screen was hidden, and
        /// re-raises ShowAlert so the date window and dismissal are checked again.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            ShowMyCover = false;

            var hour = DateTime.Now.Hour;

            string welcomeText, background;
            if (hour < 12)
            {
                background = "background_morning.png";
                welcomeText = Resources.GoodMorning;
            }
            else if (hour < 17)
            {
                background = "background_afternoon.png";
                welcomeText = Resources.GoodAfternoon;
            }
            else
            {
                background = "background_evening.png";
                welcomeText = Resources.GoodEvening;
            }

            // Only the welcome text is compared; the background is updated with it, so both always
            // move to the same time bucket together.
            if (WelcomeText != welcomeText)
            {
                WelcomeText = welcomeText;
                BackgroundImage = background;
            }

            this.RaisePropertyChanged(() => ShowAlert);
        }

        /// <summary>
        /// Copies server settings into GlobalSettings field by field. Most are copied only when
        /// present: a null URL, or a count of zero or less, keeps the earlier value.
        /// DirectDebitAgreementUrl, HelpUrl and the two ambulance codes are copied unconditionally,
        /// so a null from the server clears them. A null settings object changes nothing.
        /// </summary>
        private void FundSettingsRetrieved(FundSettings fundSettings)
        {
            if (fundSettings != null)
            {
                if (fundSettings.NewsUrl != null)
                {
                    GlobalSettings.NewsUrl = fundSettings.NewsUrl;
                }

                if (fundSettings.NewsUrlWeb != null)
                {
                    GlobalSettings.NewsUrlWeb = fundSettings.NewsUrlWeb;
                }

                if (fundSettings.WebChatUrl != null)
                {
                    GlobalSettings.WebChatUrl = fundSettings.WebChatUrl;
                }

                if (fundSettings.ProviderSearchUrl != null)
                {
                    GlobalSettings.ProviderSearchUrl = fundSettings.ProviderSearchUrl;
                }

                if (fundSettings.PrivacyPolicyUrl != null)
                {
                    GlobalSettings.PrivacyPolicyUrl = fundSettings.PrivacyPolicyUrl;
                }

                // For example, a server value of 0 keeps the existing GlobalSettings value, while
                // 5 replaces it.
                if (fundSettings.NumOfBusinessDaysToProcess > 0)
                {
                    GlobalSettings.NumOfBusinessDaysToProcess = fundSettings.NumOfBusinessDaysToProcess;
                }

                // Needs both a value and a positive length; a null or 0 leaves the current
                // minimum.
                if (fundSettings.PasswordMinLength.HasValue)
                {
                    if (fundSettings.PasswordMinLength.Value > 0)
                    {
                        GlobalSettings.PasswordMinLength = fundSettings.PasswordMinLength.Value;
                    }
                }

                if (fundSettings.PaymentSettings != null)
                {
                    GlobalSettings.PaymentSettings = fundSettings.PaymentSettings;
                }

                if (fundSettings.DependantManagementSettings != null)
                {
                    GlobalSettings.DependantManagementSettings = fundSettings.DependantManagementSettings;
                }

                if (fundSettings.RebateSettings != null)
                {
                    GlobalSettings.RebateSettings = fundSettings.RebateSettings;
                }

                if (fundSettings.NumOfDaysToShowSubmittedClaims > 0)
                {
                    GlobalSettings.NumOfDaysToShowSubmittedClaims = fundSettings.NumOfDaysToShowSubmittedClaims;
                }

                GlobalSettings.DirectDebitAgreementUrl = fundSettings.DirectDebitAgreementUrl;

                GlobalSettings.HelpUrl = fundSettings.HelpUrl;

                if (fundSettings.AppleAppStoreUrl != null)
                {
                    GlobalSettings.AppleAppStoreUrl = fundSettings.AppleAppStoreUrl;
                }

                if (fundSettings.GooglePlayStoreUrl != null)
                {
                    GlobalSettings.GooglePlayStoreUrl = fundSettings.GooglePlayStoreUrl;
                }

                if (fundSettings.MemberPerksUrl != null)
                {
                    GlobalSettings.MemberPerksUrl = fundSettings.MemberPerksUrl;
                }

                if (fundSettings.CoverCallbackUrl != null)
                {
                    GlobalSettings.CoverCallbackUrl = fundSettings.CoverCallbackUrl;
                }

                GlobalSettings.AmbulanceProductCode = fundSettings.AmbulanceProductCode;
                GlobalSettings.AmbulanceOnlyExtrasCode = fundSettings.AmbulanceOnlyExtrasCode;

                // Unlike the day counts above, any value here is copied, including 0 or a negative
                // number.
                if (fundSettings.CallbackDays.HasValue)
                {
                    GlobalSettings.CallbackDays = fundSettings.CallbackDays.Value;
                }
            }
        }

        /// <summary>
        /// Picks the single alert to show: those outside their date window are dropped,
        /// non-persisted ones whose identifier matches the stored dismissal are dropped, and the
        /// one with the latest DateUpdated wins. Version and platform rules are applied only later
        /// by ShowAlert, so a winner that fails them stays hidden and no runner-up is used. A null
        /// list clears the alert.
        /// </summary>
        private void AlertContentReceived(IList<Alert> alerts)
        {
            if (alerts == null)
            {
                Alert = null;
            }
            else
            {
                // Read once, before filtering, so every candidate is compared against the same
                // dismissal.
                var dismissedAlertId = UserSettings.DismissedAlertId;

                Alert = alerts.Where(a =>
                    {
                        if (a.DateFrom.HasValue && a.DateFrom.Value > DateTimeOffset.Now)
                        {
                            return false;
                        }

                        if (a.DateTo.HasValue && DateTimeOffset.Now > a.DateTo.Value)
                        {
                            return false;
                        }

                        if (!a.IsPersisted && a.GetUniqueIdentifier() == dismissedAlertId)
                        {
                            return false;
                        }

                        return true;
                    })
                    .OrderByDescending(a => a.DateUpdated)
                    .FirstOrDefault();
            }

            // Raised explicitly as well, because the Alert setter raises nothing when the chosen
            // alert equals the current one.
            RaisePropertyChanged(() => DismissAlertCommand);
            RaisePropertyChanged(() => ShowAlert);
        }

        /// <summary>
        /// Replaces the notification list with the fetched one and marks each notification that is
        /// not dismissed as read; a Dismissed value of null counts as not dismissed.
        /// </summary>
        private void NotificationsReceived(IList<NotificationMessage> notifications)
        {
            Notifications?.Clear();

            if (notifications != null && notifications.Any())
            {
                Notifications.AddRange(notifications, NotifyCollectionChangedAction.Add);

                foreach (var notification in notifications.Where(n => !(n.Dismissed ?? false)))
                {
                    NotificationRead(notification);
                }
            }
        }

        /// <summary>
        /// The count half of the tuple is ignored; the new-message flag is true only when the
        /// fetched page holds at least one unread message.
        /// </summary>
        private void InboxMessagesReceived((IList<InboxMessage> messages, int? count) messagesAndCount)
        {
            var (messages, _) = messagesAndCount;

            InboxHelper.HasNewMessages = messages != null && messages.Any(m => !m.IsRead);
        }

        /// <summary>
        /// A null or empty history hides the history entry point.
        /// </summary>
        private void NotificationHistoryReceived(IList<NotificationMessage> messages)
        {
            NotificationsHistoryVisible = messages?.Any() ?? false;
        }

        /// <summary>
        /// Runs after sign-in or sign-out. Membership is reloaded first; when authenticated,
        /// notifications are hidden and the inbox is polled for unread mail. Otherwise
        /// notifications, history visibility and the dependant alert with its text are all cleared.
        /// </summary>
        protected override async Task OnAuthenticationUpdated()
        {
            await LoadMembershipIfAuthenticated();

            if (IsAuthenticated && InboxVisible)
            {
                NotificationsVisible = false;

                // Requests page 1 with a page size of 100 and the first four arguments null, so
                // only messages on that first page affect the unread flag.
                BackgroundDataCall(ct => DataService.GetInboxMessages(null, null, null, null, pageSize: 100, pageNumber: 1, 
                                                cancellationToken: ct),
                    CancellationToken.None,
                    InboxMessagesReceived);
            }
            else
            {
                Notifications.Clear();
                
                NotificationsHistoryVisible = false;
                NotificationsVisible = false;
                
                DependantManagementAlert = null;
                DependantManagementAlertTitle = null;
                DependantManagementAlertMessage = null;
                await RaisePropertyChanged(() => ShowDependantManagementAlert);
            }
        }

        /// <summary>
        /// Errors from GetMembership are swallowed by the onError handler, so Membership may end up
        /// null. The selected person is the one whose id matches the stored id, otherwise the first
        /// person. For example, stored id 42 with people [7, 9] selects 7 and saves 7. When signed
        /// out, membership and selection are cleared and any pending benefit-limits request is
        /// cancelled.
        /// </summary>
        internal async Task LoadMembershipIfAuthenticated()
        {
            if (IsAuthenticated)
            {
                Membership = await DataCall<Models.Membership>(ct => DataService.GetMembership(ct), onError: _ => Task.CompletedTask);

                if (Membership != null)
                {
                    var personId = await UserSettings.GetPersonId();
                    var selectedPerson = Membership.People?.FirstOrDefault(p => p.PersonId == personId)
                                         ?? Membership.People?.FirstOrDefault();
                    
                    // Writes back only when the stored id changed, such as on first sign-in or
                    // when the stored person has left the membership.
                    if (selectedPerson != null && selectedPerson.PersonId != personId)
                    {
                        await UserSettings.SetPersonId(selectedPerson.PersonId);
                    }

                    SelectedPerson = selectedPerson;

                    // Cancel first, then replace, so a slow response for the previous membership
                    // cannot complete under the new one.
                    _benefitLimitsCancellationTokenSource?.Cancel();
                    _benefitLimitsCancellationTokenSource = new CancellationTokenSource();
                    
                    if (!UsePreAuthWebViewForBenefitLimits)
                    {
                        // Nothing here uses the result; the call only starts the benefit-limits
                        // fetch ahead of the Benefits screen.
                        BackgroundDataCall(ct => DataService.GetBenefitLimits(ct),
                            _benefitLimitsCancellationTokenSource.Token);
                    }
                }
            }
            else
            {
                Membership = null;
                SelectedPerson = null;
                _benefitLimitsCancellationTokenSource?.Cancel();
            }
        }

        private async Task ShowSignIn()
        {
            await _navigationService.Navigate<SignInViewModel>();
        }

        private async Task ShowRegister()
        {
            await _navigationService.Navigate<RegisterViewModel>();
        }

        /// <summary>
        /// Goes through NavigateToViewModel, which sends a signed-out user to sign-in unless the
        /// target type allows anonymous access.
        /// </summary>
        private async Task ShowClaimsHistory()
        {
            var viewModel = typeof(ClaimsViewModel);

            await NavigateToViewModel(viewModel);
        }

        private async Task ShowAddClaim()
        {
            await NavigateToAddClaim();
        }

        /// <summary>
        /// With the pre-auth web view configured, benefit limits open as an authenticated web page;
        /// otherwise the native Benefits screen goes through the usual sign-in gate.
        /// </summary>
        private async Task ShowBenefits()
        {
            if (UsePreAuthWebViewForBenefitLimits)
            {
                await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
                {
                    Title = Resources.BenefitLimits,
                    WebViewTarget = WebViewTarget.BenefitLimits
                });
            }
            else
            {
                var viewModel = typeof(BenefitsViewModel);
                await NavigateToViewModel(viewModel);
            }
        }

        private async Task ShowCover()
        {
            var viewModel = typeof(Membership.CoverViewModel);

            await NavigateToViewModel(viewModel);
        }

        private async Task ShowInbox()
        {
            var viewModel = typeof(Inbox.InboxViewModel);

            await NavigateToViewModel(viewModel);
        }

        private async Task ShowPolicy()
        {
            var viewModel = typeof(Membership.PolicyViewModel);

            await NavigateToViewModel(viewModel);
        }

        private async Task ShowNotificationsHistory()
        {
            var viewModel = typeof(Notifications.NotificationsViewModel);

            await NavigateToViewModel(viewModel);
        }

        /// <summary>
        /// The picker only opens when there is more than one person; a null result from the popup
        /// is ignored by SetMemberSelection.
        /// </summary>
        private async Task MemberSelection()
        {
            if (Membership != null && Membership.People.Count() > 1)
            {
                var selectedPerson = await _navigationService.Navigate<MemberSelectionPopupViewModel, Person>();

                await SetMemberSelection(selectedPerson);
            }
        }

        /// <summary>
        /// Lets web content choose a member by id; an id not found in the current membership does
        /// nothing.
        /// </summary>
        public IMvxAsyncCommand<int> UpdateMemberOnWebCommand => new MvxAsyncCommand<int>(UpdateMemberOnWeb);

        /// <summary>
        /// Looks the person up in the loaded membership, so the selection always refers to a Person
        /// object from that list.
        /// </summary>
        private async Task UpdateMemberOnWeb(int personId)
        {
            var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (person != null)
            {
                await SetMemberSelection(person);
            }
        }

        /// <summary>
        /// Acts only on a different, non-null person. The analytics position is 1-based: the third
        /// person in the list logs 3, and a person not in the list logs 0. Analytics failures are
        /// caught so they never stop the selection.
        /// </summary>
        private async Task SetMemberSelection(Person person)
        {
            if (person != null && person != _selectedPerson)
            {
                // Log Analytics, don't block
                try
                {
                    var parameters = new Dictionary<string, object>
                    {
                        {
                            "member_position_in_list", Membership.People.IndexOf(person) + 1
                        }
                    };

                    _analyticsService.LogEvent("dashboard_member_toggled", parameters);
                }
                catch
                {
                    // ignored
                }

                // The id is saved to settings before SelectedPerson changes, so code reacting to
                // the change sees the new stored id.
                await UserSettings.SetPersonId(person.PersonId);

                SelectedPerson = person;

                await UserSettings.SetPersonId(person.PersonId);

                SelectedPerson = person;
            }
        }

        /// <summary>
        /// Opens the target directly when signed in or when the target type carries
        /// AllowAnonymousAccessAttribute; otherwise it opens sign-in with the target type in the
        /// parameters.
        /// </summary>
        private async Task NavigateToViewModel(Type viewModel)
        {
            if (Authentication.IsAuthenticated || Attribute.IsDefined(viewModel, typeof(AllowAnonymousAccessAttribute)))
            {
                await _navigationService.Navigate(viewModel);
            }
            else
            {
                var parameters = new ViewModelNavigationParameters
                {
                    ViewModelType = viewModel
                };

                await _navigationService.Navigate(typeof(SignInViewModel), parameters);
            }
        }

        /// <summary>
        /// Unlike NavigateToViewModel this ignores the attribute: adding a claim always requires
        /// sign-in.
        /// </summary>
        private async Task NavigateToAddClaim()
        {
            if (Authentication.IsAuthenticated)
            {
                await _navigationService.Navigate<AddClaim.IntroViewModel>();
            }
            else
            {
                var parameters = new ViewModelNavigationParameters
                {
                    ViewModelType = typeof(AddClaim.IntroViewModel)
                };

                await _navigationService.Navigate(typeof(SignInViewModel), parameters);
            }
        }

        /// <summary>
        /// Logs the alert title, stores the alert's identifier as the only dismissed id (replacing
        /// any earlier one), then clears Alert.
        /// </summary>
        private void DismissAlert()
        {
            if (Alert != null)
            {
                _analyticsService.LogEvent("alert_dismissed", new Dictionary<string, object>
                {
                    {"alert_title", Alert.Title}
                });

                UserSettings.DismissedAlertId = Alert.GetUniqueIdentifier();

                Alert = null;
            }
            RaisePropertyChanged(() => ShowAlert);
        }

        /// <summary>
        /// Opens the link in the system browser without awaiting; an alert with no link does
        /// nothing.
        /// </summary>
        private void ViewAlert()
        {
            if (Alert != null && Alert.Link != null)
            {
                Browser.OpenAsync(Alert.Link);
            }
        }

        /// <summary>
        /// Adds the alert, keyed by person, reason and year, to the stored dismissals, so the same
        /// reason for that dependant stays hidden for the rest of the calendar year and can show
        /// again the next year. It then reloads membership and chooses the next alert, if any.
        /// </summary>
        private async Task DismissDependantManagementAlert()
        {
            if (DependantManagementAlert != null)
            {
                var dismissedAlerts = UserSettings.DismissedDependantManagementAlerts ?? new List<Models.DependantManagementAlert>();
                dismissedAlerts.Add(DependantManagementAlert);
                UserSettings.DismissedDependantManagementAlerts = dismissedAlerts;
            }
            DependantManagementAlert = null;
            
            await RaisePropertyChanged(() => ShowDependantManagementAlert);

            var membership = await DataCall(
                ct => DataService.GetMembership(ct), onError: _ => Task.CompletedTask);

            Membership = membership;

            ConfigureDependantManagementAlert(Membership);
        }

        /// <summary>
        /// The alert itself is not passed on; the members screen opens without parameters.
        /// </summary>
        private void ViewDependantManagementAlert()
        {
            if (DependantManagementAlert != null)
            {
                _navigationService.Navigate<Membership.MembersViewModel>();
            }
        }

        /// <summary>
        /// Target of the static hook: reloads membership, with errors swallowed, and rebuilds the
        /// dependant alert from it.
        /// </summary>
        private async Task RefreshDependantManagementAlerts()
        {
            var membership = await DataCall(
                ct => DataService.GetMembership(ct), onError: _ => Task.CompletedTask);

            Membership = membership;

            await ConfigureDependantManagementAlert(Membership);
        }

        /// <summary>
        /// Walks the dependants in order and stops at the first one that yields an alert. For each,
        /// student declaration renewal is checked before cover expiry, and a reason is skipped if
        /// the same person and reason were dismissed this year. When auto-dismiss is configured, a
        /// candidate is dropped if any callback request exists. A null membership clears the alert.
        /// </summary>
        private async Task ConfigureDependantManagementAlert(Models.Membership membership)
        {
            if (membership == null)
            {
                DependantManagementAlert = null;
                await RaisePropertyChanged(() => ShowDependantManagementAlert);
                return;
            }
            
            var dismissedAlerts = UserSettings.DismissedDependantManagementAlerts ?? new List<Models.DependantManagementAlert>();
            
            var dependantsList = membership.People.Where(p => p.IsDependant);

            Models.DependantManagementAlert dependantManagementAlert = null;

            // The current calendar year keys dismissals, so a dismissal made in one year does not
            // suppress the same reason in the next.
            var thisYear = DateTime.Now.Year;

            foreach (var dependant in dependantsList)
            {
                var personId = dependant.PersonId;

                // For example, dependant 5 needing renewal with a stored dismissal {5,
                // StudentDeclarationRenewal, this year} skips to the cover-expiry check; with last
                // year's dismissal only, the renewal alert is chosen.
                if (dependant.RequiresStudentDeclarationRenewal && !dismissedAlerts.Where(a => a.PersonId == personId && a.Reason == DependantManagementReason.StudentDeclarationRenewal && a.Year == thisYear).Any())
                {
                    DependantManagementAlertTitle = string.Format(Resources.StudentDeclarationRenewalAlertTitle, dependant.GivenName);
                    DependantManagementAlertMessage = string.Format(Resources.StudentDeclarationRenewalAlertMessage, dependant.GivenName);
                    dependantManagementAlert = new Models.DependantManagementAlert
                    {
                        PersonId = dependant.PersonId,
                        Reason = DependantManagementReason.StudentDeclarationRenewal,
                        Year = thisYear
                    };
                }
                else if (dependant.ShowCoverExpires && !dismissedAlerts.Where(a => a.PersonId == personId && a.Reason == DependantManagementReason.CoverExpiring && a.Year == thisYear).Any())
                {
                    DependantManagementAlertTitle = string.Format(Resources.ShowCoverExpiresAlertTitle, dependant.GivenName);
                    DependantManagementAlertMessage = string.Format(Resources.ShowCoverExpiresAlertMessage, dependant.GivenName);
                    dependantManagementAlert = new Models.DependantManagementAlert
                    {
                        PersonId = dependant.PersonId,
                        Reason = DependantManagementReason.CoverExpiring,
                        Year = thisYear
                    };
                }

                // Expects GlobalSettings.DependantManagementSettings to be set, which
                // FundSettingsRetrieved does when the server sends it.
                if (dependantManagementAlert != null && GlobalSettings.DependantManagementSettings.AutoDismissAlertsAfterCallbackRequested)
                {
                    // The three callback kinds are checked one after another, stopping at the
                    // first true; a found callback drops this dependant's alert and the loop moves
                    // on to the next dependant.
                    var hasCallback = await BackgroundDataCall(ct => DataService.HasEndCoverCallback(personId, ct));
                    if (!hasCallback)
                    {
                        hasCallback = await BackgroundDataCall(ct => DataService.HasExtendedCoverCallback(personId, ct));
                    }

                    if (!hasCallback)
                    {
                        hasCallback = await BackgroundDataCall(ct => DataService.HasTransferCoverCallback(personId, ct));
                    }

                    if (hasCallback)
                    {
                        dependantManagementAlert = null;
                    }

                }

                // The first dependant with a surviving alert wins; later dependants are not
                // examined.
                if (dependantManagementAlert != null)
                {
                    break;
                }
            }

            DependantManagementAlert = dependantManagementAlert;

            await RaisePropertyChanged(() => ShowDependantManagementAlert);
        }

        /// <summary>
        /// Marks the notification read locally and sends an update carrying only the id and Read
        /// flag, without awaiting the server. Notifications already read are skipped, so repeated
        /// calls send nothing.
        /// </summary>
        private async Task NotificationRead(NotificationMessage notification)
        {
            if (notification != null)
            {
                if (!(notification.Read ?? false))
                {
                    notification.Read = true;

                    var notificationUpdate = new NotificationMessage
                    {
                        NotificationId = notification.NotificationId,
                        Read = true
                    };

                    BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));

                    await Task.CompletedTask;
                }
            }
        }

        /// <summary>
        /// Same pattern as NotificationRead, for the Dismissed flag: local change first, then an
        /// id-plus-flag update sent without waiting.
        /// </summary>
        private async Task NotificationDismissed(NotificationMessage notification)
        {
            if (notification != null)
            {
                if (!(notification.Dismissed ?? false))
                {
                    notification.Dismissed = true;

                    var notificationUpdate = new NotificationMessage
                    {
                        NotificationId = notification.NotificationId,
                        Dismissed = true
                    };

                    BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));

                    await Task.CompletedTask;
                }
            }
        }

        /// <summary>
        /// Needs an absolute URL: a relative value such as "/claims", a blank value or a null
        /// notification does nothing. The URL is opened before the action is recorded, so the
        /// update is sent only after OpenUrl returns.
        /// </summary>
        private async Task NotificationPrimaryAction(NotificationMessage notification)
        {
            if (!string.IsNullOrWhiteSpace(notification?.PrimaryActionUrl)
                && Uri.TryCreate(notification.PrimaryActionUrl, UriKind.Absolute, out var uri))
            {
                await OpenUrl(notification.PrimaryActionUrl);

                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    PrimaryAction = true
                };

                BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }

        /// <summary>
        /// Mirrors the primary action, using the secondary URL and the SecondaryAction flag.
        /// </summary>
        private async Task NotificationSecondaryAction(NotificationMessage notification)
        {
            if (!string.IsNullOrWhiteSpace(notification?.SecondaryActionUrl)
                && Uri.TryCreate(notification.SecondaryActionUrl, UriKind.Absolute, out var uri))
            {
                await OpenUrl(notification.SecondaryActionUrl);

                var notificationUpdate = new NotificationMessage
                {
                    NotificationId = notification.NotificationId,
                    SecondaryAction = true
                };

                BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));
            }
        }

        /// <summary>
        /// Reaction is a three-state value: null for none, true or false. Any state other than true
        /// becomes true and is sent; a repeat tap when it is already true sends nothing.
        /// </summary>
        private async Task NotificationPositiveReaction(NotificationMessage notification)
        {
            if (notification != null)
            {
                if (notification.Reaction != true)
                {
                    notification.Reaction = true;

                    var notificationUpdate = new NotificationMessage
                    {
                        NotificationId = notification.NotificationId,
                        Reaction = true
                    };

                    BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));

                    await Task.CompletedTask;
                }
            }
        }

        /// <summary>
        /// Mirror of the positive reaction: null or true becomes false and is sent, and an existing
        /// false is left as it is.
        /// </summary>
        private async Task NotificationNegativeReaction(NotificationMessage notification)
        {
            if (notification != null)
            {
                if (notification.Reaction != false)
                {
                    notification.Reaction = false;

                    var notificationUpdate = new NotificationMessage
                    {
                        NotificationId = notification.NotificationId,
                        Reaction = false
                    };

                    BackgroundDataCall(ct => DataService.UpdateNotification(notificationUpdate, ct));

                    await Task.CompletedTask;
                }
            }
        }
    }
}
