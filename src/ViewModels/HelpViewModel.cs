/*
 * Lists the top-level help topics. Prepare stores a flag that picks which data service list to
 * fetch, and Initialize loads it through DataCall into HelpItems. Under the MvvmCross lifecycle,
 * Prepare runs before Initialize. When an item is selected, an analytics event is logged for its
 * type. The item then opens in the system browser if it carries a URL, or is passed to
 * HelpItemViewModel for display.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class HelpViewModel : BaseViewModel<bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Stays null if Prepare is never called, which Initialize treats the same as false.
        /// </summary>
        private bool? _claimHelpFirst;
        private IList<TextContent> helpItems;
 
        public HelpViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override void Prepare(bool claimHelpFirst)
        {
            _claimHelpFirst = claimHelpFirst;
        }

        public override string Title => Resources.Help;

        public override string ScreenName => "help_overview";

        public IList<TextContent> HelpItems
        {
            get => helpItems;
            private set
            {
                if (Equals(helpItems, value))
                {
                    return;
                }

                helpItems = value;
                RaisePropertyChanged(() => HelpItems);
            }
        }

        public IMvxAsyncCommand<TextContent> ItemSelectedCommand => new MvvmCross.Commands.MvxAsyncCommand<TextContent>(ItemSelected);

        public override async Task Initialize()
        {
            await base.Initialize();
            // Comparing with true sends both null and false to the default GetHelp list.
            if (_claimHelpFirst == true)
            { 
                HelpItems = await DataCall
                (
                    DataService.GetHelpClaimsFirst
                );
            }
            else
            {      
                HelpItems = await DataCall
                (
                    DataService.GetHelp
                );
            }
        }

        private async Task ItemSelected(TextContent content)
        {
            // A null item or a type not listed here logs no event.
            switch (content?.Type)
            {
                case ContentType.ClaimsHelp:
                    _analyticsService.LogEvent("help_claims_tapped", null);
                    break;
                case ContentType.MembershipHelp:
                    _analyticsService.LogEvent("help_membership_tapped", null);
                    break;
                case ContentType.ContactUsHelp:
                    _analyticsService.LogEvent("help_contact_us_tapped", null);
                    break;
                case ContentType.GeneralHelp:
                    _analyticsService.LogEvent("help_general_tapped", null);
                    break;
            }

            // A non-blank Url opens outside the app in the system-preferred browser. Otherwise the
            // TextContent goes to HelpItemViewModel, whose Prepare may refetch general help.
            if (!string.IsNullOrWhiteSpace(content.Url))
            {
                await Browser.OpenAsync(content.Url, BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                await _navigationService.Navigate<HelpItemViewModel, TextContent>(content);
            }
        }
    }
}
