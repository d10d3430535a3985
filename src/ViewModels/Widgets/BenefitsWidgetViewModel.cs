/*
 * Drives a benefit-limits widget for the signed-in membership. Initialize and Refresh both call
 * GetData, which loads the membership, starts two background content-block fetches and picks a
 * person. Setting SelectedPerson starts a limits load, and OnSuccess fills BenefitLimits and the
 * three-item preview for one speciality. SelectedBenefitCode carries the user's last speciality
 * choice across person changes, so the same speciality is reselected where it exists. Commands let
 * the view switch speciality or member, open a member picker, or navigate to a speciality's
 * detail.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.Widgets
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using Services;

    using MvvmCross.ViewModels;

    using Helpers;
    using Models;

    #endregion

    public class BenefitsWidgetViewModel : BaseWidgetViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Preview of the chosen speciality: at most three limits, ordered by ascending Level.
        /// </summary>
        private List<BenefitLimit> benefitLimitsToShow = new List<BenefitLimit>();
        /// <summary>
        /// Stays set when the person changes, so OnSuccess can reselect the same speciality for the
        /// new person.
        /// </summary>
        private string selectedBenefitCode;
        private BenefitLimitSpeciality selectedBenefitLimitSpeciality;
        private ObservableRangeCollection<BenefitLimitSpeciality> benefitLimits = new ObservableRangeCollection<BenefitLimitSpeciality>();
        private Membership membership;
        private ContentBlock noBenefitsContent;
        private ContentBlock memberNoBenefitsContent;
        private Person selectedPerson;
        private bool emptyLimits;
        private bool selectedMemberNotCovered;


        public BenefitsWidgetViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public List<BenefitLimit> BenefitLimitsToShow
        {
            get => benefitLimitsToShow;
            set
            {
                if (Equals(benefitLimitsToShow, value))
                    return;

                benefitLimitsToShow = value;
                // The UpdateBenefitsCommand getter builds a new command on every read, so
                // announcing it makes bindings fetch a fresh instance.
                RaisePropertyChanged(() => UpdateBenefitsCommand);
                RaisePropertyChanged(() => BenefitLimitsToShow);
            }
        }

        public string SelectedBenefitCode
        {
            get => selectedBenefitCode;
            set
            {
                if (string.Equals(selectedBenefitCode, value, StringComparison.Ordinal))
                    return;

                selectedBenefitCode = value;
                RaisePropertyChanged(() => SelectedBenefitCode);
            }
        }

        public BenefitLimitSpeciality SelectedBenefitLimitSpeciality
        {
            get => selectedBenefitLimitSpeciality;
            set
            {
                if (Equals(selectedBenefitLimitSpeciality, value))
                    return;

                selectedBenefitLimitSpeciality = value;
                RaisePropertyChanged(() => SelectedBenefitLimitSpeciality);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            await GetData();
        }

        public override async Task Refresh()
        {
            await base.Refresh();

            await GetData();
        }

        private async Task GetData()
        {
            // When not signed in, Membership and SelectedPerson are cleared instead. A null person
            // makes OnSelectedPersonChanged empty BenefitLimits.
            if (IsAuthenticated)
            {
                EmptyLimits = false;
                
                // Awaited before the person lookup below, because that lookup reads
                // Membership.People.
                Membership = await DataCall(DataService.GetMembership);

                // These fetches are not awaited and the person selection does not wait for them.
                // On error an empty ContentBlock is set, so the view still gets a non-null block.
                BackgroundDataCall(ct => DataService.GetContentBlock(ContentBlockType.NoBenefits, ct), CancellationToken.None, OnNoBenefitsContentSuccess, OnNoBenefitsContentError);
                BackgroundDataCall(ct => DataService.GetContentBlock(ContentBlockType.MemberNoBenefits, ct), CancellationToken.None, OnMemberNoBenefitsContentSuccess, OnMemberNoBenefitsContentError);

                // If the stored id matches a person, that person is used; otherwise the first
                // person. With no people, the result is null. Example: stored id 7 with people 3
                // and 5 selects person 3.
                var personId = await UserSettings.GetPersonId();
                var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
                if (person != null)
                {
                    // The setter returns early when the value equals the current person, and then
                    // no limits load is started.
                    SelectedPerson = person;
                }
                else
                {
                    SelectedPerson = Membership?.People?.FirstOrDefault();
                }

                DataService.GetProduct(CancellationToken.None);
            }
            else
            {
                Membership = null;
                SelectedPerson = null;
            }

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

        public ObservableRangeCollection<BenefitLimitSpeciality> BenefitLimits
        {
            get => benefitLimits;
            private set
            {
                if (Equals(benefitLimits, value))
                    return;

                benefitLimits = value;
                RaisePropertyChanged(() => UpdateBenefitsCommand);
                RaisePropertyChanged(() => BenefitLimits);
            }
        }

        public Membership Membership
        {
            get => membership;
            private set
            {
                if (Equals(membership, value))
                    return;

                membership = value;
                // Both commands depend on Membership.People, so they are re-announced and bindings
                // pick up instances that reflect the new people list.
                RaisePropertyChanged(() => UpdateMemberCommand);
                RaisePropertyChanged(() => MemberSelectionCommand);
                RaisePropertyChanged(() => Membership);
            }
        }

        public ContentBlock NoBenefitsContent
        {
            get => noBenefitsContent;
            private set
            {
                if (Equals(noBenefitsContent, value))
                    return;

                noBenefitsContent = value;
                RaisePropertyChanged(() => NoBenefitsContent);
            }
        }

        public ContentBlock MemberNoBenefitsContent
        {
            get => memberNoBenefitsContent;
            private set
            {
                if (Equals(memberNoBenefitsContent, value))
                    return;

                memberNoBenefitsContent = value;
                RaisePropertyChanged(() => MemberNoBenefitsContent);
            }
        }
        
        public Person SelectedPerson
        {
            get => selectedPerson;
            private set
            {
                if (Equals(selectedPerson, value))
                    return;

                selectedPerson = value;
                // Runs before the property notification, so the limits load starts before the view
                // sees the new person.
                OnSelectedPersonChanged();
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public bool EmptyLimits
        {
            get => emptyLimits;
            private set
            {
                if (emptyLimits == value)
                    return;

                emptyLimits = value;
                RaisePropertyChanged(() => EmptyLimits);
            }
        }

        public bool SelectedMemberNotCovered
        {
            get => selectedMemberNotCovered;
            private set
            {
                if (selectedMemberNotCovered == value)
                    return;

                selectedMemberNotCovered = value;
                RaisePropertyChanged(() => SelectedMemberNotCovered);
            }
        }

        public IMvxAsyncCommand<BenefitLimitSpeciality> ViewSpecialityCommand =>
            new MvxAsyncCommand<BenefitLimitSpeciality>(ViewSpeciality);

        public IMvxCommand<string> UpdateBenefitsCommand =>
            new MvxCommand<string>(UpdateBenefits);

        public IMvxCommand<int> UpdateMemberCommand =>
            new MvxCommand<int>(UpdateMember);

        public IMvxAsyncCommand MemberSelectionCommand =>
            new MvxAsyncCommand(ShowMemberSelection, CanShowMemberSelection);

        public void OnSelectedPersonChanged()
        {
            // Cleared first so a stale empty-state is not shown while the new limits load.
            EmptyLimits = false;

            if (SelectedPerson != null)
            {
                // Fetches limits for every person. OnSuccess picks out the selected one.
                DataCall(DataService.GetBenefitLimits, OnSuccess);
            }
            else if (BenefitLimits.Any())
            {
                BenefitLimits.Clear();
            }
        }

        /// <summary>
        /// Handles a response holding limits for all people. It resets the lists, then fills them
        /// for SelectedPerson unless that person is not covered.
        /// </summary>
        private async Task OnSuccess(IList<PersonWithBenefitLimits> limitsForAll)
        {
            // The person may have been cleared while the load was in flight; the response is then
            // dropped.
            if (SelectedPerson == null)
                return;

            if (limitsForAll != null && limitsForAll.Any())
            {
                // Matched by PersonId. If no entry matches, benefits is null and the lists stay
                // empty.
                var limits = limitsForAll.FirstOrDefault(p => p.PersonId == SelectedPerson.PersonId);
                var benefits = limits?.BenefitLimitSpecialities.ToList();

                // Earlier results are cleared before any branch below, so a not-covered member
                // shows nothing.
                if (BenefitLimits.Any())
                {
                    BenefitLimits.Clear();
                }

                BenefitLimitsToShow = new List<BenefitLimit>();
                SelectedBenefitLimitSpeciality = null;

                // For a member who is not covered, both flags are set and no specialities are
                // added.
                if (SelectedPerson.NotCovered)
                {
                    SelectedMemberNotCovered = true;
                    EmptyLimits = true;
                    
                    return;
                }

                SelectedMemberNotCovered = false;

                if (benefits != null && benefits.Any())
                {
                    BenefitLimits.AddRange(benefits, NotifyCollectionChangedAction.Add);

                    var first = benefits.FirstOrDefault();

                    // Example: SelectedBenefitCode "X" with specialities A, X, B selects X; an
                    // unknown or blank code falls back to A.
                    if (!string.IsNullOrWhiteSpace(SelectedBenefitCode) && benefits != null && benefits.Exists(w => w.Code == SelectedBenefitCode))
                    {
                        first = benefits.FirstOrDefault(w => w.Code == SelectedBenefitCode);
                    }

                    // Example: levels 4, 1, 3, 2, 5 give a preview of 1, 2, 3.
                    BenefitLimitsToShow = first.BenefitLimits.OrderBy(l => l.Level).Take(3).ToList();
                    SelectedBenefitLimitSpeciality = first;
                }

                // Checked across all people, not only the selected one. If the selected person has
                // no specialities but another person does, EmptyLimits stays false.
                EmptyLimits = !limitsForAll.Any(p => p.BenefitLimitSpecialities?.Any() ?? false);
            }
            else
            {
                // A null or empty response shows the empty state.
                EmptyLimits = true;
            }
        }

        private async Task ViewSpeciality(BenefitLimitSpeciality speciality)
        {
            if (speciality != null)
            {
                // Logs the tapped speciality's name before opening its detail page; a null
                // speciality does nothing.
                _analyticsService.LogEvent("benefit_tapped", new Dictionary<string, object> {
                    { "benefit_category", speciality.Name }
                });
                await _navigationService.Navigate<BenefitViewModel, BenefitLimitSpeciality>(speciality);
            }
        }

        /// <summary>
        /// Switches the preview to the speciality with this code and remembers the code for later
        /// person changes.
        /// </summary>
        private void UpdateBenefits(string code)
        {
            EmptyLimits = false;

            var limits = BenefitLimits.FirstOrDefault(b => b.Code == code).BenefitLimits.ToList();
            BenefitLimitsToShow = limits.OrderBy(l => l.Level).Take(3).ToList();
            // Based on the full limit list of the speciality, not on the three-item preview.
            EmptyLimits = !limits.Any();

            SelectedBenefitCode = code;
        }

        private void UpdateMember(int personId)
        {
            // An id not found in the membership leaves the current person unchanged.
            var person = this.Membership?.People?.FirstOrDefault(p => p.PersonId == personId);

            if (person != null)
            {
                this.SelectedPerson = person;
            }
        }

        private async Task ShowMemberSelection()
        {
            // Same condition as CanShowMemberSelection: the picker only opens when there is more
            // than one person to choose from.
            if (this.Membership != null && this.Membership.People.Count() > 1)
            {
                var selected = await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(
                    new ItemSelectionModel
                    {
                        Items = this.Membership.People.OfType<ISelectableItem>().ToList(),
                        SelectedItem = this.SelectedPerson,
                    });

                // A null result keeps the current person. A non-null result is cast with as, so an
                // item that is not a Person sets null.
                if (selected != null)
                {
                    this.SelectedPerson = selected as Person;
                }
            }
        }

        /// <summary>
        /// CanExecute for MemberSelectionCommand. It is false while Membership is null or holds one
        /// person or none.
        /// </summary>
        private bool CanShowMemberSelection()
        {
            return this.Membership != null && this.Membership.People.Count() > 1;
        }
    }
}
