/*
 * Drives the policy details screen. Initialize loads the membership, the plan, the change-of-cover
 * status and, for eligible people, the valid contribution frequencies through DataCall, then sets
 * the flags the view binds to. Prepare runs first and stores two things: whether to open the
 * product description straight after loading, and whether to show the change-cover success state.
 * The edit-frequency, product-description and change-cover commands read the state LoadData leaves
 * behind, chiefly the plan task, Plan and the in-process cover date. They then navigate to other
 * screens or to the browser.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
	/// <summary>
	/// Policy view model.
	/// </summary>
	public class PolicyViewModel : BaseViewModel<(bool openProductDescription, bool showUpdateCoverSucceed)>
	{
		#region Backing Fields

		/// <summary>
		/// Set by Prepare and cleared by Initialize once it has opened the product description, so
		/// it acts at most once.
		/// </summary>
		bool _openProductDescription;

		IMvxNavigationService _navigationService;
		IAnalyticsService _analyticsService;
		/// <summary>
		/// Stays null until LoadData runs; EditFrequency awaits it, so before loading that command
		/// does nothing.
		/// </summary>
		Task<Plan> _planTask;

        string _productDescriptionUri;
        Models.Membership membership;
        Plan plan;
        IList<ContributionFrequency> validContributionFrequencies;
        bool showEditFrequency;
        bool showChangeCover;
        bool showLastPayment;
        bool showSuccessChangeCover;
        /// <summary>
        /// Read once per instance from configuration, and false when there are no authentication
        /// settings; chooses between the authenticated web view and the external browser for the
        /// product description.
        /// </summary>
        bool UsePreAuthWebViewForProductDescription = FundConfiguration.Authentication?.UsePreAuthWebView ?? false;
        #endregion
        #region Constructors

        public PolicyViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_analyticsService = bvmConstructor.AnalyticsService;
        }

  #endregion

  #region Properties

        public Models.Membership Membership
		{
			get => membership;
			set
			{
				if (Equals(membership, value))
				{
					return;
				}

				membership = value;
				RaisePropertyChanged(() => Membership);
			}
		}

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
				RaisePropertyChanged(() => Plan);
			}
		}

		public IList<ContributionFrequency> ValidContributionFrequencies
		{
			get => validContributionFrequencies;
			set
			{

				if (Equals(validContributionFrequencies, value))
				{
					return;
				}

				validContributionFrequencies = value;
				RaisePropertyChanged(() => ValidContributionFrequencies);
			}
		}

		public bool ShowEditFrequency
		{
			get => showEditFrequency;
			private set
			{
				if (showEditFrequency == value)
				{
					return;
				}

				showEditFrequency = value;
				RaisePropertyChanged(() => ShowEditFrequency);
			}
		}

		public bool ShowChangeCover
		{
			get => showChangeCover;
			private set
			{
				if (showChangeCover == value)
				{
					return;
				}

				showChangeCover = value;
				RaisePropertyChanged(() => ShowChangeCover);
			}
		}

		public bool ShowMembershipJoined => false;

		public bool ShowLastPayment
		{
			get => showLastPayment;
			private set
			{
				if (showLastPayment == value)
				{
					return;
				}

				showLastPayment = value;
				RaisePropertyChanged(() => ShowLastPayment);
			}
		}

		public bool ShowSuccessChangeCover
		{
			get => showSuccessChangeCover;
			private set
			{
				if (showSuccessChangeCover == value)
				{
					return;
				}

				showSuccessChangeCover = value;
				RaisePropertyChanged(() => ShowSuccessChangeCover);
			}
		}

		public bool ShowPremium => true;

		public bool ShowContributionAmountDisclaimer => false;

		/// <summary>
		/// Formats the current date with the date-of-birth entry format into the disclaimer text,
		/// and is recomputed on every read.
		/// </summary>
		public string ContributionAmountDisclaimerBelow
			 => string.Format(Resources.ContributionAccountDescriptionBelow,
			 DateTime.Now.ToString(Resources.DateOfBirthEntryFormat));

		/// <summary>
		/// Each read of these command properties builds a new command instance.
		/// </summary>
		public IMvxAsyncCommand EditFrequencyCommand => new MvxAsyncCommand(EditFrequency);
        
        public IMvxAsyncCommand ViewProductDescriptionCommand => new AnalyticsAsyncCommand(AnalyticsService, "product_description_tapped", () => ViewProductDescription());
        
        public IMvxAsyncCommand ChangeCoverCommand => new AnalyticsAsyncCommand(AnalyticsService, "change_cover_tapped", () => ChangeCover());
        
        public override string Title => Resources.PolicyDetails;

		public override string Subtitle => Resources.YourPolicy;

		public override string ScreenName => "policy_details";

        public string ProductDescriptionUri
        {
            get => _productDescriptionUri;
            set
            {
                // Ordinal comparison, so only an exact character-for-character match skips the
                // change notification.
                if (string.Equals(_productDescriptionUri, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productDescriptionUri = value;
                RaisePropertyChanged(() => ProductDescriptionUri);
            }
        }
  #endregion
        #region Overrides

        public override void Prepare()
		{
			base.Prepare();
		}

		/// <summary>
		/// Called by navigation with the tuple before Initialize; the success flag takes effect at
		/// once, while the description flag is acted on only after data has loaded.
		/// </summary>
		public override void Prepare((bool openProductDescription, bool showUpdateCoverSucceed) parameter)
		{
			_openProductDescription = parameter.openProductDescription;
			ShowSuccessChangeCover = parameter.showUpdateCoverSucceed;
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			await DataCall(LoadData);

			// Cleared before awaiting so that a later Initialize call does not reopen the
			// description.
			if (_openProductDescription)
			{
				_openProductDescription = false;
				await ViewProductDescription();
			}
		}

		async Task LoadData(CancellationToken cancellationToken)
		{
			var membership = await DataService.GetMembership(cancellationToken);
			// The task is kept in a field as well as awaited, so EditFrequency can reuse the
			// loaded plan without another request.
			_planTask = DataService.GetPlan(cancellationToken);
			var plan = await _planTask;

            // With the authenticated web view in use, the product webpage is replaced by a fixed
            // absolute address, which makes the non-empty check below set ProductDescriptionUri;
            // the page itself is then shown through the authenticated web view, not through this
            // address.
            if (UsePreAuthWebViewForProductDescription)
            {
                if (plan?.ProductRate?.Product != null)
                {
                    plan.ProductRate.Product.Webpage = "https://dummyvalue";
                }
            }
            Membership = membership;
			Plan = plan;

			// If product description is not set, we have nothing to display
			if (!string.IsNullOrEmpty(Plan?.ProductRate?.Product?.Webpage))
			{
				// When the plan has no webpage, ProductDescriptionUri keeps whatever value it held
				// before.
				ProductDescriptionUri = Plan?.ProductRate?.Product?.Webpage;
			}

			ShowLastPayment = Plan?.LastPayment != null;

			var personId = await UserSettings.GetPersonId();

			// Matches the signed-in person by id; a missing membership, people list or match gives
			// null, which hides editing and change of cover.
			var person = membership?.People?.FirstOrDefault(p => p.PersonId == personId);
			// Example: a dependant who is not the policy holder gets false; a policy holder gets
			// true even if also marked as a dependant.
			var canViewFrequencies = person != null && (person.IsPolicyHolder || person.IsDependant == false);

			// A non-null date sends ChangeCover to the in-process error screen instead of cover
			// selection.
			UpdateCoverBeingInProcessDate = await DataService.HasChangeCoverCallback(cancellationToken);

			ShowChangeCover = canViewFrequencies;
			// Frequencies are fetched only for people who may edit them; everyone else gets null.
			ValidContributionFrequencies = canViewFrequencies ? await DataService.ValidContributionFrequencies(cancellationToken) : null;
			ShowEditFrequency = canViewFrequencies;
        }

		async Task EditFrequency()
		{
			if (_planTask != null)
			{
				var plan = await _planTask;
                var param = new UpdateContributionFrequencyModel
				{
					Amount = plan.ContributionAmount,
					Frequency = plan.ContributionFrequency,
                    ValidContributionFrequencies = ValidContributionFrequencies
                };
				var result = await _navigationService.Navigate<UpdateContributionFrequencyViewModel, UpdateContributionFrequencyModel, UpdateContributionFrequencyModel>(param);

                // A null result leaves the plan unchanged.
                if (result != null)
				{
					plan.ContributionAmount = result.Amount;
					plan.ContributionFrequency = result.Frequency;

					// The plan is the same object as before, so the equality check in the setter
					// would skip the notification; setting null first forces notifications, so
					// bindings re-read the updated amount and frequency.
					Plan = null;
					Plan = plan;

				}
			}

		}

        /// <summary>
        /// Set by LoadData from HasChangeCoverCallback; null means no cover change is in process.
        /// </summary>
        private DateTime? UpdateCoverBeingInProcessDate;

        async Task ViewProductDescription()
        {
            if (UsePreAuthWebViewForProductDescription)
            {
                // The authenticated web view receives only a title and a target, not the plan's
                // webpage.
                await _navigationService.Navigate<AuthenticatedWebViewModel, WebViewRequest>(new WebViewRequest
                {
                    Title = Resources.PolicyDetails,
                    WebViewTarget = WebViewTarget.ViewProductSheet
                });
            }
            else
            {
                // Only a non-empty webpage that parses as an absolute URI opens the browser;
                // otherwise the command does nothing.
                if (!string.IsNullOrEmpty(Plan?.ProductRate?.Product?.Webpage) && Uri.TryCreate(Plan.ProductRate.Product.Webpage, UriKind.Absolute, out var uri))
                {
                    await Browser.OpenAsync(uri);
                }

            }

        }

        async Task ChangeCover()
        {
            // Suspension is checked before the in-process date, so a suspended membership shows
            // only the suspended error.
            if (IsMembershipSuspended)
            {
                await _navigationService.Navigate<UpdateCoverErrorViewModel, UpdateCoverErrorHelper>(
                    new UpdateCoverErrorHelper
                    {
                        UpdateCoverErrorType = UpdateCoverErrorType.Suspended
                    });
                return;
            }

            if (UpdateCoverBeingInProcessDate != null)
            {
                await _navigationService.Navigate<UpdateCoverErrorViewModel, UpdateCoverErrorHelper>(
                    new UpdateCoverErrorHelper
                    {
                        UpdateCoverErrorType = UpdateCoverErrorType.UpdateCoverInProcess,
                        UpdateCoverBeingInProcessDate = UpdateCoverBeingInProcessDate
                    });
                return;
            }

            // Otherwise, the membership class description from the loaded plan is passed on to
            // cover selection.
            var updateCoverRequestHelper = new ChangeCoverRequestHelper();
            updateCoverRequestHelper.MemberShipClassDescription = Plan.ProductRate.MembershipClass.Description;
            await _navigationService.Navigate<CoverSelectionViewModel, ChangeCoverRequestHelper>(updateCoverRequestHelper);

        }
        #endregion
    }
}
