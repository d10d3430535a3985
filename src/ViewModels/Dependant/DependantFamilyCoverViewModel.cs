/*
 * Asks whether a dependant should stay on family cover, and branches on whether a web form address
 * for extended cover is configured. Prepare(Person) stores the dependant. Initialize builds the
 * body text from the given name and picks the subtext and top button text for the configured case.
 * ContinueFamilyCover makes the same check: with an address set, it opens the about screen with a
 * new FamilyCoverDetails, and otherwise it opens the cover start date screen with the person.
 * EndCover opens the transfer cover screen with the same person.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
	public class DependantFamilyCoverViewModel : BaseViewModel<Person>
	{
		private readonly IMvxNavigationService _navigationService;
		private Person _person;
		public DependantFamilyCoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
		}

		public override string Title
		{
			get
			{
				// Any known platform gets the review status title; only DevicePlatform.Unknown
				// falls back to the people covered title.
				if (DeviceInfo.Platform != DevicePlatform.Unknown)
				{ 
					return Resources.ReviewStatus;
				}
				return Resources.PeopleCovered;
			}
		}
		public override string Subtitle => Resources.ReviewStatus;
		public override string ScreenName => "dependant_family_cover";
		public override string BackButtonText => Resources.Back;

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

		private string _topButtonText;
		public string TopButtonText
		{
			get { return _topButtonText; }
			private set { if (string.Equals(_topButtonText, value, StringComparison.Ordinal)) return; _topButtonText = value; RaisePropertyChanged(() => TopButtonText); }
		}

		public IMvxAsyncCommand ContinueFamilyCoverCommand => new MvxAsyncCommand(ContinueFamilyCover, null, true);
		public IMvxAsyncCommand EndCoverCommand => new MvxAsyncCommand(EndCover);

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

			BodyLabel = String.Format(Resources.WouldYouLikeDependantToBeCoveredUnderFamily, _person.GivenName);
			
			// A non-empty WebFormForExtendedCoverUrl selects the web form wording. A null or empty
			// address selects the in-app wording, which puts the student end age and the given
			// name into format arguments 0 and 1.
			if(!string.IsNullOrEmpty(GlobalSettings.DependantManagementSettings.WebFormForExtendedCoverUrl))
			{
				SubtextLabel = Resources.ReviewPageYAMDescriptionWhenNotAStudent;
				TopButtonText = Resources.ReviewPageYAMTopButtonText;
			}
			else
			{
				SubtextLabel = String.Format(Resources.DependantFamilyCoverDescription, GlobalSettings.DependantManagementSettings.StudentEndAge, _person.GivenName);
				TopButtonText = Resources.YesContinueFamilyCoverage;
			}
		}

		private async Task ContinueFamilyCover()
		{
			// This repeats the check in Initialize, so the top button's text matches the screen it
			// leads to.
			if(!string.IsNullOrEmpty(GlobalSettings.DependantManagementSettings.WebFormForExtendedCoverUrl))
			{
				// Only Person is set on this path; the start date and the plan stay at their
				// defaults.
				FamilyCoverDetails familyCoverDetails = new FamilyCoverDetails();
				familyCoverDetails.Person = _person;
				await _navigationService.Navigate<AboutYAMViewModel, FamilyCoverDetails>(familyCoverDetails);
			}
			else
			{
				await _navigationService.Navigate<DependantFamilyCoverDateViewModel, Person>(_person);
			}
		}

		private async Task EndCover()
		{
			await _navigationService.Navigate<DependantTransferCoverViewModel, Person>(_person);
		}
	}
}
