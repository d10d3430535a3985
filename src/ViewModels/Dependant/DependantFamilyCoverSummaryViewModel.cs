/*
 * Reviews a requested extended family cover and submits it. It receives the FamilyCoverDetails
 * built on the date screen, and Initialize loads the membership to find the policy holder and
 * choose the membership class label. UpdateCoverStartDate opens a date screen that returns a
 * nullable date and writes any chosen date back into the details. Submit sends the request using
 * the person's id and start date, and on success moves to the success screen with the same person.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
	public class DependantFamilyCoverSummaryViewModel : BaseViewModel<FamilyCoverDetails>
	{
		private readonly IMvxNavigationService _navigationService;
		public DependantFamilyCoverSummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
		}

		public override string Title 
		{
			get
			{
				// Every known platform gets the review title; only DevicePlatform.Unknown falls
				// back to the people covered title.
				if (DeviceInfo.Platform != DevicePlatform.Unknown)
				{ 
					return Resources.ReviewExtendedFamilyCover;
				}
				return Resources.PeopleCovered;
			}
		}

		public override string Subtitle => Resources.ReviewExtendedFamilyCover;
		public override string ScreenName => "dependant_family_cover_summary";
		public override string BackButtonText => Resources.Back;

		private string _membershipClass;
		public string MembershipClass
		{
			get { return _membershipClass; }
			private set { if (string.Equals(_membershipClass, value, StringComparison.Ordinal)) return; _membershipClass = value; RaisePropertyChanged(() => MembershipClass); }
		}

		private FamilyCoverDetails _familyCoverDetails;
		public FamilyCoverDetails FamilyCoverDetails
		{
			get { return _familyCoverDetails; }
			private set { if (Equals(_familyCoverDetails, value)) return; _familyCoverDetails = value; RaisePropertyChanged(() => FamilyCoverDetails); }
		}

		private Person _policyHolder;
		public Person PolicyHolder
		{
			get { return _policyHolder; }
			private set { if (Equals(_policyHolder, value)) return; _policyHolder = value; RaisePropertyChanged(() => PolicyHolder); }
		}

		public IMvxAsyncCommand UpdateCoverStartDateCommand => new MvxAsyncCommand(UpdateCoverStartDate);
		public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);

		public override void Prepare()
		{
			base.Prepare();
		}

		public override void Prepare(FamilyCoverDetails parameter)
		{
			FamilyCoverDetails = parameter;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
			var membership = await DataCall(this.DataService.GetMembership);
			// When the membership or its people list is null, PolicyHolder and MembershipClass
			// keep their previous values.
			if (membership?.People != null)
			{
				// PolicyHolder stays null when no person is flagged as policy holder.
				PolicyHolder = membership.People.FirstOrDefault(p => p.IsPolicyHolder);
				// Counts people who are not dependants: zero or one gives the single parent label,
				// and two or more gives the family label. For example, a policy holder with a
				// non-dependant partner counts 2, which gives FamilyExtended.
				MembershipClass = membership?.People.Count(p => !p.IsDependant) <= 1 ? Resources.SingleParentExtended : Resources.FamilyExtended;
			}
		}

		private async Task Submit()
		{
			// Without a start date, nothing is sent and the command ends silently.
			if (FamilyCoverDetails.CoverStartDate != null)
			{
				// The start date goes into the request body and the dependant's id identifies
				// whose cover it is. SubmitSuccess and SubmitError are passed to DataCall as the
				// outcome handlers.
				await DataCall(async (ct) => await DataService.SubmitExtendedCoverRequest(FamilyCoverDetails.Person.PersonId, new ExtendedCoverRequest() { StartDate = FamilyCoverDetails.CoverStartDate.Value }, ct), SubmitSuccess, SubmitError);
			}
		}

		private async Task SubmitSuccess()
		{
			await _navigationService.Navigate<DependantFamilyCoverSuccessViewModel, Person>(FamilyCoverDetails.Person);
		}

		private async Task SubmitError(Exception e)
		{

		}

		private async Task UpdateCoverStartDate()
		{
			var result = await _navigationService.Navigate<DependantTransferCoverUpdateCoverStartViewModel, DateTime?, DateTime?>(FamilyCoverDetails.CoverStartDate);
			// A null result leaves the start date unchanged; a returned date replaces the one that
			// Submit later reads.
			if (result != null)
			{
				FamilyCoverDetails.CoverStartDate = result;
			}
		}
	}
}
