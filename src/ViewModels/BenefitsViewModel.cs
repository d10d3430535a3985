/*
 * Screen model that lists the benefit limit categories of one person in the signed-in membership
 * and a short preview of one category's limits. Prepare(string) stores an optional limit code
 * before Initialize runs. Initialize loads the membership, starts background loads of two content
 * blocks and picks the first person. Setting SelectedPerson starts a limits load, and OnSuccess
 * fills BenefitLimits, the three-item preview and EmptyLimits, then opens the category holding the
 * stored code. Commands switch the person by id or through a selection screen, change the preview
 * category, and open a category's detail screen while logging an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// The navigation parameter is a benefit limit code string, received in Prepare(string).
    /// </summary>
    public class BenefitsViewModel : BaseViewModel<string>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Code of a limit to open directly once limits load. It is cleared after its category is
        /// opened, so only the first load that matches it navigates.
        /// </summary>
        private string _benefitLimitCode;

        /// <summary>
        /// Preview of at most three limits from one category, set by OnSuccess and
        /// UpdateBenefitOnWeb. It also raises a change for UpdateBenefitOnWebCommand, whose getter
        /// builds a new command on each read.
        /// </summary>
        public List<BenefitLimit> BenefitLimitToShowOnWebs 
        {
            get => _benefitLimitToShowOnWebs;
            set
            {
                if (Equals(_benefitLimitToShowOnWebs, value))
                    return;

                _benefitLimitToShowOnWebs = value;
                RaisePropertyChanged(() => UpdateBenefitOnWebCommand);
                RaisePropertyChanged(() => BenefitLimitToShowOnWebs);
            }
        }

        /// <summary>
        /// Category whose limits the preview shows. OnSuccess sets it to the person's first
        /// category, and UpdateBenefitOnWeb leaves it unchanged.
        /// </summary>
        public BenefitLimitSpeciality SelectedBenefitLimitSpecialityWeb
        {
            get => _selectedBenefitLimitSpecialityWeb;
            set
            {
                if (Equals(_selectedBenefitLimitSpecialityWeb, value))
                    return;

                _selectedBenefitLimitSpecialityWeb = value;
                RaisePropertyChanged(() => SelectedBenefitLimitSpecialityWeb);
            }
        }

        private List<BenefitLimit> _benefitLimitToShowOnWebs = new List<BenefitLimit>();
        private BenefitLimitSpeciality _selectedBenefitLimitSpecialityWeb;

        public BenefitsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the code is stored before any limits load
        /// can read it in OnSuccess.
        /// </summary>
        public override void Prepare(string parameter)
        {
            _benefitLimitCode = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // When signed out, setting SelectedPerson to null runs OnSelectedPersonChanged, which
            // takes its else branch and clears BenefitLimits.
            if (IsAuthenticated)
            {
                EmptyLimits = false;
                Membership = await DataCall(DataService.GetMembership);

                // Both content blocks load in the background with no cancellation. On error, each
                // property is set to an empty ContentBlock instead of staying null.
                BackgroundDataCall(ct => DataService.GetContentBlock(ContentBlockType.NoBenefits, ct),
                    CancellationToken.None, OnNoBenefitsContentSuccess, OnNoBenefitsContentError);

                BackgroundDataCall(ct => DataService.GetContentBlock(ContentBlockType.MemberNoBenefits, ct),
                    CancellationToken.None, OnMemberNoBenefitsContentSuccess,
                    OnMemberNoBenefitsContentError);

                var personId = await UserSettings.GetPersonId();

                // Only covered people are candidates. Example: stored id 7 belongs to a person who
                // is not covered, so that person is filtered out and the first covered person is
                // picked. An empty list leaves SelectedPerson unchanged.
                var persons = Membership?.People?.Where(p => !p.NotCovered).ToList();
                if (persons != null)
                {
                    var person = persons.FirstOrDefault(p => p.PersonId == personId) ?? persons.FirstOrDefault();
                    // Assigning a different person starts the limits load through the setter.
                    if (person != null) SelectedPerson = person;
                }

                // This call is not awaited, and its result is not used here.
                DataService.GetProduct(CancellationToken.None);
            }
            else
            {
                Membership = null;
                SelectedPerson = null;
            }

            // Membership may have changed, so CanExecute is evaluated again.
            MemberSelectionCommand.RaiseCanExecuteChanged();
        }

        private void OnNoBenefitsContentSuccess(ContentBlock content)
        {
            NoBenefitsContent = content;
        }

        private void OnNoBenefitsContentError()
        {
            NoBenefitsContent = new ContentBlock();
        }

        private void OnMemberNoBenefitsContentSuccess(ContentBlock content)
        {
            MemberNoBenefitsContent = content;
        }

        private void OnMemberNoBenefitsContentError()
        {
            MemberNoBenefitsContent = new ContentBlock();
        }

        public override string Title => Resources.BenefitLimits;
        public override string Subtitle => Resources.Categories;
        public override string ScreenName => "benefit_limits";

        #region Public Properties

        /// <summary>
        /// The same collection instance is kept and refilled with Clear and AddRange. No code in
        /// this class assigns through the private setter.
        /// </summary>
        private ObservableRangeCollection<BenefitLimitSpeciality> _benefitLimits =
            new ObservableRangeCollection<BenefitLimitSpeciality>();

        public ObservableRangeCollection<BenefitLimitSpeciality> BenefitLimits
        {
            get => _benefitLimits;
            private set
            {
                if (Equals(_benefitLimits, value))
                    return;

                _benefitLimits = value;
                RaisePropertyChanged(() => UpdateBenefitOnWebCommand);
                RaisePropertyChanged(() => BenefitLimits);
            }
        }

        private Models.Membership _membership;

        /// <summary>
        /// Raising changes for the two commands makes bindings read those properties again, which
        /// builds new command objects.
        /// </summary>
        public Models.Membership Membership
        {
            get => _membership;
            private set
            {
                if (Equals(_membership, value))
                    return;

                _membership = value;
                RaisePropertyChanged(() => UpdateMemberOnWebCommand);
                RaisePropertyChanged(() => MemberSelectionCommand);
                RaisePropertyChanged(() => Membership);
            }
        }

        private ContentBlock _noBenefitsContent;

        public ContentBlock NoBenefitsContent
        {
            get => _noBenefitsContent;
            private set
            {
                if (Equals(_noBenefitsContent, value))
                    return;

                _noBenefitsContent = value;
                RaisePropertyChanged(() => NoBenefitsContent);
            }
        }
        
        private ContentBlock _memberNoBenefitsContent;

        public ContentBlock MemberNoBenefitsContent
        {
            get => _memberNoBenefitsContent;
            private set
            {
                if (Equals(_memberNoBenefitsContent, value))
                    return;

                _memberNoBenefitsContent = value;
                RaisePropertyChanged(() => MemberNoBenefitsContent);
            }
        }

        private Person _selectedPerson;

        /// <summary>
        /// OnSelectedPersonChanged runs before the SelectedPerson notification, so the limits load
        /// starts before bindings see the new person.
        /// </summary>
        public Person SelectedPerson
        {
            get => _selectedPerson;
            private set
            {
                if (Equals(_selectedPerson, value)) return;

                _selectedPerson = value;

                OnSelectedPersonChanged();
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        private bool _emptyLimits;
        public bool EmptyLimits
        {
            get => _emptyLimits;
            private set
            {
                if (_emptyLimits == value)
                    return;

                _emptyLimits = value;
                RaisePropertyChanged(() => EmptyLimits);
            }
        }

        private bool _selectedMemberNotCovered;
        public bool SelectedMemberNotCovered
        {
            get => _selectedMemberNotCovered;
            private set
            {
                if (_selectedMemberNotCovered == value)
                    return;

                _selectedMemberNotCovered = value;
                RaisePropertyChanged(() => SelectedMemberNotCovered);
            }
        }

        /// <summary>
        /// Each read of these command properties returns a new command instance.
        /// </summary>
        public IMvxAsyncCommand<BenefitLimitSpeciality> ViewSpecialityCommand => 
            new MvxAsyncCommand<BenefitLimitSpeciality>(ViewSpeciality);

        public IMvxCommand<string> UpdateBenefitOnWebCommand => new MvxCommand<string>(UpdateBenefitOnWeb);

        public IMvxCommand<int> UpdateMemberOnWebCommand => new MvxCommand<int>(UpdateMemberOnWeb);

        public IMvxAsyncCommand MemberSelectionCommand => new MvxAsyncCommand(ShowMemberSelection, 
            CanShowMemberSelection);

        /// <summary>
        /// Private people get no limits load; their categories are cleared instead. DataCall is not
        /// awaited, so OnSuccess runs later, and EmptyLimits stays false until then.
        /// </summary>
        public void OnSelectedPersonChanged()
        {
            EmptyLimits = false;
            if (SelectedPerson != null && !SelectedPerson.IsPrivate)
            {
                DataCall(DataService.GetBenefitLimits, OnSuccess);
            }
            else
            {
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }
            }
        }

        private async Task OnSuccess(IList<PersonWithBenefitLimits> limitsForAll)
        {
            // A null or empty result sets EmptyLimits only. The categories and preview of the
            // previous person stay in place in that case.
            if (limitsForAll != null && limitsForAll.Any())
            {
                // Matches the person selected when the result arrives, not when the call started.
                // No match gives null personLimits.
                var personLimits = limitsForAll.FirstOrDefault(
                    p => p.PersonId == SelectedPerson.PersonId)
                    ?.BenefitLimitSpecialities.ToList();

                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }

                // The previous preview and its category are reset before the new person's data is
                // applied.
                BenefitLimitToShowOnWebs = new List<BenefitLimit>();
                SelectedBenefitLimitSpecialityWeb = null;

                // UpdateMemberOnWeb can select a person who is not covered. That person gets the
                // not-covered state with no categories.
                if (SelectedPerson.NotCovered)
                {
                    SelectedMemberNotCovered = true;
                    EmptyLimits = true;
                }

                else
                {
                    SelectedMemberNotCovered = false;

                    if (personLimits != null && personLimits.Any())
                    {
                        await Task.Delay(50);
                        BenefitLimits.AddRange(personLimits);

                        // The stored code is matched case-insensitively, so "ab1" matches a limit
                        // coded "AB1". It is cleared before navigating, so later loads for other
                        // people do not open it again.
                        if (!string.IsNullOrWhiteSpace(_benefitLimitCode))
                        {
                            var specialityToView = BenefitLimits.FirstOrDefault(
                                s => s.BenefitLimits.Any(l =>
                                    _benefitLimitCode.Equals(l.Code, StringComparison.InvariantCultureIgnoreCase)));

                            if (specialityToView != null)
                            {
                                specialityToView.LimitCodeToShow = _benefitLimitCode;
                                _benefitLimitCode = null;
                                await ViewSpeciality(specialityToView);
                            }
                        }

                        // The preview takes the first category and at most its first three limits:
                        // 5 limits give a length of 3, and 2 give 2. EmptyLimits is true only when
                        // that category has no limits.
                        var benefitToShowOnWeb = personLimits.FirstOrDefault();

                        var limitDisplayLength =
                            benefitToShowOnWeb.BenefitLimits.Count >= 3 ? 3 : benefitToShowOnWeb.BenefitLimits.Count;

                        BenefitLimitToShowOnWebs = benefitToShowOnWeb.BenefitLimits.ToList()
                            .GetRange(0, limitDisplayLength);
                        SelectedBenefitLimitSpecialityWeb = benefitToShowOnWeb;
                        EmptyLimits = !BenefitLimitToShowOnWebs.Any();
                    }
                    else
                    {
                        EmptyLimits = true;
                    }
                }
            }
            else
            {
                EmptyLimits = true;
            }
        }

        #endregion

        /// <summary>
        /// A null category is ignored. Otherwise benefit_tapped is logged with the category name,
        /// then BenefitViewModel opens with the category as its parameter.
        /// </summary>
        async Task ViewSpeciality(BenefitLimitSpeciality speciality)
        {
            if (speciality != null)
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("benefit_category", speciality.Name);
                _analyticsService.LogEvent("benefit_tapped", parameters);

                await _navigationService.Navigate<BenefitViewModel, BenefitLimitSpeciality>(speciality);
            }
        }

        /// <summary>
        /// code must equal the Code of a category in BenefitLimits. Up to three of its limits are
        /// shown; for example, 4 limits give the first 3. The preview category property is not
        /// changed.
        /// </summary>
        void UpdateBenefitOnWeb(string code)
        {
            EmptyLimits = false;
            var categoryLimits = BenefitLimits.FirstOrDefault(b => b.Code == code).BenefitLimits.ToList();
            var limitDisplayLength = categoryLimits.Count >= 3 ? 3 : categoryLimits.Count;
            BenefitLimitToShowOnWebs = categoryLimits.GetRange(0, limitDisplayLength);

            EmptyLimits = !BenefitLimitToShowOnWebs.Any();
        }

        /// <summary>
        /// Searches all people, including those not covered. An unknown id leaves the selection as
        /// it is.
        /// </summary>
        void UpdateMemberOnWeb(int personId)
        {
            var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (person != null) SelectedPerson = person;
        }

        /// <summary>
        /// Offers only covered people, with the current person preselected. A null result keeps the
        /// current person, and a result that is not a Person sets SelectedPerson to null.
        /// </summary>
        async Task ShowMemberSelection()
        {
            if (Membership != null && Membership.HasMultipleCoveredPeople)
            {
                var items = Membership.People
                    .Where(p => !p.NotCovered)
                    .OfType<ISelectableItem>()
                    .ToList();

                var selection = await _navigationService.Navigate<ItemSelectionViewModel, 
                        ItemSelectionModel, 
                        ISelectableItem>(new ItemSelectionModel { Items = items, SelectedItem = SelectedPerson });

                if (selection != null)
                    SelectedPerson = selection as Person;
            }
        }

        /// <summary>
        /// ShowMemberSelection checks the same condition again before navigating.
        /// </summary>
        bool CanShowMemberSelection() => Membership != null && Membership.HasMultipleCoveredPeople;
    }
}
