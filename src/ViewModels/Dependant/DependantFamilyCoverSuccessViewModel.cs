/*
 * Shows the success message after an extended family cover request. Prepare(Person) stores the
 * dependant that Initialize uses to format the body text. For people whose current plan is already
 * extended, Initialize switches to an alternate message when that resource text is not blank. When
 * the view appears, it logs an analytics event and gives the navigation service a hint naming
 * earlier screens of the family cover flow. BackToPeopleCovered closes only this screen, while
 * CloseCommand first sends a hint for the members screen.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
	public class DependantFamilyCoverSuccessViewModel : BaseViewModel<Person>
	{
		private readonly IMvxNavigationService _navigationService;
		private Person _person;
		public DependantFamilyCoverSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
		}

		public override string Title => Resources.UpdateInitiated;
		public override string ScreenName => "dependant_family_cover_success";

		private string _bodyLabel;
		public string BodyLabel
		{
			get { return _bodyLabel; }
			private set { if (string.Equals(_bodyLabel, value, StringComparison.Ordinal)) return; _bodyLabel = value; RaisePropertyChanged(() => BodyLabel); }
		}

		public IMvxAsyncCommand BackToPeopleCoveredCommand => new MvxAsyncCommand(BackToPeopleCovered);

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			AnalyticsService.LogEvent("dependant_family_cover_successful");
			// The hint lists the summary, date, family cover, student status and coverage screens,
			// and is sent once the success screen is showing.
			CloseViewModelsPresentationHint closeViewModelsPresentationHint = new CloseViewModelsPresentationHint();
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantFamilyCoverSummaryViewModel));
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantFamilyCoverDateViewModel));
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantFamilyCoverViewModel));
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(StudentStatusViewModel));
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantCoverageViewModel));
			_navigationService.ChangePresentation(closeViewModelsPresentationHint);
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override void Prepare(Person parameter)
		{
			_person = parameter;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
			BodyLabel = string.Format(Resources.DependantFamilyCoverSubmitSuccess, _person.GivenName);
			// The alternate text replaces the default only when CurrentPlanIsExtended is true and
			// the resource has non-whitespace text, so a blank resource keeps the default message.
			// BodyLabel can therefore be set twice, raising a change notification each time the
			// text differs.
			if (_person.CurrentPlanIsExtended && !string.IsNullOrWhiteSpace(Resources.DependantFamilyCoverSubmitSuccessExisting))
			{
				BodyLabel = string.Format(Resources.DependantFamilyCoverSubmitSuccessExisting, _person.GivenName);
			}

			// The refresh runs only when a handler is assigned.
			DashboardViewModel.RefreshDependantNotifications?.Invoke();
		}

		private async Task BackToPeopleCovered()
		{
			await _navigationService.Close(this);
		}

		public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(Close);
		private async Task Close()
		{
			// The members-screen hint is awaited before this screen closes itself.
			CloseViewModelsPresentationHint closeViewModelsPresentationHint = new CloseViewModelsPresentationHint();
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(Membership.MembersViewModel));
			await _navigationService.ChangePresentation(closeViewModelsPresentationHint);
			await _navigationService.Close(this);
		}
	}
}
