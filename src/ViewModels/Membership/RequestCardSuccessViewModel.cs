/*
 * Final screen of the card-ordering flow. When its view appears, it logs the order event and
 * passes the presentation layer a hint naming the summary and start screens of the flow. Its
 * command restarts the flow from the member selection screen.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
	/// <summary>
	/// Request card success view model.
	/// </summary>
	public class RequestCardSuccessViewModel : BaseViewModel
	{
		#region Backing Fields

		readonly IMvxNavigationService _navigationService;
		readonly IAnalyticsService _analyticsService;

		#endregion
		#region Constructors

		public RequestCardSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_analyticsService = bvmConstructor.AnalyticsService;
		}

		#endregion
		#region Properties

		public override string Title => Resources.OrderMembershipCard;

		public override string ScreenName => "order_membership_card_success";

		public IMvxAsyncCommand AnotherCardCommand => new MvxAsyncCommand(AnotherCard);

		#endregion
		#region Overrides

		/// <summary>
		/// Runs each time the view appears, so the event and the close hint are sent again on every
		/// appearance.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();

			_analyticsService.LogEvent("member_card_ordered");

			var hint = new CloseViewModelsPresentationHint();
			hint.ViewModelTypes.Add(typeof(RequestCardSummaryViewModel));
			hint.ViewModelTypes.Add(typeof(RequestCardViewModel));
			_navigationService.ChangePresentation(hint);
		}

		#endregion
		#region Methods

		async Task AnotherCard()
		{
			// Navigates to a new selection screen, whose loading clears every person's card
			// request flag.
			await _navigationService.Navigate<RequestCardViewModel>();
		}

		#endregion
	}
}
