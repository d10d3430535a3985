/*
 * Review step of the card-ordering flow. Prepare takes the selected people and postal address from
 * the selection screen and exposes them for display. The place-order command sends the selected
 * person ids through DataCall, and when the request succeeds, DataCall passes the responses to
 * OnOrderSuccess, which moves on to the success screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
	/// <summary>
	/// Request card summary view model.
	/// </summary>
	public class RequestCardSummaryViewModel : BaseViewModel<RequestCardsModel>
	{
		#region Backing Fields

		readonly IMvxNavigationService _navigationService;
		readonly IAnalyticsService _analyticsService;

		IList<Person> people;
		Address postalAddress;

		#endregion
		#region Constructors

		public RequestCardSummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_analyticsService = bvmConstructor.AnalyticsService;
		}

		#endregion
		#region Properties

		public override string Title => Resources.ReviewOrder;

		public override string Subtitle => Resources.ReviewDetails;

		public override string BackButtonText => Resources.Back;

		public override string ScreenName => "order_membership_card_review";

		public IList<Person> People
		{
			get => people;
			private set
			{
				if (Equals(people, value))
				{
					return;
				}

				people = value;
				RaisePropertyChanged(() => People);
			}
		}

		public Address PostalAddress
		{
			get => postalAddress;
			private set
			{
				if (Equals(postalAddress, value))
				{
					return;
				}

				postalAddress = value;
				RaisePropertyChanged(() => PostalAddress);
			}
		}

		public IMvxAsyncCommand PlaceOrderCommand => new AnalyticsAsyncCommand(AnalyticsService, "member_tapped_place_order", PlaceOrder);

		#endregion
		#region Overrides

		/// <summary>
		/// Called by navigation before the view shows; People holds only the people ticked on the
		/// previous screen.
		/// </summary>
		public override void Prepare(RequestCardsModel parameter)
		{
			People = parameter.People;
			PostalAddress = parameter.PostalAddress;
		}

		#endregion
		#region Methods

		async Task PlaceOrder()
		{
			// Example: two selected people with ids 7 and 9 send the list 7, 9. Navigation to the
			// success screen happens only through the success callback.
			await DataCall(ct => DataService.RequestCards(People.Select(p => p.PersonId).ToList(), ct), OnOrderSuccess);
		}

		async Task OnOrderSuccess(IList<RequestCardResponse> responses)
		{
			await _navigationService.Navigate<RequestCardSuccessViewModel>();
		}

		#endregion
	}
}
