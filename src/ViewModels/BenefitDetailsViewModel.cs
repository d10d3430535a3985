/*
 * Shows a breakdown of the benefit limits passed in through navigation. Prepare treats the first
 * list entry as the group and the remaining entries as its individual limits. Both are exposed as
 * bindable properties that raise change notifications only when the value actually changes.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels
{
    using MvvmCross.Base;
    using Models;
    using System.Collections.Generic;
    using System.Linq;

    public class BenefitDetailsViewModel : BaseViewModel<IList<BenefitLimit>>
    {
        public BenefitDetailsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string ScreenName => "benefit_breakdown";

        BenefitLimit? _benefitLimitGroup;

        public BenefitLimit? BenefitLimitGroup
        {
            get => _benefitLimitGroup;
            set
            {
                if (Equals(_benefitLimitGroup, value))
                {
                    return;
                }
                _benefitLimitGroup = value;
                RaisePropertyChanged();
            }
        }

        IList<BenefitLimit>? _benefitLimits;

        public IList<BenefitLimit>? BenefitLimits
        {
            get => _benefitLimits;
            private set
            {
                if (Equals(_benefitLimits, value))
                {
                    return;
                }
                _benefitLimits = value;
                RaisePropertyChanged();
            }
        }

        public override void Prepare(IList<BenefitLimit> parameter)
        {
            // With one or zero entries, both properties stay unchanged, which is null unless they
            // were set before. For example, three entries give the first as the group and the
            // other two as BenefitLimits.
            if (parameter.Count > 1)
            {
                BenefitLimitGroup = parameter.FirstOrDefault();
                // ToList copies the remaining entries, so later changes to the passed list do not
                // appear here.
                BenefitLimits = parameter.Skip(1).ToList();
            }
        }
    }
}
