/*
 * Shows the member's policy: membership, plan and a link to the product's webpage. Initialize and
 * Refresh run the base step first, then LoadData through DataCall. LoadData fetches membership and
 * plan one after the other before assigning either. The product-description command opens the
 * plan's product webpage in the browser when it is an absolute URI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Widgets
{
    public class PolicyWidgetViewModel : BaseWidgetViewModel
    {
        public PolicyWidgetViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        private Models.Membership membership;
        public Models.Membership Membership
        {
            get => membership;
            set
            {
                if (Equals(membership, value))
                    return;

                membership = value;
                RaisePropertyChanged(() => Membership);
            }
        }

        private Plan plan;
        public Plan Plan
        {
            get => plan;
            private set
            {
                if (Equals(plan, value))
                    return;

                plan = value;
                RaisePropertyChanged(() => Plan);
            }
        }

        /// <summary>
        /// Always false, so any UI bound to it stays hidden.
        /// </summary>
        public bool ShowMembershipJoined => false;

        /// <summary>
        /// Built anew on each read. AnalyticsService and the event name are handed to
        /// AnalyticsAsyncCommand along with ViewProductDescription.
        /// </summary>
        public IMvxAsyncCommand ViewProductDescriptionCommand =>
            new AnalyticsAsyncCommand(AnalyticsService, "product_description_tapped", ViewProductDescription);

        public override string Title =>
            Resources.PolicyDetails;

        private string productDescriptionUri;
        public string ProductDescriptionUri
        {
            get => productDescriptionUri;
            // Uses ordinal comparison, so only an exact character change raises PropertyChanged.
            set
            {
                if (string.Equals(productDescriptionUri, value, StringComparison.Ordinal))
                    return;

                productDescriptionUri = value;
                RaisePropertyChanged(() => ProductDescriptionUri);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            await DataCall(LoadData);
        }

        public override async Task Refresh()
        {
            await base.Refresh();

            await DataCall(LoadData);
        }

        async Task LoadData(CancellationToken cancellationToken)
        {
            var membership = await DataService.GetMembership(cancellationToken);
            var plan = await DataService.GetPlan(cancellationToken);
            Membership = membership;
            // If GetPlan throws, neither property is updated, because both assignments come after
            // both awaits.
            Plan = plan;

            // Only a non-empty webpage is copied. An empty one on a later refresh leaves the
            // previous URI in place.
            if (!string.IsNullOrEmpty(Plan?.ProductRate?.Product?.Webpage))
            {
                ProductDescriptionUri = Plan?.ProductRate?.Product?.Webpage;
            }
        }

        async Task ViewProductDescription()
        {
            // Reads the webpage from Plan, not from ProductDescriptionUri. An empty or relative
            // value, such as a bare path, makes TryCreate fail and the tap does nothing.
            if (!string.IsNullOrEmpty(Plan?.ProductRate?.Product?.Webpage) &&
                Uri.TryCreate(Plan.ProductRate.Product.Webpage, UriKind.Absolute, out var uri))
            {
                await Browser.OpenAsync(uri);
            }
        }
    }
}
