/*
 * Lets the user choose when extended family cover should start for a dependant. Prepare(Person)
 * seeds FamilyCoverDetails with the person and a default start date. Initialize starts loading the
 * plan, and OnPlanLoaded stores the loaded plan on the same details. Next waits for that load and
 * then passes FamilyCoverDetails on to the summary screen.
 */
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
	public class DependantFamilyCoverDateViewModel : BaseViewModel<Person>
    {
		private readonly IMvxNavigationService _navigationService;
		public DependantFamilyCoverDateViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
		}

		public override string Title => Resources.CoverStartDate;
		public override string Subtitle => Resources.WhenWouldYouLikeExtendedFamilyCoverToBegin;
		public override string ScreenName => "dependant_family_cover_date";
		public override string BackButtonText => Resources.Back;

		private FamilyCoverDetails _familyCoverDetails = new FamilyCoverDetails();
		public FamilyCoverDetails FamilyCoverDetails
		{
			get { return _familyCoverDetails; }
			private set { if (Equals(_familyCoverDetails, value)) return; _familyCoverDetails = value; RaisePropertyChanged(() => FamilyCoverDetails); }
		}

		private string _coverStartDateErrorText;
		public string CoverStartDateErrorText
		{
			get { return _coverStartDateErrorText; }
			set { if (string.Equals(_coverStartDateErrorText, value, StringComparison.Ordinal)) return; _coverStartDateErrorText = value; RaisePropertyChanged(() => CoverStartDateErrorText); }
		}

		private Task<Plan> _planTask;

		public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next, null, true);

		public override void Prepare()
		{
			base.Prepare();
		}

		public override void Prepare(Person parameter)
		{
			FamilyCoverDetails.Person = parameter;
			// The start date defaults to the person's cover expiry date, or to today when
			// DateCoverExpires is null.
			FamilyCoverDetails.CoverStartDate = FamilyCoverDetails.Person.DateCoverExpires ?? DateTime.Today;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
			// The task is kept so that Next can wait for the plan load rather than moving on
			// before OnPlanLoaded has set FamilyCoverDetails.Plan.
			_planTask = DataCall<Plan>(DataService.GetPlan, OnPlanLoaded, OnPlanError, false);
		}

		private async Task Next()
		{
			// IsBusy is set around the wait; if the plan has already loaded, the await completes
			// at once.
			IsBusy = true;
			await _planTask;
			IsBusy = false;
			// Navigation happens only when a start date is set; otherwise the command ends without
			// moving.
			if (FamilyCoverDetails.CoverStartDate.HasValue)
			{
				await _navigationService.Navigate<DependantFamilyCoverSummaryViewModel, FamilyCoverDetails>(FamilyCoverDetails);
			}
		}

		private async Task OnPlanLoaded(Plan plan)
		{
			FamilyCoverDetails.Plan = plan;
		}

		private async Task OnPlanError(Exception exception)
		{

		}
	}
}
