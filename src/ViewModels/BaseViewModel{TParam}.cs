/*
 * Base for view models that take a navigation parameter of type TParam but return no result.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels
{
    using MvvmCross.ViewModels;

    public abstract class BaseViewModel<TParam> : BaseViewModel, IMvxViewModel<TParam>
    {
        protected BaseViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public abstract void Prepare(TParam parameter);
    }
}
