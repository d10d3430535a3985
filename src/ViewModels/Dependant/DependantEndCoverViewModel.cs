/*
 * Shows the confirmation screen for ending a dependant's cover and sends the end-cover request for
 * that person. Prepare(Person) must run before Initialize, because Initialize reads the stored
 * person to fill the heading, body and subtext labels and then passes the request to DataCall.
 * When the view appears, it logs an analytics event and gives the navigation service a hint
 * listing earlier screens of the dependant flow. BackToPeopleCoveredCommand closes only this
 * screen, while CloseCommand first sends a hint for the members screen and then closes this one.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
	public class DependantEndCoverViewModel : BaseViewModel<Person>
	{
		private readonly IMvxNavigationService _navigationService;
		private Person _person;
		public DependantEndCoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
		}

		public override string Title => Resources.DependantEndCoverConfirmationTitle;
		public override string BackButtonText => Resources.Back;
		public override string ScreenName => "dependant_end_cover";

		private string _heading;
		public string Heading
		{
			get { return _heading; }
			private set { if (string.Equals(_heading, value, StringComparison.Ordinal)) return; _heading = value; RaisePropertyChanged(() => Heading); }
		}

		private string _bodyLabel;
		public string BodyLabel
		{
			get { return _bodyLabel; }
			private set { if (string.Equals(_bodyLabel, value, StringComparison.Ordinal)) return; _bodyLabel = value; RaisePropertyChanged(() => BodyLabel); }
		}

		private string _subtextLabel;
		public string SubtextLabel
		{
			get { return _subtextLabel; }
			private set { if (string.Equals(_subtextLabel, value, StringComparison.Ordinal)) return; _subtextLabel = value; RaisePropertyChanged(() => SubtextLabel); }
		}

		/// <summary>
		/// True when the cover expiry is shown and the person is either an override dependant or a
		/// student. For example, IsDependantOverride false, IsStudent true and ShowCoverExpires
		/// true gives true, but ShowCoverExpires false gives false whatever the other flags are. It
		/// reads _person, so it fails with a null reference if read before Prepare(Person).
		/// </summary>
		public bool DirectFromCoveragePage => _person.IsDependantOverride && _person.ShowCoverExpires || !_person.IsDependantOverride && _person.IsStudent && _person.ShowCoverExpires;

		public IMvxAsyncCommand BackToPeopleCoveredCommand => new MvxAsyncCommand(BackToPeopleCovered);

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			AnalyticsService.LogEvent("dependant_end_cover");
			// The hint names the transfer, family cover, student status and coverage screens, and
			// is sent once this confirmation is showing.
			CloseViewModelsPresentationHint closeViewModelsPresentationHint = new CloseViewModelsPresentationHint();
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantTransferCoverViewModel));
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(DependantFamilyCoverViewModel));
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
			// Initialize and DirectFromCoveragePage both dereference this field, so a null
			// parameter makes them throw.
			_person = parameter;
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			Heading = Resources.DependantEndCoverHeading;
			// The given name and DateCoverExpires fill format arguments 0 and 1 of the expiry
			// message.
			BodyLabel = String.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
			SubtextLabel = Resources.DependantEndCoverDescription;

			// The request is sent as soon as the screen initializes, with the person's id and an
			// empty EndCoverRequest, so this screen asks the user for no further confirmation.
			DataCall(async (ct) => await DataService.SubmitEndCoverRequest(_person.PersonId, new EndCoverRequest(), CancellationToken.None));

			// The refresh runs only when a handler has been assigned; a null delegate is skipped.
			DashboardViewModel.RefreshDependantNotifications?.Invoke();
		}

		private async Task BackToPeopleCovered()
		{
			await _navigationService.Close(this);
		}

		public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(Close);
		private async Task Close()
		{
			// The members-screen hint is awaited before this screen closes, unlike
			// BackToPeopleCovered, which only closes this screen.
			CloseViewModelsPresentationHint closeViewModelsPresentationHint = new CloseViewModelsPresentationHint();
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(Membership.MembersViewModel));
			await _navigationService.ChangePresentation(closeViewModelsPresentationHint);
			await _navigationService.Close(this);
		}
	}
}
