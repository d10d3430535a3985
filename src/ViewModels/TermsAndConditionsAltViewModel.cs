/*
 * Shows the terms and conditions text. Initialize awaits the base setup, then awaits the terms
 * fetch and stores the result in Content, which notifies the view only when the value changes.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class TermsAndConditionsAltViewModel : BaseViewModel
    {
        public TermsAndConditionsAltViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {

        }

        public override string Title => Resources.TermsAndConditions;
        public override string ScreenName { get => "terms_and_conditions"; }

        TextContent _content;
        public TextContent Content
        {
            get => _content;
            private set
            {
                if (Equals(_content, value))
                    return;
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Awaited, so Initialize completes only after Content has been assigned.
            Content = await DataCall(DataService.GetTermsAndConditions);
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }
    }
}
