/*
 * Holds one piece of text content passed in at navigation and shows it, using the content's own
 * title as the screen title.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class CoverInfoViewModel : BaseViewModel<TextContent>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        public CoverInfoViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Title is derived from InfoTextContent, so it is null until content arrives.
        /// </summary>
        public override string Title => InfoTextContent?.Title;

        TextContent infoTextContent;
        public TextContent InfoTextContent
        {
            get => infoTextContent;
            set
            {
                if (Equals(infoTextContent, value)) return;
                infoTextContent = value;
                // Title depends on InfoTextContent, so the setter raises a change for both;
                // without the first call, a bound title would keep its old value.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => InfoTextContent);
            }
        }

        bool fromSearch;
        public bool FromSearch
        {
            get => fromSearch;
            private set
            {
                if (fromSearch == value) return;
                fromSearch = value;
                RaisePropertyChanged(() => FromSearch);
            }
        }

        /// <summary>
        /// The navigation parameter goes through the public setter, so both notifications fire.
        /// </summary>
        public override void Prepare(TextContent parameter)
        {
            InfoTextContent = parameter;
        }
    }
}
