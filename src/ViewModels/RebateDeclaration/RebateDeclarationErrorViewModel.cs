/*
 * Error screen for the rebate declaration flow. It supplies its title and screen name, and keeps
 * the RebateDeclarationData it is navigated with.
 */
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationErrorViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;

        private RebateDeclarationData _model;
        public override string Title => Resources.RebateDeclaration;
        public override string ScreenName => "rebate_declaration_error";

        public RebateDeclarationErrorViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize. The value is
        /// stored as passed, including null.
        /// </summary>
        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
        }
    }
}
