/*
 * Drives the benefit limits screen for one speciality. Prepare receives the speciality and logs a
 * view event. Initialize then loads the product webpage, falls back to the member's first
 * speciality when none was passed, and calls Process. Process builds the swipeable list of limits,
 * picks the one to show first and decides whether the swipe intro appears. Commands use that state
 * to open the details screen or the product page, and to record that the intro was dismissed.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Constants.Analytics;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class BenefitViewModel : BaseViewModel<BenefitLimitSpeciality>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Read once per instance when it is created, and false when the authentication
        /// configuration is null. It also steers the webpage fallback in Initialize and the branch
        /// taken in ViewProductWebpage.
        /// </summary>
        private bool UsePreAuthWebViewForProductDescription = FundConfiguration.Authentication?.UsePreAuthWebView ?? false;

        private bool showIntroScreen;
        private BenefitLimitSpeciality benefitLimitSpeciality;
        private IList<BenefitLimit> benefitLimits;
        private BenefitLimit currentLimit;
        private string productWebpage;

        public BenefitViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.BenefitLimits;

        public override string Subtitle => BenefitLimitSpeciality?.Name;

        public string Disclaimer => BenefitLimitSpeciality?.Disclaimer;

        public override string ScreenName => "benefit_details";

        public override string BackButtonText => Resources.BackToCategories;

        public bool ShowIntroScreen
        {
            get => showIntroScreen;
            private set
            {
                if (showIntroScreen == value)
                {
                    return;
                }

                showIntroScreen = value;
                RaisePropertyChanged(nameof(ShowIntroScreen));
            }
        }

        /// <summary>
        /// Subtitle and Disclaimer are derived from this value, so the setter raises change
        /// notifications for them as well. The equality guard skips all three notifications when
        /// the same speciality is set again.
        /// </summary>
        public BenefitLimitSpeciality BenefitLimitSpeciality
        {
            get => benefitLimitSpeciality;
            private set
            {
                if (Equals(benefitLimitSpeciality, value))
                {
                    return;
                }

                benefitLimitSpeciality = value;
                RaisePropertyChanged(nameof(Subtitle));
                RaisePropertyChanged(nameof(Disclaimer));
                RaisePropertyChanged(nameof(BenefitLimitSpeciality));
            }
        }

        public IList<BenefitLimit> BenefitLimits
        {
            get => benefitLimits;
            private set
            {
                if (Equals(benefitLimits, value))
                {
                    return;
                }

                benefitLimits = value;
                RaisePropertyChanged(nameof(BenefitLimits));
            }
        }

        public BenefitLimit CurrentLimit
        {
            get => currentLimit;
            set
            {
                if (Equals(currentLimit, value))
                {
                    return;
                }

                currentLimit = value;
                RaisePropertyChanged(nameof(CurrentLimit));
            }
        }

        public string ProductWebpage
        {
            get => productWebpage;
            set
            {
                if (string.Equals(productWebpage, value))
                {
                    return;
                }

                productWebpage = value;
                RaisePropertyChanged(nameof(ProductWebpage));
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new command instance around the same
        /// handler.
        /// </summary>
        public IMvxAsyncCommand ViewDetailsCommand => new MvxAsyncCommand(ViewDetails);

        public IMvxAsyncCommand ViewProductWebpageCommand => new MvxAsyncCommand(ViewProductWebpage);

        /// <summary>
        /// Saves the dismissal in user settings, so Process keeps the intro hidden on later visits.
        /// </summary>
        public IMvxCommand DismissIntroCommand => new MvxCommand(() =>
        {
            UserSettings.HasSeenBenefitLimitsSwipeIntro = true;
            ShowIntroScreen = false;
        });

        public override async Task Initialize()
        {
            await base.Initialize();

            // Product errors are routed to OnProductLoadFailed. When the product or its webpage is
            // null, the value becomes empty, unless the preauthenticated web view is enabled. In
            // that case a fixed non-empty value keeps ProductWebpage from being blank.
            var product = await DataCall(DataService.GetProduct,
                 onError: OnProductLoadFailed);
            ProductWebpage = product?.Webpage ?? (UsePreAuthWebViewForProductDescription ? "https://dummyvalue" : string.Empty);

            // Prepare(parameter) normally supplies the speciality before Initialize runs. When it
            // is still null, the first speciality of the first member benefit is used instead.
            if (BenefitLimitSpeciality is null)
            {
                var memberBenefits = await DataCall(DataService.GetBenefitLimits);
                BenefitLimitSpeciality = memberBenefits.FirstOrDefault()?.BenefitLimitSpecialities?.FirstOrDefault();
            }

            if (BenefitLimitSpeciality != null)
            {
                Process();
            }
        }

        public override void Prepare()
        {
        }

        /// <summary>
        /// The analytics event is logged only when the speciality carries at least one limit. A
        /// null or empty speciality is still stored, and Initialize can later replace a null one.
        /// </summary>
        public override void Prepare(BenefitLimitSpeciality parameter)
        {
            BenefitLimitSpeciality = parameter;
            if (BenefitLimitSpeciality?.BenefitLimits is null || BenefitLimitSpeciality.BenefitLimits.Count == 0)
            {
                return;
            }

            var parameters = new Dictionary<string, object>
            {
                { "benefit_category", parameter.Name },
            };

            _analyticsService.LogEvent(Events.BenefitDetailsViewed, parameters);
        }

        private void Process()
        {
            if (BenefitLimitSpeciality?.BenefitLimits is null || BenefitLimitSpeciality.BenefitLimits.Count == 0)
            {
                return;
            }

            // Speciality-wide limits are ordered by Available ascending, then Total descending.
            // For example, entries with Available/Total of 200/500, 100/1000 and 200/300 order as
            // 100/1000, 200/500, 200/300, so the first entry is the one with the least remaining.
            var specialityLimits = BenefitLimitSpeciality.BenefitLimits.Where(l => l.IsSpecialityLimit).OrderBy(l => l.Available).ThenByDescending(l => l.Total);
            var limits = BenefitLimitSpeciality.BenefitLimits.Where(l => !l.IsSpecialityLimit).ToList();
            if (specialityLimits.Any())
            {
                var limit = specialityLimits.FirstOrDefault();
                // A single summary row stands in for all speciality-wide limits. It takes its code
                // and name from the speciality and its figures from the first ordered limit.
                // IsSpecialityLimit is true only when more than one speciality limit exists: three
                // give true, one gives false.
                var specLimit = new BenefitLimit
                {
                    Code = BenefitLimitSpeciality.Code,
                    Name = BenefitLimitSpeciality.Name,
                    Available = limit.Available,
                    Total = limit.Total,
                    Type = limit.Type,
                    Level = limit.Level,
                    IsSpecialityLimit = specialityLimits.Count() > 1,
                    DateFrom = limit.DateFrom,
                    DateTo = limit.DateTo,
                };
                limits.Insert(0, specLimit);
            }

            // The Select is used for its side effects, resetting each row's graph values and
            // animation flag. ToList forces them to run before the list is published.
            var benefitLimits = limits.Select(l =>
            {
                l.AvailableGraphValue = l.Total;
                l.AvailableValue = l.Available;
                l.HasAnimated = false;
                return l;
            }).ToList();

            BenefitLimits = benefitLimits;

            // LimitCodeToShow is matched against each row's Code, ignoring case. When no row
            // matches, or no code is given, the check below falls back to the first row.
            if (!string.IsNullOrWhiteSpace(BenefitLimitSpeciality.LimitCodeToShow))
            {
                CurrentLimit = BenefitLimits.FirstOrDefault(l => BenefitLimitSpeciality.LimitCodeToShow.Equals(l.Code, System.StringComparison.InvariantCultureIgnoreCase));
            }

            if (CurrentLimit == null)
            {
                CurrentLimit = BenefitLimits.FirstOrDefault();
            }

            // The intro appears only when there is more than one row to swipe through and the user
            // has never dismissed it.
            ShowIntroScreen = !UserSettings.HasSeenBenefitLimitsSwipeIntro && BenefitLimits.Count > 1;
        }

        private async Task ViewDetails()
        {
            if (BenefitLimitSpeciality != null)
            {
                // The details list holds every raw limit of the speciality, including
                // speciality-wide ones. The first displayed row, which is the summary row when one
                // was built, is put in front. This relies on Process having filled BenefitLimits.
                var levels = BenefitLimitSpeciality.BenefitLimits.ToList();
                levels.Insert(0, BenefitLimits.First());

                await _navigationService.Navigate<BenefitDetailsViewModel, IList<BenefitLimit>>(levels);
            }
        }

        private async Task OnProductLoadFailed(System.Exception e)
        {
        }

        private async Task ViewProductWebpage()
        {
            // When the preauthenticated view is enabled, the product sheet opens in the
            // authenticated web view and ProductWebpage is ignored. Otherwise the page opens in
            // the system browser only if it parses as an absolute URI, with the analytics event
            // logged first.
            if (UsePreAuthWebViewForProductDescription)
            {
                await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
                {
                    Title = Resources.PolicyDetails,
                    WebViewTarget = WebViewTarget.ViewProductSheet,
                });
            }
            else if (!string.IsNullOrWhiteSpace(ProductWebpage) && System.Uri.TryCreate(ProductWebpage, System.UriKind.Absolute, out var uri))
            {
                var analyticsParameters = new Dictionary<string, object>
                {
                    { "benefit_category", BenefitLimitSpeciality?.Name ?? string.Empty },
                };
                _analyticsService.LogEvent(Events.PolicyDetailsViewed, analyticsParameters);

                await Xamarin.Essentials.Browser.OpenAsync(uri);
            }
        }
    }
}
