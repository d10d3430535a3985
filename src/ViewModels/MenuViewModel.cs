/*
 * Builds and drives the app's side menu, a tree of MenuItem entries where each entry either names
 * a view model to open or carries a MenuFunction delegate to run. Initialize builds the tree in
 * one pass, then loads the fund's contact details in the background and uses them to show or hide
 * entries under Contact. Authentication changes rewrite the shared sign-in entry and, once signed
 * in, load the member's plan to enable or disable the payment entry. The action methods open
 * configured URLs, launch email, dialer or Facebook, or navigate, and the sign-out and reset paths
 * clear stored credentials and caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels.AddClaim;
using Fusion.MobileHealthFund.Core.ViewModels.ChangePassword;
using Fusion.MobileHealthFund.Core.ViewModels.Feedback;
using Fusion.MobileHealthFund.Core.ViewModels.Inbox;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Fusion.MobileHealthFund.Core.ViewModels.Payment;
using Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.Settings;
using Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument;
using Fusion.MobileHealthFund.Core.ViewModels.TaxStatements;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Marked for anonymous access because the menu is shown before sign-in, and its sign-in entry
    /// is how a signed-out user reaches the sign-in screen.
    /// </summary>
    [AllowAnonymousAccess]
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation and analytics come from the shared constructor bundle. The fingerprint
        /// service is injected on its own and is only queried while the settings submenu is built.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;
        private readonly IFingerprint _fingerprintService;
        private readonly IAnalyticsService _analyticsService;

        public MenuViewModel(IBvmConstructor bvmConstructor, IFingerprint fingerprintService) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _fingerprintService = fingerprintService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string ScreenName => "menu";

        /// <summary>
        /// These three references point at entries inside the built tree, so later callbacks can
        /// change them in place without searching. They are null until GetMenuItems runs, and
        /// OnAuthenticationUpdated, PlanLoaded and PlanLoadError dereference the sign-in and
        /// payment ones without a check.
        /// </summary>
        private MenuItem _signInOrOutMenuItem;
        private MenuItem _inboxMenuItem;
        private MenuItem _paymentMenuItem;
        private ObservableCollection<MenuItem> _menuItems;
        /// <summary>
        /// The setter skips the change notification when the new value equals the current one, so
        /// assigning the same collection again does not rebind the view.
        /// </summary>
        public ObservableCollection<MenuItem> MenuItems
        {
            get => _menuItems;
            set
            {
                if (Equals(_menuItems, value))
                {
                    return;
                }

                _menuItems = value;
                RaisePropertyChanged(() => MenuItems);
            }
        }

        /// <summary>
        /// Stays null until the background load in Initialize completes. Every action method that
        /// reads it uses null-conditional access, so a tap before the load finishes falls through
        /// to the no-details path.
        /// </summary>
        private FundContactDetails _fundContactDetails;
        public FundContactDetails FundContactDetails
        {
            get => _fundContactDetails;
            set
            {
                if (Equals(_fundContactDetails, value))
                {
                    return;
                }

                _fundContactDetails = value;
                RaisePropertyChanged(() => FundContactDetails);
            }
        }

        /// <summary>
        /// Each read of either command property builds a new command instance, so a binding that
        /// reads it twice gets two distinct objects.
        /// </summary>
        public IMvxCommand<MenuItemType> SendMenuTappedEventCommand => new MvxCommand<MenuItemType>(SendMenuTappedEvent);

        public IMvxAsyncCommand SignOutCommand => new MvxAsyncCommand(SignOut);

        /// <summary>
        /// Builds the menu before starting the contact-details load. The load's callback searches
        /// MenuItems, so the collection has to exist first.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            var menuItems = await GetMenuItems();
            MenuItems = new ObservableCollection<MenuItem>(menuItems);

            // Runs without cancellation. ContactDetailsLoaded is the success callback that adjusts
            // visibility once the details arrive.
            BackgroundDataCall(DataService.GetFundContactDetails, CancellationToken.None, ContactDetailsLoaded);
        }

        /// <summary>
        /// Refines visibility of the Contact sub-entries from the loaded data. The lookups go
        /// through the Contact entry's submenu, and on the Unknown platform that entry has no
        /// submenu, so each lookup yields null and nothing changes.
        /// </summary>
        private void ContactDetailsLoaded(FundContactDetails fundContactDetails)
        {
            FundContactDetails = fundContactDetails;

            if (FundContactDetails != null)
            {
                // Facebook needs both an id and a page name. With an id but an empty page name the
                // entry stays hidden, even though OpenFacebook could use the id alone.
                var fundContactItem = MenuItems.FirstOrDefault(m => m.Type == MenuItemType.ContactUs)?.MenuItems?.FirstOrDefault(m => m.Type == MenuItemType.ContactFacebook);
                if (fundContactItem != null)
                {
                    fundContactItem.IsVisible = !string.IsNullOrWhiteSpace(FundContactDetails.FacebookId) && !string.IsNullOrWhiteSpace(FundContactDetails.FacebookPageName);
                }

                var websiteItem = MenuItems.FirstOrDefault(m => m.Type == MenuItemType.ContactUs)?.MenuItems?.FirstOrDefault(m => m.Type == MenuItemType.ContactWebsite);
                if (websiteItem != null)
                {
                    websiteItem.IsVisible = !string.IsNullOrWhiteSpace(FundContactDetails.WebsiteUrl);
                }
            }

            // The web-chat check depends only on GlobalSettings, so it runs even when the contact
            // details came back null.
            if (GlobalSettings != null)
            {
                var webChatItem = MenuItems.FirstOrDefault(m => m.Type == MenuItemType.ContactUs)?.MenuItems?.FirstOrDefault(m => m.Type == MenuItemType.WebChat);
                if (webChatItem != null)
                {
                    webChatItem.IsVisible = !string.IsNullOrWhiteSpace(GlobalSettings.WebChatUrl);
                }
            }
        }

        /// <summary>
        /// Success callback for the plan load started in OnAuthenticationUpdated. The
        /// authentication check drops a result that arrives after the user has already signed out.
        /// </summary>
        private void PlanLoaded(Plan plan)
        {
            if (Authentication.IsAuthenticated)
            {
                _paymentMenuItem.IsEnabled = plan != null && plan.AllowImmediatePayments;
                // A null plan disables payment with the load-error message. A plan without
                // immediate payments disables it with the plan-restriction message. A plan that
                // allows them enables it with an empty message.
                _paymentMenuItem.InformationalMessage = (plan == null ? Resources.AnErrorHasOccurredAttemptingToLoadYourPaymentPermissions : (plan.AllowImmediatePayments ? string.Empty : Resources.YourCurrentPlanDoesNotAllowUpFrontContributionPayments));
                _paymentMenuItem.IsLoading = false;
                if (plan != null)
                {
                    var ancillaryCode = plan?.ProductRate?.Product?.AncillarySetCode;
                    // Hospital-only when the plan has no ancillary set code, or when that code
                    // matches the configured ambulance-only extras code ignoring case. For
                    // example, a blank code gives true, a code equal to that setting in any casing
                    // gives true, and any other code gives false.
                    var isHospitalOnly = string.IsNullOrWhiteSpace(ancillaryCode) || (!string.IsNullOrWhiteSpace(GlobalSettings.AmbulanceOnlyExtrasCode) && GlobalSettings.AmbulanceOnlyExtrasCode.Equals(ancillaryCode, StringComparison.InvariantCultureIgnoreCase));
                    UserSettings.IsHospitalOnly = isHospitalOnly;
                }
            }
        }

        /// <summary>
        /// Failure callback for the same plan load. It leaves payment disabled with the error
        /// message and ends the loading state, so the entry does not spin indefinitely.
        /// </summary>
        private void PlanLoadError()
        {
            _paymentMenuItem.IsEnabled = false;
            _paymentMenuItem.InformationalMessage = Resources.AnErrorHasOccurredAttemptingToLoadYourPaymentPermissions;
            _paymentMenuItem.IsLoading = false;
        }

        /// <summary>
        /// Swaps the single sign-in/out entry in place by changing its title, type and action,
        /// instead of replacing it in the collection. This requires GetMenuItems to have run,
        /// because both held entries are dereferenced directly.
        /// </summary>
        protected override Task OnAuthenticationUpdated()
        {
            if (Authentication.IsAuthenticated)
            {
                _signInOrOutMenuItem.Title = Resources.SignOut;
                _signInOrOutMenuItem.Type = MenuItemType.SignOut;
                _signInOrOutMenuItem.MenuFunction = SignOut;
                // Payment stays in its loading state until PlanLoaded or PlanLoadError clears it.
                _paymentMenuItem.IsLoading = true;
                BackgroundDataCall(DataService.GetPlan, CancellationToken.None, PlanLoaded, PlanLoadError);
            }
            else
            {
                _signInOrOutMenuItem.Title = Resources.SignIn;
                _signInOrOutMenuItem.Type = MenuItemType.SignIn;
                _signInOrOutMenuItem.MenuFunction = SignIn;
                // When signed out, payment is enabled with no message, so tapping it goes to the
                // payment intro rather than showing a plan restriction.
                _paymentMenuItem.IsLoading = false;
                _paymentMenuItem.IsEnabled = true;
                _paymentMenuItem.InformationalMessage = null;
            }

            return base.OnAuthenticationUpdated();
        }

        protected override void OnInboxHasNewMessagesChanged()
        {
            // The inbox entry may not exist yet if this change arrives before the menu is built,
            // so the update is skipped in that case.
            if (_inboxMenuItem != null)
            {
                _inboxMenuItem.HasNotification = InboxHasNewMessages;
            }

            base.OnInboxHasNewMessagesChanged();
        }

        public IMvxAsyncCommand<MenuItem> ShowSubMenuCommand => new MvxAsyncCommand<MenuItem>(ShowSubMenu);
        /// <summary>
        /// Opens the submenu screen and passes the tapped entry itself as the navigation parameter,
        /// so that screen reads its children from the entry.
        /// </summary>
        private async Task ShowSubMenu(MenuItem menuItem)
        {
            await _navigationService.Navigate<MenuSubViewModel, MenuItem>(menuItem);
        }

        /// <summary>
        /// Sets the sign-in and inbox fields here, and the payment field through GetPaymentItem,
        /// while building the list. GlobalSettings is read without a null check. The only await is
        /// the settings entry, which may query the fingerprint service.
        /// </summary>
        private async Task<IEnumerable<MenuItem>> GetMenuItems()
        {
            _signInOrOutMenuItem = new MenuItem
            {
                Order = 13,
                Title = Resources.SignIn,
                Type = MenuItemType.SignIn,
                MenuFunction = SignIn,
                ShouldCloseMenu = true
            };

            _inboxMenuItem = new MenuItem
            {
                Order = 2,
                Title = Resources.Inbox,
                Type = MenuItemType.Inbox,
                ViewModelType = typeof(InboxViewModel),
                IsVisible = true
            };

            // List position does not decide display order. The Order values do, because the list
            // is sorted before it is returned.
            var items = new List<MenuItem>
            {
                GetMembershipMenuItem(),
                GetClaimsMenuItem(),
                _inboxMenuItem,
                GetPaymentItem(),
                new MenuItem
                {
                    Order = 4,
                    Title = Resources.Statements,
                    Type = MenuItemType.TaxStatements,
                    ViewModelType = typeof(TaxStatementsViewModel),
                    IsVisible = false
                },
                GetContactMenuItem(),
                new MenuItem
                {
                    Order = 5,
                    Title = Resources.Providers,
                    Type = MenuItemType.Providers,
                    MenuFunction = OpenProviders,
                    IsVisible = !string.IsNullOrWhiteSpace(GlobalSettings.ProviderSearchUrl)
                },
                GetNewsMenuItem(),
                new MenuItem
                {
                    Order = 7,
                    Title = Resources.MemberPerks,
                    Type = MenuItemType.MemberPerks,
                    MenuFunction = OpenMemberPerks,
                    IsVisible = !string.IsNullOrWhiteSpace(GlobalSettings.MemberPerksUrl)
                },
                new MenuItem
                {
                    Order = 8,
                    Title = Resources.SubmitDocument,
                    Type = MenuItemType.SubmitDocument,
                    ViewModelType = typeof(DocumentSelectionViewModel),
                    IsVisible = true
                },
                await GetSettingsMenuItem(),
                new MenuItem
                {
                    Order = 10,
                    Title = Resources.Help,
                    Type = MenuItemType.Help,
                    ViewModelType = string.IsNullOrWhiteSpace(GlobalSettings.HelpUrl) ? typeof(HelpViewModel) : null,
                    IsVisible = true,
                    MenuFunction = !string.IsNullOrWhiteSpace(GlobalSettings.HelpUrl) ? OpenHelpUrl : null
                },
                new MenuItem
                {
                    Order = 11,
                    Title = Resources.AppFeedback,
                    Type = MenuItemType.Feedback,
                    ViewModelType = typeof(FeedbackSelectionViewModel),
                    IsVisible = true
                },
                GetLegalMenu(),
                _signInOrOutMenuItem
            };

            // OrderBy is a stable sort, so entries with equal Order keep their list position.
            // Statements and Contact both use 4, so Statements comes first. The result is a
            // deferred query that Initialize materialises into the collection.
            return items.OrderBy(m => m.Order);
        }

        /// <summary>
        /// Stores the payment entry in its field as well as returning it, so the plan callbacks can
        /// update the same object that sits in the list.
        /// </summary>
        private MenuItem GetPaymentItem()
        {
            _paymentMenuItem = new MenuItem
            {
                Order = 3,
                Title = Resources.MakeAPayment,
                Type = MenuItemType.MakeAPayment,
                ViewModelType = typeof(PaymentIntroViewModel),
                IsVisible = true
            };
            return _paymentMenuItem;
        }

        /// <summary>
        /// Under Membership, benefit limits go to an authenticated web view through a MenuFunction
        /// when the fund configuration's UsePreAuthWebView is true. Otherwise they open
        /// BenefitsViewModel. A null Authentication section counts as false, because ?? binds
        /// tighter than the conditional operator.
        /// </summary>
        private MenuItem GetMembershipMenuItem()
        {
            return new MenuItem
            {
                Order = 0,
                Title = Resources.Membership,
                Type = MenuItemType.Membership,
                ShouldCloseMenu = false,
                MenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        Order = 0,
                        Title = Resources.PolicyDetails,
                        Type = MenuItemType.MembershipPolicy,
                        ViewModelType = typeof(PolicyViewModel),
                        IsVisible = true
                    },
                    new MenuItem
                    {
                        Order = 1,
                        Title = Resources.PeopleCovered,
                        Type = MenuItemType.MembershipPeople,
                        ViewModelType = typeof(MembersViewModel),
                        IsVisible = true
                    },
                    new MenuItem
                    {
                        Order = 2,
                        Title = Resources.YourCover,
                        Type = MenuItemType.MembershipCover,
                        ViewModelType = typeof(CoverViewModel),
                        IsVisible = false
                    },
                    new MenuItem
                    {
                        Order = 3,
                        Title = Resources.BenefitLimits,
                        IsVisible = true,
                        Type = MenuItemType.MembershipBenefitLimits,
                        ViewModelType = FundConfiguration.Authentication?.UsePreAuthWebView ?? false ? null : typeof(BenefitsViewModel),
                        MenuFunction = FundConfiguration.Authentication?.UsePreAuthWebView ?? false  ? OpenBenefitLimitsWebView : null
                    },
                    new MenuItem
                    {
                        Order = 4,
                        Title = Resources.ContactDetails,
                        Type = MenuItemType.MembershipContact,
                        ViewModelType = typeof(ContactDetailsViewModel)
                    },
                    new MenuItem
                    {
                        Order = 5,
                        Title = Resources.MenuContributionAccount ,
                        Type = MenuItemType.ContributionAccount,
                        ViewModelType = typeof(ContributionAccountViewModel),
                        IsVisible = true
                    },
                    new MenuItem
                    {
                        Order = 6,
                        Title = Resources.BenefitAccount,
                        Type = MenuItemType.BenefitAccount,
                        ViewModelType = typeof(BenefitAccountViewModel),
                        IsVisible = true
                    },
                    new MenuItem
                    {
                        Order = 7,
                        Title = Resources.GovernmentRebate,
                        Type = MenuItemType.GovernmentRebate,
                        ViewModelType = typeof(RebateDeclarationDetailsViewModel),
                        IsVisible = false
                    },
                    new MenuItem
                    {
                        Order = 8,
                        Title = Resources.RequestCard,
                        Type = MenuItemType.MembershipRequestCard,
                        ViewModelType = typeof(RequestCardViewModel)
                    },
                }
            };
        }

        /// <summary>
        /// Claims is a two-entry submenu: history first, then submission. ShouldCloseMenu is false,
        /// so tapping it expands the submenu instead of closing the menu.
        /// </summary>
        private MenuItem GetClaimsMenuItem()
        {
            return new MenuItem
            {
                Order = 1,
                Title = Resources.Claims,
                Type = MenuItemType.Claims,
                ShouldCloseMenu = false,
                MenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        Order = 0,
                        Title = Resources.History,
                        Type = MenuItemType.ClaimsHistory,
                        ViewModelType = typeof(ClaimsViewModel)
                    },
                    new MenuItem
                    {
                        Order = 1,
                        Title = Resources.SubmitClaim,
                        Type = MenuItemType.ClaimsSubmit,
                        ViewModelType = typeof(IntroViewModel)
                    }
                }
            };
        }

        /// <summary>
        /// Hidden and disabled only when all three hold: the platform is Unknown, NewsUrlWeb is
        /// empty and NewsUrl is empty. Any other case shows the entry and routes taps to OpenNews.
        /// </summary>
        private MenuItem GetNewsMenuItem()
        {
            if (DeviceInfo.Platform == DevicePlatform.Unknown
                && string.IsNullOrEmpty(GlobalSettings.NewsUrlWeb) && string.IsNullOrEmpty(GlobalSettings.NewsUrl))
            {
                return new MenuItem
                {
                    Order = 6,
                    Title = Resources.StoriesAndNews,
                    Type = MenuItemType.StoriesAndNews,
                    IsEnabled = false,
                    IsVisible = false
                };
            }
            return new MenuItem
            {
                Order = 6,
                Title = Resources.StoriesAndNews,
                Type = MenuItemType.StoriesAndNews,
                MenuFunction = OpenNews,
                IsVisible = true
            };
        }

        private MenuItem GetContactMenuItem()
        {
            // On the Unknown platform, Contact opens a single web view and has no submenu. Because
            // of that, the visibility updates in ContactDetailsLoaded find nothing to change
            // there.
            if (DeviceInfo.Platform == DevicePlatform.Unknown)
            {
                return new MenuItem
                {
                    Order = 4,
                    Title = Resources.Contact,
                    Type = MenuItemType.ContactUs,
                    ViewModelType = typeof(ContactUsWebViewModel)
                };
            }

            return new MenuItem
            {
                Order = 4,
                Title = Resources.Contact,
                Type = MenuItemType.ContactUs,
                ShouldCloseMenu = false,
                MenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        // New enquiry and email share Order 0. Which one the user sees depends on
                        // UseEnquiriesInsteadOfEmail for the enquiry entry, and OpenEmail also
                        // branches on that setting. Website and Facebook start with these initial
                        // values and are revised by ContactDetailsLoaded.
                        Order= 0,
                        Title = Resources.NewEnquiry,
                        Type = MenuItemType.ContactNewEnquiry,
                        MenuFunction = OpenNewEnquiry,
                        IsVisible = UseEnquiriesInsteadOfEmail,
                        ShouldCloseMenu = false
                    },
                    new MenuItem
                    {
                        Order= 0,
                        Title = Resources.EmailMenu,
                        Type = MenuItemType.ContactEmail,
                        MenuFunction = OpenEmail,
                        ShouldCloseMenu = false
                    },
                    new MenuItem
                    {
                        Order = 1,
                        Title = Resources.WebChatTitle,
                        Type = MenuItemType.WebChat,
                        MenuFunction = OpenWebChat,
                        ShouldCloseMenu = false,
                        IsVisible = !string.IsNullOrWhiteSpace(GlobalSettings.WebChatUrl)
                    },
                    new MenuItem
                    {
                        Order = 2,
                        Title = Resources.Phone,
                        Type = MenuItemType.ContactPhone,
                        MenuFunction = OpenPhoneDialer,
                        ShouldCloseMenu = false
                    },
                    new MenuItem
                    {
                        Order = 3,
                        Title = Resources.FindUs,
                        Type = MenuItemType.ContactFindUs,
                        ViewModelType = typeof(FindUsViewModel),
                        IsVisible = true
                    },
                    new MenuItem
                    {
                        Order = 4,
                        Title = Resources.VisitWebsite,
                        Type = MenuItemType.ContactWebsite,
                        MenuFunction = OpenWebsite,
                        ShouldCloseMenu = false
                    },
                    new MenuItem
                    {
                        Order = 5,
                        Title = Resources.Facebook,
                        Type = MenuItemType.ContactFacebook,
                        MenuFunction = OpenFacebook,
                        ShouldCloseMenu = false,
                        IsVisible = false
                    }
                }
            };
        }

        /// <summary>
        /// On real devices, Settings is a submenu. On the Unknown platform it collapses into a
        /// single change-password entry that keeps Order 9, so it holds the same place in the
        /// top-level menu.
        /// </summary>
        private async Task<MenuItem> GetSettingsMenuItem()
        {
            var result = new MenuItem();

            if (DeviceInfo.Platform != DevicePlatform.Unknown)
            {
                result = new MenuItem
                {
                    Order = 9,
                    Title = Resources.Settings,
                    Type = MenuItemType.Settings,
                    ShouldCloseMenu = false
                };

                var subMenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        Order = 0,
                        Title = Resources.ForgotPassword,
                        Type = MenuItemType.SettingsForgotPassword,
                        ViewModelType = typeof(ResetPasswordVerificationViewModel)
                    },
                    new MenuItem
                    {
                        Order = 1,
                        Title = Resources.ChangePassword,
                        Type = MenuItemType.SettingsChangePassword,
                        ViewModelType = typeof(CurrentPasswordViewModel),
                    }
                };

                // Reset and app info take Orders 3 and 4. This leaves slot 2 for the biometric
                // entry, which is added conditionally later and then sorted into place.
                subMenuItems.Add(new MenuItem
                {
                    Order = 3,
                    Title = Resources.ResetApp,
                    Type = MenuItemType.SettingsResetApp,
                    MenuFunction = Reset,
                    ShouldCloseMenu = true
                });
                subMenuItems.Add(new MenuItem
                {
                    Order = 4,
                    Title = Resources.AppInfo,
                    Type = MenuItemType.AppInfo,
                    ViewModelType = typeof(AppInfoViewModel)
                });
                // Any exception from the fingerprint plugin is logged and swallowed. The settings
                // menu is then returned without a biometric entry, but with the four entries
                // already added.
                try
                {
                    if ((await _fingerprintService.GetAvailabilityAsync()) == FingerprintAvailability.Available)
                    {
                        var biometricLabel = string.Empty;
                        var authType = await _fingerprintService.GetAuthenticationTypeAsync();
                        // On iOS, fingerprint maps to the Touch ID label and face maps to the Face
                        // ID label. Any other type leaves the label empty, and an empty label
                        // means no entry is added.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            if (authType == AuthenticationType.Fingerprint)
                            {
                                biometricLabel = Resources.TouchId;
                            }
                            else if (authType == AuthenticationType.Face)
                            {
                                biometricLabel = Resources.FaceId;
                            }
                        }
                        else
                        {
                            // Outside iOS, only fingerprint gets a label. A face-only device there
                            // gets no biometric entry.
                            biometricLabel = authType == AuthenticationType.Fingerprint ? Resources.Biometrics : string.Empty;
                        }
                        if (!string.IsNullOrWhiteSpace(biometricLabel))
                        {
                            // The entry type follows the sensor, so a face sensor produces
                            // SettingsFaceId and anything else produces SettingsFingerprint. Both
                            // open the same biometric screen.
                            var biometricLoginMenuItem = new MenuItem
                            {
                                Order = 2,
                                Title = biometricLabel,
                                Type = (authType == AuthenticationType.Face ? MenuItemType.SettingsFaceId : MenuItemType.SettingsFingerprint),
                                ViewModelType = typeof(BiometricViewModel)
                            };
                            subMenuItems.Add(biometricLoginMenuItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CrashService.LogException(ex);
                }

                // Sorting places the biometric entry, when present, between change password and
                // reset.
                result.MenuItems = subMenuItems.OrderBy(m => m.Order).ToList();
            }
            else
            {
                result = new MenuItem
                {
                    Order = 9,
                    Title = Resources.ChangePassword,
                    Type = MenuItemType.SettingsChangePassword,
                    ViewModelType = typeof(CurrentPasswordViewModel)
                };
            }

            return result;
        }

        private MenuItem GetLegalMenu()
        {
            return new MenuItem
            {
                Order = 12,
                Title = Resources.Legal,
                Type = MenuItemType.Legal,
                ShouldCloseMenu = false,
                MenuItems = new List<MenuItem>
                {
                    new MenuItem
                    {
                        Order = 0,
                        Title = Resources.PrivacyPolicy,
                        Type = MenuItemType.PrivacyPolicy,
                        MenuFunction = OpenPrivacyPolicy,
                        ShouldCloseMenu = false
                    },
                    new MenuItem
                    {
                        Order = 1,
                        Title = Resources.TermsAndConditions,
                        Type = MenuItemType.TermsAndConditions,
                        MenuFunction = OpenTermsAndConditions,
                        ShouldCloseMenu = false,
                        IsVisible = true
                    }
                }
            };
        }

        /// <summary>
        /// With enquiries enabled, this opens the authenticated enquiries web view and skips the
        /// audit log. Otherwise it records a ContactEmail audit event and composes an email to the
        /// fund.
        /// </summary>
        private async Task OpenEmail()
        {
            if (UseEnquiriesInsteadOfEmail)
            {
                await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
                {
                    Title = Resources.EmailMenu,
                    WebViewTarget = WebViewTarget.ViewEnquiries
                });
            }
            else
            {
                var auditLog = new AuditLog
                {
                    EventName = "ContactEmail"
                };
                // The audit call is started before the address check, so the event is recorded
                // even when no email address is known and nothing else happens.
                DataCall(ct => DataService.AddAuditLog(auditLog, ct));
                if (!string.IsNullOrWhiteSpace(FundContactDetails?.EmailAddress))
                {
                    string subject;
                    // Signed-in users get their membership id appended to the subject, which is
                    // read from stored settings. Anonymous users get the plain subject.
                    if (IsAuthenticated)
                    {
                        var memberId = await UserSettings.GetMembershipId();
                        subject = $"General Enquiry - {Resources.MembershipId} {memberId}";
                    }
                    else
                    {
                        subject = "General Enquiry";
                    }

                    var message = new EmailMessage
                    {
                        To = new List<string> { FundContactDetails.EmailAddress },
                        Subject = subject,
                        Body = string.Empty,
                        BodyFormat = EmailBodyFormat.PlainText
                    };

                    try
                    {
                        await Email.ComposeAsync(message);
                    }
                    catch
                    {
                        // If composing fails, for example when no mail client is available, the
                        // address is shown in a dialog whose OK button copies it to the clipboard.
                        var copy = await UserDialogs.ConfirmAsync(new ConfirmConfig
                        {
                            Title = Resources.Email,
                            Message = FundContactDetails.EmailAddress,
                            CancelText = Resources.Close,
                            OkText = Resources.Copy
                        });
                        if (copy)
                        {
                            await Clipboard.SetTextAsync(FundContactDetails.EmailAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when details are missing or the URL is blank. ContactDetailsLoaded hides
        /// the entry in the blank case.
        /// </summary>
        private async Task OpenWebsite()
        {
            if (!string.IsNullOrWhiteSpace(FundContactDetails?.WebsiteUrl))
            {
                await Browser.OpenAsync(FundContactDetails.WebsiteUrl);
            }
        }

        /// <summary>
        /// This only acts when a web chat URL is configured. If the contact centre is closed, the
        /// user is offered an enquiry or an email instead. Contact details that haven't loaded
        /// are treated as a closed contact centre.
        /// </summary>
        private async Task OpenWebChat()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings?.WebChatUrl) && FundContactDetails?.IsOpen == true)
            {
                    await Browser.OpenAsync(GlobalSettings.WebChatUrl);
            } else if (!string.IsNullOrWhiteSpace(GlobalSettings?.WebChatUrl) && FundContactDetails?.IsOpen != true)
            {
                var confirm = await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Message = Resources.ContactCentreIsCurrentlyCloseMessage,
                    CancelText = Resources.Cancel,
                    OkText = Resources.Yes
                });

                // Declining the closed-centre prompt does nothing. Accepting it routes to the same
                // channel the Contact submenu offers for written contact.
                if (confirm)
                {
                    if (UseEnquiriesInsteadOfEmail)
                    {
                        await OpenNewEnquiry();
                    }
                    else
                    {
                        await OpenEmail();
                    }
                }
            }
        }

        /// <summary>
        /// Tries the Facebook app first through its profile URI. The early return stops a second,
        /// browser launch when the app opens.
        /// </summary>
        private async Task OpenFacebook()
        {
            var facebookId = FundContactDetails?.FacebookId;
            var facebookPageName = FundContactDetails?.FacebookPageName;
            if (!string.IsNullOrWhiteSpace(facebookId))
            {
                var uri = $"fb://profile/{facebookId}";
                if (await Launcher.CanOpenAsync(uri))
                {
                    await Launcher.OpenAsync(uri);
                    return;
                }
            }

            // This is reached when there is no id or the app cannot handle the URI. It opens the
            // public page by name, or does nothing if the name is blank.
            if (!string.IsNullOrWhiteSpace(facebookPageName))
            {
                await Browser.OpenAsync($"https://www.facebook.com/{facebookPageName}");
            }
        }

        /// <summary>
        /// Logs a ContactPhone audit event on every tap, then dials only when a number exists and
        /// the contact centre is open.
        /// </summary>
        private async Task OpenPhoneDialer()
        {
            var auditLog = new AuditLog
            {
                EventName = "ContactPhone"
            };
            DataCall(ct => DataService.AddAuditLog(auditLog, ct));
            // A missing number is handled the same way as a closed centre, so the user sees the
            // closed-centre prompt in either case.
            if (!string.IsNullOrWhiteSpace(FundContactDetails?.PhoneNumber) && FundContactDetails.IsOpen)
            {
                try
                {
                    // If the dialer is unavailable or throws, the catch shows the number with a
                    // copy option instead.
                    PhoneDialer.Open(FundContactDetails.PhoneNumber);
                }
                catch
                {
                    var copy = await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Title = Resources.Phone,
                        Message = FundContactDetails.PhoneNumber,
                        CancelText = Resources.Close,
                        OkText = Resources.Copy
                    });
                    if (copy)
                    {
                        await Clipboard.SetTextAsync(FundContactDetails.PhoneNumber);
                    }
                }
            }
            else
            {
                var confirm = await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Message = Resources.ContactCentreIsCurrentlyCloseMessage,
                    CancelText = Resources.Cancel,
                    OkText = Resources.Yes
                });

                if (confirm)
                {
                    if (UseEnquiriesInsteadOfEmail)
                    {
                        await OpenNewEnquiry();
                    }
                    else
                    {
                        await OpenEmail();
                    }
                }
            }
        }

        /// <summary>
        /// The web news URL is used only on the Unknown platform. The NewsUrl check then decides
        /// between opening that URL in the browser and showing the in-app news screen.
        /// </summary>
        private async Task OpenNews()
        {
            if (DeviceInfo.Platform == DevicePlatform.Unknown && !string.IsNullOrWhiteSpace(GlobalSettings.NewsUrlWeb))
            {
                await Browser.OpenAsync(GlobalSettings.NewsUrlWeb);
            }

            if (!string.IsNullOrWhiteSpace(GlobalSettings.NewsUrl))
            {
                await Browser.OpenAsync(GlobalSettings.NewsUrl);
            }
            else
            {
                await _navigationService.Navigate<NewsViewModel>();
            }
        }

        /// <summary>
        /// Each of these URL launchers rechecks its setting, because the entry that calls it may be
        /// visible while the setting is blank, in which case the tap does nothing.
        /// </summary>
        private async Task OpenHelpUrl()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.HelpUrl))
            {
                await Browser.OpenAsync(GlobalSettings.HelpUrl);
            }
        }

        private async Task OpenMemberPerks()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.MemberPerksUrl))
            {
                await Browser.OpenAsync(GlobalSettings.MemberPerksUrl);
            }
        }

        private async Task OpenProviders()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.ProviderSearchUrl))
            {
                await Browser.OpenAsync(GlobalSettings.ProviderSearchUrl);
            }
        }

        /// <summary>
        /// Both web-view helpers hand a target enum to the authenticated web view, which decides
        /// what page to load.
        /// </summary>
        private async Task OpenBenefitLimitsWebView()
        {
            await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
            {
                Title = Resources.BenefitLimits,
                WebViewTarget = WebViewTarget.BenefitLimits
            });
        }

        private async Task OpenNewEnquiry()
        {
            await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
            {
                Title = Resources.NewEnquiry,
                WebViewTarget = WebViewTarget.SubmitEnquiry
            });
        }

        /// <summary>
        /// Used as the MenuFunction of the shared entry while signed out. OnAuthenticationUpdated
        /// swaps it for SignOut after sign-in.
        /// </summary>
        private async Task SignIn()
        {
            await _navigationService.Navigate<SignInViewModel>();
        }

        /// <summary>
        /// Marking the user signed out and telling the listeners triggers OnAuthenticationUpdated,
        /// which turns the entry back into sign-in. Setting the token expiry to now and blanking
        /// the access token keeps the old session from being reused.
        /// </summary>
        private async Task SignOut()
        {
            // Server sign-out and cache clearing happen before the authentication flag changes.
            // Any listener reacting to the later notification then finds no cached user data.
            DataService.SignOut(CancellationToken.None);
            DataService.ClearUserCache();

            Authentication.IsAuthenticated = false;
            UserSettings.TokenExpires = DateTimeOffset.UtcNow;
            await UserSettings.SetAccessToken(string.Empty);
			DataService.ClearInMemeryRememberMFAToken();
            // Raised last, after the flag, expiry, token and remembered MFA token are all updated,
            // so listeners see the complete signed-out state.
            Authentication.InvokeAuthenticatedChanged();
        }

        /// <summary>
        /// Unlike SignOut, this wipes the stored identity and onboarding state and returns to the
        /// start screen, but only after the user confirms in a dialog.
        /// </summary>
        private async Task Reset()
        {
            var confirm = await UserDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = Resources.AreYouSureYouWantToClearYourSignInAndResetApp,
                CancelText = Resources.Cancel,
                OkText = Resources.Reset
            });

            if (!confirm)
            {
                return;
            }

            // Tokens, membership id, username and person id are all reset, and the numeric ids are
            // reset to 0.
            await UserSettings.SetRefreshToken(string.Empty);
            await UserSettings.SetAccessToken(string.Empty);
            await UserSettings.SetMembershipId(0);
            await UserSettings.SetUsername(string.Empty);
            await UserSettings.SetPersonId(0);

            // Clearing registration and biometric flags makes the next launch behave like a
            // first-time setup.
            UserSettings.HasBiometricLogin = false;
            UserSettings.HasRegistered = false;

            Authentication.IsAuthenticated = false;
            // The terms date is reset to the Unix epoch, which is 0 seconds, and the dismissed
            // alert id is reset to 0, so stored acceptance and dismissal no longer apply.
            UserSettings.TermsAndConditionsDate = DateTimeOffset.FromUnixTimeSeconds(0);
            UserSettings.DismissedAlertId = 0;
            UserSettings.DontShowSignInFasterAgain = false;
            UserSettings.HasUserTurnedOnRememberMfa = false;

            // Both the user cache and the system cache are cleared here, whereas SignOut clears
            // only the user cache.
            DataService.ClearUserCache();
            DataService.ClearSystemCache();
            DataService.ClearInMemeryRememberMFAToken();

            await _navigationService.Navigate<StartViewModel>();
        }

        /// <summary>
        /// Prefers the configured external privacy policy URL and falls back to the in-app policy
        /// screen when it is blank.
        /// </summary>
        private async Task OpenPrivacyPolicy()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.PrivacyPolicyUrl))
            {
                await Browser.OpenAsync(GlobalSettings.PrivacyPolicyUrl);
            }
            else
            {
                await _navigationService.Navigate<PrivacyPolicyViewModel>();
            }
        }

        /// <summary>
        /// Only the Unknown platform fetches terms content and opens its URL when one is present.
        /// Devices, and a fetch that returns null or has no URL, use the in-app terms screen.
        /// </summary>
        private async Task OpenTermsAndConditions()
        {
            if (DeviceInfo.Platform == DevicePlatform.Unknown)
            {
                var content = await DataCall(DataService.GetTermsAndConditions);
                if (content != null && !string.IsNullOrEmpty(content.Url))
                {
                    await Browser.OpenAsync(content.Url);
                }
                else
                {
                    await _navigationService.Navigate<TermsAndConditionsAltViewModel>();
                }
            }
            else
            {
                await _navigationService.Navigate<TermsAndConditionsAltViewModel>();
            }
        }

        /// <summary>
        /// Invoked from the menu view through SendMenuTappedEventCommand with the tapped entry's
        /// type.
        /// </summary>
        private void SendMenuTappedEvent(MenuItemType menuItemType)
        {
            try
            {
                // The event name is "menu_", then the snake-cased type name, then "_tapped". Any
                // exception from the conversion or from logging is swallowed, so a tap is never
                // interrupted.
                var eventString = $"menu_{menuItemType.ToString().ToSnakeCase()}_tapped";
                _analyticsService.LogEvent(eventString);
            }
            catch
            {
            }
        }
    }
}
