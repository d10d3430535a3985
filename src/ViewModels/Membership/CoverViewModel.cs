/*
 * Backs the member's cover screen. It loads the plan and membership, sorts hospital clinical
 * categories into included, restricted and excluded lists, loads extras benefit limits for one
 * chosen person, and tracks callback requests. Initialize drives the whole load. Each category
 * list and the limits list keep an unfiltered copy in a private field next to the bound
 * ObservableRangeCollection; a search result rebuilds the bound collections from those copies, and
 * ClearSearch restores them. Setting SelectedPerson starts a new benefit-limit load, and the
 * callback for that load reapplies any active search. A callback request either opens a configured
 * URL or records the local time, which hides every callback button.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Microsoft.Extensions.Options;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    /// <summary>
    /// The string type argument is the navigation parameter that MvvmCross passes to
    /// Prepare(string) before Initialize runs.
    /// </summary>
    public class CoverViewModel : BaseViewModel<string>
    {
        /// <summary>
        /// Used to open the cover info, benefit, item selection and cover search screens, and to
        /// await the result that the selection and search screens return.
        /// </summary>
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        #region Variables

        Plan plan;
        TextContent hospitalTermsAndConditions;
        bool hasHospitalCover;

        /// <summary>
        /// These hold the unfiltered categories split by cover status in Initialize. They stay null
        /// when no categories were loaded, and FilterWithSearchResult and ClearSearch test for null
        /// to skip a list entirely.
        /// </summary>
        List<ClinicalCategory> _includedClinicalCategories;
        List<ClinicalCategory> _restrictedClinicalCategories;
        List<ClinicalCategory> _excludedClinicalCategories;

        /// <summary>
        /// These are the collections the view shows. Each is created once and then changed in place
        /// with Clear and AddRange, so no shown code calls the private setters, and counts and
        /// visibility are raised by hand after every refill.
        /// </summary>
        ObservableRangeCollection<ClinicalCategory> includedClinicalCategories = new ObservableRangeCollection<ClinicalCategory>();
        ObservableRangeCollection<ClinicalCategory> restrictedClinicalCategories = new ObservableRangeCollection<ClinicalCategory>();
        ObservableRangeCollection<ClinicalCategory> excludedClinicalCategories = new ObservableRangeCollection<ClinicalCategory>();

        bool includedExpanded;
        bool restrictedExpanded;
        bool excludedExpanded;

        string includedDescription;
        string restrictedDescription;
        string excludedDescription;

        /// <summary>
        /// Time a hospital or cover-review callback was requested. It is read from the data service
        /// in Initialize, or set to the current local time when the user makes a new request. Null
        /// means no request is known.
        /// </summary>
        DateTimeOffset? dateTimeHospitallCallback;
        bool benefitLimitsBusy;
        bool hasExtrasCover;

        /// <summary>
        /// All benefit limits of the selected person before search filtering, exposed through the
        /// _benefitLimits property. It is null while no limits are loaded for that person.
        /// </summary>
        List<BenefitLimitSpeciality> allBenefitLimits;

        /// <summary>
        /// Benefit limits shown on screen. This is either the full allBenefitLimits list or the
        /// subset that matches the current search.
        /// </summary>
        ObservableRangeCollection<BenefitLimitSpeciality> benefitLimits = new ObservableRangeCollection<BenefitLimitSpeciality>();
        Models.Membership membership;
        Person selectedPerson;

        /// <summary>
        /// True when the selected person has no limits, or when a search filters every limit out
        /// during a load.
        /// </summary>
        bool emptyLimits;

        ContentBlock noBenefitsContent;

        string productWebpage;

        /// <summary>
        /// Time an extras callback was requested. It is shown only when no hospital callback time
        /// is held, because DateTimeCallback prefers the hospital value.
        /// </summary>
        DateTimeOffset? dateTimeExtrasCallback;

        bool showExtras;
        CoverSearchResult coverSearchResult;

        /// <summary>
        /// Holds the code passed in through Prepare(string).
        /// </summary>
        string showClinicalCategoryCode;

        #endregion

        #region Constructor

        public CoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #endregion

        #region Properties

        public override string Title => Resources.YourCover;

        public override string Subtitle => Resources.YourCover;

        public override string ScreenName => "your_cover";

        public Plan Plan
        {
            get => plan;
            private set
            {
                if (Equals(plan, value))
                {
                    return;
                }
                plan = value;
                RaisePropertyChanged(nameof(Plan));
            }
        }

        /// <summary>
        /// Number of days inserted into each callback message format.
        /// </summary>
        public int DaysCallbackWithin => GlobalSettings.CallbackDays;

        public bool ShowCoverCallback => true;

        public TextContent HospitalTermsAndConditions
        {
            get => hospitalTermsAndConditions;
            private set
            {
                if (Equals(hospitalTermsAndConditions, value))
                {
                    return;
                }

                hospitalTermsAndConditions = value;
                // The derived flag is raised together with the value so that views bound to either
                // one refresh.
                RaisePropertyChanged(nameof(HasHospitalTermsAndConditions));
                RaisePropertyChanged(nameof(HospitalTermsAndConditions));
            }
        }

        public bool HasHospitalTermsAndConditions => HospitalTermsAndConditions != null;

        public bool HasHospitalCover
        {
            get => hasHospitalCover;
            private set
            {
                if (hasHospitalCover == value)
                {
                    return;
                }
                hasHospitalCover = value;
                RaisePropertyChanged(nameof(HasHospitalCover));
            }
        }

        public ObservableRangeCollection<ClinicalCategory> IncludedClinicalCategories
        {
            get => includedClinicalCategories;
            private set
            {
                if (Equals(includedClinicalCategories, value))
                {
                    return;
                }
                includedClinicalCategories = value;
                // The setter raises everything derived from the collection. A new command instance
                // is also raised, because each read of ViewClinicalCategoryDetailsCommand builds a
                // new one.
                RaisePropertyChanged(nameof(IncludedCount));
                RaisePropertyChanged(nameof(ShowIncluded));
                RaisePropertyChanged(nameof(ViewClinicalCategoryDetailsCommand));
                RaisePropertyChanged(nameof(IncludedClinicalCategories));
            }
        }
        
        public ObservableRangeCollection<ClinicalCategory> RestrictedClinicalCategories
        {
            get => restrictedClinicalCategories;
            private set
            {
                if (Equals(restrictedClinicalCategories, value))
                {
                    return;
                }
                restrictedClinicalCategories = value;
                RaisePropertyChanged(nameof(RestrictedCount));
                RaisePropertyChanged(nameof(ShowRestricted));
                RaisePropertyChanged(nameof(ViewClinicalCategoryDetailsCommand));
                RaisePropertyChanged(nameof(RestrictedClinicalCategories));
            }
        }
        
        public ObservableRangeCollection<ClinicalCategory> ExcludedClinicalCategories
        {
            get => excludedClinicalCategories;
            private set
            {
                if (Equals(excludedClinicalCategories, value))
                {
                    return;
                }
                excludedClinicalCategories = value;
                RaisePropertyChanged(nameof(ExcludedCount));
                RaisePropertyChanged(nameof(ShowExcluded));
                RaisePropertyChanged(nameof(ExcludedClinicalCategories));
            }
        }

        /// <summary>
        /// Each count falls back to 0 for a null collection, so the Show flags below are false in
        /// that case.
        /// </summary>
        public int IncludedCount => IncludedClinicalCategories?.Count ?? 0;

        public int RestrictedCount => RestrictedClinicalCategories?.Count ?? 0;

        public int ExcludedCount => ExcludedClinicalCategories?.Count ?? 0;

        public bool ShowIncluded => IncludedCount > 0;

        public bool ShowRestricted => RestrictedCount > 0;

        public bool ShowExcluded => ExcludedCount > 0;

        /// <summary>
        /// The view can toggle this setter. FilterWithSearchResult only ever sets it to true, when
        /// a search leaves at least one match, and never collapses the section again.
        /// </summary>
        public bool IncludedExpanded
        {
            get => includedExpanded;
            set
            {
                if (includedExpanded == value)
                {
                    return;
                }
                
                includedExpanded = value;
                RaisePropertyChanged(nameof(IncludedExpanded));
            }
        }
        
        public bool RestrictedExpanded
        {
            get => restrictedExpanded;
            set
            {
                if (restrictedExpanded == value)
                {
                    return;
                }
                
                restrictedExpanded = value;
                RaisePropertyChanged(nameof(RestrictedExpanded));
            }
        }
        
        public bool ExcludedExpanded
        {
            get => excludedExpanded;
            set
            {
                if (excludedExpanded == value)
                {
                    return;
                }
                
                excludedExpanded = value;
                RaisePropertyChanged(nameof(ExcludedExpanded));
            }
        }

        public string IncludedDescription
        {
            get => includedDescription;
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case still
                // counts as a change and raises a notification.
                if (string.Equals(includedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                includedDescription = value;
                RaisePropertyChanged(nameof(IncludedDescription));
            }
        }
        
        public string RestrictedDescription
        {
            get => restrictedDescription;
            set
            {
                if (string.Equals(restrictedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                restrictedDescription = value;
                RaisePropertyChanged(nameof(RestrictedDescription));
            }
        }
        
        public string ExcludedDescription
        {
            get => excludedDescription;
            set
            {
                if (string.Equals(excludedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                excludedDescription = value;
                RaisePropertyChanged(nameof(ExcludedDescription));
            }
        }

        /// <summary>
        /// Every command property here is expression-bodied, so each read returns a new command
        /// object rather than a cached one.
        /// </summary>
        public IMvxAsyncCommand RequestCoverReviewCallbackCommand => new MvxAsyncCommand(RequestCoverReviewCallback);

        public IMvxAsyncCommand RequestHospitalCallbackCommand => new MvxAsyncCommand(RequestHospitalCallback);

        public IMvxAsyncCommand<ClinicalCategory> RequestClinicalCategoryCallbackCommand => new MvxAsyncCommand<ClinicalCategory>(RequestClinicalCategoryCallback);
        
        public IMvxAsyncCommand ViewHospitalInfoCommand => new MvxAsyncCommand(ViewHospitalInfo);

        public IMvxCommand<ClinicalCategory> ViewClinicalCategoryDetailsCommand => new MvxCommand<ClinicalCategory>(ViewClinicalCategoryDetails);

        /// <summary>
        /// Turns false as soon as either callback time exists. The hospital, clinical-category and
        /// extras buttons all derive from this value, so they hide together.
        /// </summary>
        public bool ShowCallbackButton => DateTimeCallback == null;

        /// <summary>
        /// The hospital time comes first. For example, with a hospital time of null and an extras
        /// time set, the extras time is returned. With both set, the hospital time is returned.
        /// </summary>
        public DateTimeOffset? DateTimeCallback => DateTimeHospitallCallback ?? DateTimeExtrasCallback;

        public DateTimeOffset? DateTimeHospitallCallback
        {
            get => dateTimeHospitallCallback;
            // The setter raises every member derived from DateTimeCallback, because the combined
            // time drives all buttons and both messages whichever source changed.
            private set
            {
                if (DateTimeOffset.Equals(dateTimeHospitallCallback, value))
                {
                    return;
                }
                dateTimeHospitallCallback = value;
                RaisePropertyChanged(nameof(DateTimeCallback));
                RaisePropertyChanged(nameof(ShowCallbackButton));
                RaisePropertyChanged(nameof(ShowHospitalCallbackButton));
                RaisePropertyChanged(nameof(AllowIncludedHospitalCoverCallback));
                RaisePropertyChanged(nameof(ShowClinicalCategoryCallbackButton));
                RaisePropertyChanged(nameof(ShowExtrasCallbackButton));
                RaisePropertyChanged(nameof(HospitalCallbackMessage));
                RaisePropertyChanged(nameof(ExtrasCallbackMessage));
                RaisePropertyChanged(nameof(DateTimeHospitallCallback));
            }
        }

        public string HospitalCallbackMessage
        {
            get
            {
                // Returns null when no callback is known, so the view has nothing to show.
                if (!DateTimeCallback.HasValue)
                {
                    return null;
                }
                
                // A request from the last five minutes shows the "received" message. For example,
                // a request at 10:00 read at 10:03 gives the received message; read at 10:06 it
                // gives the dated message, with the request time as format argument 0 and the day
                // count as argument 1.
                if (DateTimeCallback.Value >= DateTimeOffset.Now.AddMinutes(-5))
                {
                    return string.Format(Resources.CallbackRequestReceivedMessage, DaysCallbackWithin);
                }
                return string.Format(Resources.YouRequestedACallBackOn, DateTimeCallback.Value, DaysCallbackWithin);
            }
        }
        
        public bool ShowHospitalCallbackButton => ShowCallbackButton;

        /// <summary>
        /// Evaluates to false in every state because of the trailing &amp;&amp; false. The callback
        /// setters still raise it along with the other derived flags.
        /// </summary>
        public bool AllowIncludedHospitalCoverCallback => ShowHospitalCallbackButton && false;

        public bool ShowClinicalCategoryCallbackButton => ShowHospitalCallbackButton && false;

        /// <summary>
        /// Does not depend on any callback time. It is formatted again from the day count on every
        /// read.
        /// </summary>
        public string ClinicalCategoryCallbackMessage => string.Format(Resources.CallRequested, DaysCallbackWithin);

        /// <summary>
        /// Set to true when a benefit-limit load starts in OnSelectedPersonChanged, and back to
        /// false at the start of OnBenefitLimitsLoadedSuccess.
        /// </summary>
        public bool BenefitLimitsBusy
        {
            get => benefitLimitsBusy;
            set
            {
                if (benefitLimitsBusy == value)
                {
                    return;
                }

                benefitLimitsBusy = value;
                RaisePropertyChanged(nameof(BenefitLimitsBusy));
            }
        }

        public bool HasExtrasCover
        {
            get => hasExtrasCover;
            private set
            {
                if (hasExtrasCover == value)
                {
                    return;
                }
                hasExtrasCover = value;
                RaisePropertyChanged(nameof(HasExtrasCover));
            }
        }

        /// <summary>
        /// Public wrapper around allBenefitLimits. It is reset to null before each load result is
        /// examined, so search and clear skip limits when the person has none.
        /// </summary>
        public List<BenefitLimitSpeciality> _benefitLimits
        {
            get => allBenefitLimits;
            private set
            {
                if (Equals(allBenefitLimits, value))
                {
                    return;
                }
                allBenefitLimits = value;
                RaisePropertyChanged(nameof(_benefitLimits));
            }
        }

        public ObservableRangeCollection<BenefitLimitSpeciality> BenefitLimits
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

        public Models.Membership Membership
        {
            get => membership;
            private set
            {
                if (Equals(membership, value))
                {
                    return;
                }
                membership = value;
                // MemberSelectionCommand is raised again so that a fresh command, and its
                // CanExecute check against the new People list, is picked up.
                RaisePropertyChanged(nameof(MemberSelectionCommand));
                RaisePropertyChanged(nameof(Membership));
            }
        }

        // ReSharper disable once ArrangeAccessorOwnerBody
        public Person SelectedPerson
        {
            get => selectedPerson;
            private set
            {
                if (Equals(selectedPerson, value))
                {
                    return;
                }

                selectedPerson = value;
                // The benefit-limit load starts before SelectedPerson itself is raised, so
                // BenefitLimitsBusy and EmptyLimits change first. A null person clears the shown
                // limits instead of loading.
                OnSelectedPersonChanged();
                
                RaisePropertyChanged(nameof(SelectedPerson));
            }
        }

        public bool EmptyLimits
        {
            get => emptyLimits;
            private set
            {
                if (emptyLimits == value)
                {
                    return;
                }
                emptyLimits = value;
                RaisePropertyChanged(nameof(EmptyLimits));
            }
        }

        /// <summary>
        /// Filled by the background content call started in Initialize. On error it becomes an
        /// empty ContentBlock rather than staying null.
        /// </summary>
        public ContentBlock NoBenefitsContent
        {
            get => noBenefitsContent;
            private set
            {
                if (Equals(noBenefitsContent, value))
                {
                    return;
                }

                noBenefitsContent = value;
                RaisePropertyChanged(nameof(NoBenefitsContent));
            }
        }

        public string ProductWebpage
        {
            get => productWebpage;
            set
            {
                if (string.Equals(productWebpage, value, StringComparison.Ordinal))
                {
                    return;
                }

                productWebpage = value;
                RaisePropertyChanged(nameof(ProductWebpage));
            }
        }

        public IMvxAsyncCommand RequestExtrasCallbackCommand => new MvxAsyncCommand(RequestExtrasCallback);

        public IMvxAsyncCommand ViewProductWebpageCommand => new MvxAsyncCommand(ViewProductWebpage);

        public IMvxAsyncCommand<BenefitLimitSpeciality> ViewSpecialityCommand => new MvxAsyncCommand<BenefitLimitSpeciality>(ViewSpeciality);

        /// <summary>
        /// The command can run only when the membership has more than one person, and it is rebuilt
        /// whenever Membership changes.
        /// </summary>
        public IMvxAsyncCommand MemberSelectionCommand => new MvxAsyncCommand(ShowMemberSelection, CanShowMemberSelection);

        public DateTimeOffset? DateTimeExtrasCallback
        {
            get => dateTimeExtrasCallback;
            // Mirrors the hospital setter and raises the same derived members, because both times
            // feed DateTimeCallback.
            private set
            {
                if (DateTimeOffset.Equals(dateTimeExtrasCallback, value))
                {
                    return;
                }
                dateTimeExtrasCallback = value;
                RaisePropertyChanged(nameof(DateTimeCallback));
                RaisePropertyChanged(nameof(ShowCallbackButton));
                RaisePropertyChanged(nameof(ShowHospitalCallbackButton));
                RaisePropertyChanged(nameof(AllowIncludedHospitalCoverCallback));
                RaisePropertyChanged(nameof(ShowClinicalCategoryCallbackButton));
                RaisePropertyChanged(nameof(ShowExtrasCallbackButton));
                RaisePropertyChanged(nameof(HospitalCallbackMessage));
                RaisePropertyChanged(nameof(ExtrasCallbackMessage));
                RaisePropertyChanged(nameof(DateTimeExtrasCallback));
            }
        }

        public string ExtrasCallbackMessage
        {
            // Uses the same rule as HospitalCallbackMessage on the combined DateTimeCallback, so
            // both messages always read the same text.
            get
            {
                if (!DateTimeCallback.HasValue)
                {
                    return null;
                }
                if (DateTimeCallback.Value >= DateTimeOffset.Now.AddMinutes(-5))
                {
                    return string.Format(Resources.CallbackRequestReceivedMessage, DaysCallbackWithin);
                }
                return string.Format(Resources.YouRequestedACallBackOn, DateTimeCallback.Value, DaysCallbackWithin);
            }
        }

        public bool ShowExtrasCallbackButton => ShowCallbackButton;

        public bool ShowSearch => true;

        /// <summary>
        /// Set to true in Initialize when the plan has extras but no hospital set code.
        /// </summary>
        public bool ShowExtras
        {
            get => showExtras;
            set
            {
                if (showExtras == value)
                {
                    return;
                }
                showExtras = value;
                RaisePropertyChanged(nameof(ShowExtras));
            }
        }

        /// <summary>
        /// Non-null while a search is active. OnBenefitLimitsLoadedSuccess reads it so that limits
        /// loaded for a newly chosen person are filtered the same way.
        /// </summary>
        public CoverSearchResult CoverSearchResult
        {
            get => coverSearchResult;
            private set
            {
                if (Equals(coverSearchResult, value))
                {
                    return;
                }
                coverSearchResult = value;
                RaisePropertyChanged(nameof(ShowSearchKeyword));
                RaisePropertyChanged(nameof(CoverSearchResult));
            }
        }

        public bool ShowSearchKeyword => CoverSearchResult != null;

        public IMvxAsyncCommand SearchCommand => new MvxAsyncCommand(Search);

        public IMvxAsyncCommand ClearSearchCommand => new MvxAsyncCommand(ClearSearch);

        public string ShowClinicalCategoryCode
        {
            get => showClinicalCategoryCode;
            private set
            {
                if (string.Equals(showClinicalCategoryCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                showClinicalCategoryCode = value;
                RaisePropertyChanged(nameof(ShowClinicalCategoryCode));
            }
        }

        /// <summary>
        /// True only when the ambulance disclaimer resource has visible text.
        /// </summary>
        public bool ShowAmbulanceDisclaimer => !(String.IsNullOrWhiteSpace(Resources.AmbulanceDisclaimer));

        #endregion

        #region Commands

        #endregion

        #region Lifecycle

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// Called by MvvmCross before Initialize. It stores the navigation parameter and does not
        /// call base.Prepare.
        /// </summary>
        public override void Prepare(string parameter)
        {
            ShowClinicalCategoryCode = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Plan and Membership load one after the other. When Plan is null nothing else is set,
            // so every list stays empty and both callback times stay null.
            Plan = await DataCall(DataService.GetPlan);
            
            Membership = await DataCall(DataService.GetMembership);
            if (Plan != null)
            {
                // A hospital set code on the product decides hospital cover. Without one, only the
                // hospital-cover callback time is fetched, in the else branch.
                if (!string.IsNullOrWhiteSpace(Plan?.ProductRate?.Product?.HospitalSetCode))
                {
                    HasHospitalCover = true;

                    var clinicalCategories = await DataCall(DataService.GetClinicalCategories);
                    if (clinicalCategories != null)
                    {
                        // Splits by status. For example, statuses Included, Excluded, Included
                        // give two included, no restricted and one excluded category. A category
                        // with any other status lands in none of the lists.
                        _includedClinicalCategories = clinicalCategories?.Where(c => c.CoverStatus == ClinicalCategoryCoverStatus.Included).ToList();
                        IncludedClinicalCategories.AddRange(_includedClinicalCategories, NotifyCollectionChangedAction.Add);
                        

                        _restrictedClinicalCategories = clinicalCategories?.Where(c => c.CoverStatus == ClinicalCategoryCoverStatus.Restricted).ToList();
                        RestrictedClinicalCategories.AddRange(_restrictedClinicalCategories, NotifyCollectionChangedAction.Add);
                        
                        
                        _excludedClinicalCategories = clinicalCategories?.Where(c => c.CoverStatus == ClinicalCategoryCoverStatus.Excluded).ToList();
                        ExcludedClinicalCategories.AddRange(_excludedClinicalCategories, NotifyCollectionChangedAction.Add);


                        // AddRange on the existing collections does not reach the setters that
                        // raise these members, so counts and visibility are raised here after all
                        // three lists are filled.
                        await RaisePropertyChanged(nameof(IncludedCount));
                        await RaisePropertyChanged(nameof(RestrictedCount));
                        await RaisePropertyChanged(nameof(ExcludedCount));
                        await RaisePropertyChanged(nameof(ShowIncluded));
                        await RaisePropertyChanged(nameof(ShowRestricted));
                        await RaisePropertyChanged(nameof(ShowExcluded));
                    }

                    // The section descriptions are set whether or not the category call returned
                    // data.
                    IncludedDescription = Resources.HospitalIncludedDescription;
                    RestrictedDescription = Resources.HospitalRestrictedDescription;
                    ExcludedDescription = Resources.HospitalExcludedDescription;

                    HospitalTermsAndConditions = await DataCall(ct => DataService.GetAppContent(ContentType.HospitalCoverTerms, ct));

                    // In the hospital branch, the cover-review callback time is the one used to
                    // seed DateTimeHospitallCallback.
                    var coverReviewCallbackInitiated = await BackgroundDataCall(DataService.GetCoverReviewCallbackInitiated);
                    DateTimeHospitallCallback = coverReviewCallbackInitiated;
                }
                else
                {
                    var hospitalCallbackInitiated = await BackgroundDataCall(DataService.GetHospitalCoverCallbackInitiated);
                    DateTimeHospitallCallback = hospitalCallbackInitiated;
                }

                // Extras cover needs a non-blank ancillary set code that does not equal the
                // configured ambulance-only code, compared ignoring case. A plan whose ancillary
                // code matches that setting is treated as having no extras, and only its extras
                // callback time is fetched.
                if (!string.IsNullOrWhiteSpace(Plan?.ProductRate?.Product?.AncillarySetCode) &&
                    !(!string.IsNullOrWhiteSpace(GlobalSettings.AmbulanceOnlyExtrasCode) &&
                      GlobalSettings.AmbulanceOnlyExtrasCode.Equals(Plan.ProductRate.Product.AncillarySetCode, StringComparison.InvariantCultureIgnoreCase)))
                {
                    HasExtrasCover = true;

                    // Becomes an empty string rather than null when the product has no webpage,
                    // and ViewProductWebpage then does nothing.
                    ProductWebpage = Plan?.ProductRate?.Product?.Webpage ?? string.Empty;

                    EmptyLimits = false;
                    // This call is not awaited. The no-benefits content arrives later through
                    // OnContentSuccess or OnContentError while Initialize carries on.
                    BackgroundDataCall(
                        ct => DataService.GetContentBlock(ContentBlockType.NoBenefits, ct),
                        CancellationToken.None,
                        OnContentSuccess,
                        OnContentError);

                    // The person stored in user settings is preferred. If that id is not in the
                    // membership, the first person is used. Assigning SelectedPerson starts the
                    // benefit-limit load.
                    var personId = await UserSettings.GetPersonId();
                    var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
                    if (person != null)
                    {
                        SelectedPerson = person;
                    }
                    else
                    {
                        SelectedPerson = Membership?.People?.FirstOrDefault();
                    }

                    // The extras section opens by default only for an extras-only plan.
                    if (string.IsNullOrWhiteSpace(Plan?.ProductRate?.Product?.HospitalSetCode))
                    {
                        ShowExtras = true;
                    }
                }
                else
                {
                    // Reached both when Plan has no extras and when it has only the ambulance-only
                    // extras code.
                    var extrasCallbackInitiated = await BackgroundDataCall(DataService.GetExtrasCoverCallbackInitiated);
                    DateTimeExtrasCallback = extrasCallbackInitiated;
                }
            }
        }

        #endregion

        #region Private Methods

        async Task RequestCoverReviewCallback()
        {
            // A configured callback URL takes precedence, and in that case no time is recorded and
            // no request is sent.
            if (!string.IsNullOrWhiteSpace(GlobalSettings.CoverCallbackUrl))
            {
                await OpenUrl(GlobalSettings.CoverCallbackUrl);
            }
            else
            {
                // The time is set before the request is sent, so the buttons hide and the received
                // message shows at once. The request itself runs in the background without being
                // awaited.
                DateTimeHospitallCallback = DateTimeOffset.Now;

                BackgroundDataCall(
                    ct => DataService.RequestCallback(new CallbackRequest
                    {
                        CallbackType = CallbackType.CoverReview
                    }, ct));
            }
        }

        async Task RequestHospitalCallback()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.CoverCallbackUrl))
            {
                await OpenUrl(GlobalSettings.CoverCallbackUrl);
            }
            else
            {
                // Records the request as a hospital callback time, but sends the HospitalCover
                // type instead of CoverReview.
                DateTimeHospitallCallback = DateTimeOffset.Now;

                BackgroundDataCall(
                    ct => DataService.RequestCallback(new CallbackRequest
                    {
                        CallbackType = CallbackType.HospitalCover
                    }, ct));
            }
        }

        async Task RequestClinicalCategoryCallback(ClinicalCategory clinicalCategory)
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.CoverCallbackUrl))
            {
                await OpenUrl(GlobalSettings.CoverCallbackUrl);
            }
            else
            {
                // Marks the category itself and also hides every callback button through the
                // hospital time. The category name travels as the request reference.
                clinicalCategory.HasCallback = true;
                DateTimeHospitallCallback = DateTimeOffset.Now;

                BackgroundDataCall(
                    ct => DataService.RequestCallback(new CallbackRequest
                    {
                        CallbackType = CallbackType.CoverReview,
                        Reference = clinicalCategory?.Name
                    }, ct));
            }
        }

        async Task RequestExtrasCallback()
        {
            if (!string.IsNullOrWhiteSpace(GlobalSettings.CoverCallbackUrl))
            {
                await OpenUrl(GlobalSettings.CoverCallbackUrl);
            }
            else
            {
                // Only the extras time is set here. If a hospital time already exists,
                // DateTimeCallback and the messages keep showing the hospital time.
                DateTimeExtrasCallback = DateTimeOffset.Now;

                BackgroundDataCall(
                    ct => DataService.RequestCallback(new CallbackRequest
                    {
                        CallbackType = CallbackType.ExtrasCover
                    }, ct));
            }
        }

        async Task ViewHospitalInfo()
        {
            // The hospital info content is fetched on every tap and passed as the navigation
            // parameter of the info screen.
            var hospitalCoverInfo = await DataCall(ct => DataService.GetAppContent(ContentType.HospitalCoverInfo, ct));
            await _navigationService.Navigate<CoverInfoViewModel, TextContent>(hospitalCoverInfo);
        }

        /// <summary>
        /// Runs from the SelectedPerson setter. Limits are fetched for every person at once, and
        /// the callback picks out the selected one.
        /// </summary>
        public void OnSelectedPersonChanged()
        {
            EmptyLimits = false;
            if (SelectedPerson != null)
            {
                BenefitLimitsBusy = true;
                // Not awaited. The result is handled in OnBenefitLimitsLoadedSuccess, which clears
                // BenefitLimitsBusy.
                DataCall(
                    DataService.GetBenefitLimits,
                    OnBenefitLimitsLoadedSuccess);
            }
            else
            {
                // With no person selected, the shown limits are emptied, while the unfiltered
                // _benefitLimits list is left as it was.
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }
            }
        }

        async Task OnBenefitLimitsLoadedSuccess(IList<PersonWithBenefitLimits> limitsForAll)
        {
            BenefitLimitsBusy = false;
            _benefitLimits = null;

            if (limitsForAll != null && limitsForAll.Any())
            {
                // Picks the selected person's entry from the response. For example, a response
                // with persons 1 and 2 while person 2 is selected gives person 2's specialities,
                // and a response without person 2 gives null and leads to EmptyLimits true.
                var limits = limitsForAll.FirstOrDefault(p => p.PersonId == SelectedPerson.PersonId)?.BenefitLimitSpecialities?.ToList();
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }
                if (limits != null && limits.Any())
                {
                    _benefitLimits = limits;

                    // The bound collection is cleared first and then refilled after a 50 ms pause.
                    await Task.Delay(50);

                    // When a search is active, it filters as FilterWithSearchResult does: only
                    // specialities whose code matches a Speciality search term key, compared
                    // case-insensitively, or with no search terms those whose name holds the keyword.
                    if (CoverSearchResult?.SeachTerms != null && CoverSearchResult.SeachTerms.Any() && !string.IsNullOrWhiteSpace(CoverSearchResult.Keyword))
                    {
                        limits = limits.Where(c => CoverSearchResult.SeachTerms.Any(t => t.SearchTermTypeEnum == SearchTermType.Speciality &&
                                                                            t.Key.Equals(c.Code, StringComparison.InvariantCultureIgnoreCase))).ToList();
                    }
                    else if (!string.IsNullOrWhiteSpace(CoverSearchResult?.Keyword))
                    {
                        limits = limits.Where(l => l.Name.IndexOf(CoverSearchResult.Keyword, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
                    }

                    BenefitLimits.AddRange(limits, NotifyCollectionChangedAction.Add);

                    // EmptyLimits is also true when the person has limits but the active search
                    // matches none of them.
                    EmptyLimits = !BenefitLimits.Any();
                }
                else
                {
                    // The person is in the response but has no specialities.
                    EmptyLimits = true;
                }
            }
            else
            {
                EmptyLimits = true;
            }
        }

        async Task ViewSpeciality(BenefitLimitSpeciality speciality)
        {
            if (speciality != null)
            {
                // The tap is logged with the speciality name before navigating, and a null
                // speciality does neither.
                _analyticsService.LogEvent("benefit_tapped", new Dictionary<string, object>()
                {
                    {"benefit_category", speciality.Name}
                });
                await _navigationService.Navigate<BenefitViewModel, BenefitLimitSpeciality>(speciality);
            }
        }

        void OnContentSuccess(ContentBlock content)
        {
            NoBenefitsContent = content;
        }

        void OnContentError()
        {
            // An empty ContentBlock keeps NoBenefitsContent non-null after a failed load.
            NoBenefitsContent = new ContentBlock();
        }

        async Task ShowMemberSelection()
        {
            // Repeats the CanShowMemberSelection rule, so a single-person membership never opens
            // the selection screen.
            if (Membership != null && Membership.People.Count() > 1)
            {
                var result = await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(new ItemSelectionModel
                {
                    Items = Membership.People.OfType<ISelectableItem>().ToList(),
                    SelectedItem = SelectedPerson
                });
                // A cancelled selection returns null and leaves the current person unchanged. A
                // result that is not a Person becomes null through the as cast, which clears the
                // shown limits.
                if (result != null)
                {
                    SelectedPerson = result as Person;
                }
            }
        }

        bool CanShowMemberSelection()
        {
            return Membership != null && Membership.People.Count() > 1;
        }

        async Task ViewProductWebpage()
        {
            // Only an absolute URI opens the system browser. A blank or relative value does
            // nothing.
            if (!string.IsNullOrWhiteSpace(ProductWebpage) && Uri.TryCreate(ProductWebpage, UriKind.Absolute, out var uri))
            {
                await Browser.OpenAsync(uri);
            }
        }

        void ViewClinicalCategoryDetails(ClinicalCategory clinicalCategory)
        {
            string eventName;
            // The event name depends on which displayed, filtered list holds the category.
            // Anything in neither the included nor the restricted list, including null, is logged
            // as excluded.
            if (IncludedClinicalCategories.Contains(clinicalCategory))
            {
                eventName = "ViewIncludedClinicalCategory";
            }
            else if (RestrictedClinicalCategories.Contains(clinicalCategory))
            {
                eventName = "ViewRestrictedClinicalCategory";
            }
            else
            {
                eventName = "ViewExcludedClinicalCategory";
            }

            var auditLog = new AuditLog
            {
                EventName = eventName,
                Reference = clinicalCategory?.Name
            };
            // The audit entry is sent in the background and is not awaited. This method only logs
            // the view and does not navigate.
            BackgroundDataCall(
                ct => DataService.AddAuditLog(auditLog, ct));
        }

        /// <summary>
        /// IsBusy is cleared once FilterWithSearchResult returns, including when the search screen
        /// returns null and that method returns early.
        /// </summary>
        async Task Search()
        {
            // The screen is shown busy for 100 ms before the search screen opens, and the await
            // waits until that screen returns a result or null.
            IsBusy = true;

            await Task.Delay(100);

            var searchResults = await _navigationService.Navigate<CoverSearchViewModel, CoverSearchResult>();
            
            await FilterWithSearchResult(searchResults);
            IsBusy = false;
        }

        /// <summary>
        /// A null result changes nothing. Otherwise each list follows three cases: a blank keyword
        /// restores the full list; search terms match by ClinicalCategory term key against the
        /// category code, ignoring case; with no terms, categories whose name contains the keyword
        /// match.
        /// </summary>
        public async Task FilterWithSearchResult(CoverSearchResult searchResults)
        {
            if (searchResults == null)
            {
                return;
            }

            // Stored first, so ShowSearchKeyword turns true and later person changes reapply this
            // search.
            CoverSearchResult = searchResults;

            if (_includedClinicalCategories != null)
            {
                IncludedClinicalCategories.Clear();

                if (string.IsNullOrWhiteSpace(searchResults.Keyword))
                {
                    IncludedClinicalCategories.AddRange(_includedClinicalCategories, NotifyCollectionChangedAction.Add);
                }
                else
                {
                    if (searchResults.SeachTerms != null && searchResults.SeachTerms.Any())
                    {
                        IncludedClinicalCategories.AddRange(_includedClinicalCategories.Where(c => searchResults.SeachTerms.Any(t => t.SearchTermTypeEnum == SearchTermType.ClinicalCategory && t.Key.Equals(c.Code, StringComparison.InvariantCultureIgnoreCase))).ToList(), NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        IncludedClinicalCategories.AddRange(_includedClinicalCategories.Where(c => c.Name.IndexOf(searchResults.Keyword, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList(), NotifyCollectionChangedAction.Add);
                    }
                }

                if (IncludedClinicalCategories.Any())
                {
                    IncludedExpanded = true;
                }
            }

            if (_restrictedClinicalCategories != null)
            {
                RestrictedClinicalCategories.Clear();

                if (string.IsNullOrWhiteSpace(searchResults.Keyword))
                {
                    RestrictedClinicalCategories.AddRange(_restrictedClinicalCategories, NotifyCollectionChangedAction.Add);
                }
                else
                {
                    if (searchResults.SeachTerms != null && searchResults.SeachTerms.Any())
                    {
                        RestrictedClinicalCategories.AddRange(_restrictedClinicalCategories.Where(c => searchResults.SeachTerms.Any(t => t.SearchTermTypeEnum == SearchTermType.ClinicalCategory && t.Key.Equals(c.Code, StringComparison.InvariantCultureIgnoreCase))).ToList(), NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        RestrictedClinicalCategories.AddRange(_restrictedClinicalCategories.Where(c => c.Name.IndexOf(searchResults.Keyword, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList(), NotifyCollectionChangedAction.Add);
                    }
                }

                if (RestrictedClinicalCategories.Any())
                {
                    RestrictedExpanded = true;
                }
            }

            if (_excludedClinicalCategories != null)
            {
                ExcludedClinicalCategories.Clear();

                if (string.IsNullOrWhiteSpace(searchResults.Keyword))
                {
                    ExcludedClinicalCategories.AddRange(_excludedClinicalCategories, NotifyCollectionChangedAction.Add);
                }
                else
                {
                    if (searchResults.SeachTerms != null && searchResults.SeachTerms.Any())
                    {
                        // Excluded categories also match when any space-separated word of the name
                        // equals the keyword. For example, the keyword "heart" matches the name
                        // "Heart and vascular system" even without a matching code term.
                        ExcludedClinicalCategories.AddRange(_excludedClinicalCategories.Where(c => searchResults.SeachTerms.Any(t => t.SearchTermTypeEnum == SearchTermType.ClinicalCategory && t.Key.Equals(c.Code, StringComparison.InvariantCultureIgnoreCase)) || c.Name.Split(' ').Any(w => w.Equals(searchResults.Keyword, StringComparison.InvariantCultureIgnoreCase))).ToList(), NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        ExcludedClinicalCategories.AddRange(_excludedClinicalCategories.Where(c => c.Name.IndexOf(searchResults.Keyword, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList(), NotifyCollectionChangedAction.Add);
                    }
                }

                if (ExcludedClinicalCategories.Any())
                {
                    ExcludedExpanded = true;
                }
            }

            // Raised by hand because the lists were changed in place rather than through their
            // setters.
            await RaisePropertyChanged(nameof(IncludedCount));
            await RaisePropertyChanged(nameof(RestrictedCount));
            await RaisePropertyChanged(nameof(ExcludedCount));
            await RaisePropertyChanged(nameof(ShowIncluded));
            await RaisePropertyChanged(nameof(ShowRestricted));
            await RaisePropertyChanged(nameof(ShowExcluded));

            await RaisePropertyChanged(nameof(ShowSearchKeyword));

            // Skipped when no limits are loaded for the selected person. Limits follow the same
            // three cases as the categories, but use Speciality terms.
            if (_benefitLimits != null)
            {
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }

                await Task.Delay(50);

                List<BenefitLimitSpeciality> limits;
                if (string.IsNullOrWhiteSpace(searchResults.Keyword))
                {
                    limits = _benefitLimits;
                }
                else
                {
                    if (searchResults.SeachTerms != null && searchResults.SeachTerms.Any())
                    {
                        // The code is trimmed before comparison here. CoverSearchResult is the
                        // same object as searchResults, assigned above.
                        limits = _benefitLimits.Where(l => CoverSearchResult.SeachTerms.Any(t => t.SearchTermTypeEnum == SearchTermType.Speciality &&
                                                                                t.Key.Equals(l.Code.Trim(), StringComparison.InvariantCultureIgnoreCase))).ToList();
                    }
                    else
                    {
                        limits = _benefitLimits.Where(l => l.Name.IndexOf(searchResults.Keyword, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
                    }
                }
                BenefitLimits.AddRange(limits, NotifyCollectionChangedAction.Add);
            }

            IsBusy = false;
            await RaisePropertyChanged(nameof(ShowSearchKeyword));
        }

        /// <summary>
        /// Restores every list from its unfiltered copy and clears CoverSearchResult, which also
        /// stops later limit loads from filtering.
        /// </summary>
        async Task ClearSearch()
        {
            IsBusy = true;

            await Task.Delay(100);

            CoverSearchResult = null;

            if (_includedClinicalCategories != null)
            {
                IncludedClinicalCategories.Clear();
                IncludedClinicalCategories.AddRange(_includedClinicalCategories, NotifyCollectionChangedAction.Add);
            }
            if (_restrictedClinicalCategories != null)
            {
                RestrictedClinicalCategories.Clear();
                RestrictedClinicalCategories.AddRange(_restrictedClinicalCategories, NotifyCollectionChangedAction.Add);
            }
            if (_excludedClinicalCategories != null)
            {
                ExcludedClinicalCategories.Clear();
                ExcludedClinicalCategories.AddRange(_excludedClinicalCategories, NotifyCollectionChangedAction.Add);
            }

            await RaisePropertyChanged(nameof(IncludedCount));
            await RaisePropertyChanged(nameof(RestrictedCount));
            await RaisePropertyChanged(nameof(ExcludedCount));
            await RaisePropertyChanged(nameof(ShowIncluded));
            await RaisePropertyChanged(nameof(ShowRestricted));
            await RaisePropertyChanged(nameof(ShowExcluded));

            await RaisePropertyChanged(nameof(ShowSearchKeyword));

            if (_benefitLimits != null)
            {
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }

                await Task.Delay(50);

                BenefitLimits.AddRange(_benefitLimits, NotifyCollectionChangedAction.Add);
                // EmptyLimits is recalculated from the full list, so a search that had left
                // nothing no longer marks the limits as empty.
                EmptyLimits = !BenefitLimits.Any();
            }

            IsBusy = false;
            await RaisePropertyChanged(nameof(ShowSearchKeyword));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Selects the person with the given id and starts a new limit load for them. An id that is
        /// not in the membership is ignored.
        /// </summary>
        public void UpdateMemberOnWeb(int personId)
        {
            var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (person != null)
            {
                SelectedPerson = person;
            }
        }
        
        #endregion
    }
}
