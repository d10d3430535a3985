using System.Collections.Generic;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// A claim submitted from this device that the fund has not processed yet: its reference, date
    /// and the files sent with it.
    /// </summary>
    public class ClaimSubmittedViewModel : BaseViewModel<Claim>
    {
        Claim _claim;
        IList<FileModel> _files;

        public ClaimSubmittedViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Title => Resources.Claim;

        public override string ScreenName => "claim_submitted";

        public Claim Claim
        {
            get => _claim;
            private set => SetProperty(ref _claim, value);
        }

        public IList<FileModel> Files
        {
            get => _files;
            private set => SetProperty(ref _files, value);
        }

        public override void Prepare(Claim parameter)
        {
            Claim = parameter;
            Files = DataService.GetSubmittedFiles(parameter.ClaimId);
        }
    }
}
