/*
 * Acts as a generic picker that returns a choice to whoever navigated to it. Prepare copies the
 * candidate list and the current selection from the ItemSelectionModel. Tapping an item closes the
 * view with that item as the result. Cancel closes with null, so the caller can tell a
 * cancellation apart from a choice.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class ItemSelectionViewModel : BaseViewModel<ItemSelectionModel, ISelectableItem>
    {
        private IList<ISelectableItem> items;
        private ISelectableItem selectedItem;
 
        public ItemSelectionViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {

        }

        public IList<ISelectableItem> Items
        {
            get => items;
            private set
            {
                if (Equals(items, value))
                {
                    return;
                }

                items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public ISelectableItem SelectedItem
        {
            get => selectedItem;
            private set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public IMvxAsyncCommand<ISelectableItem> ItemSelectedCommand => new MvvmCross.Commands.MvxAsyncCommand<ISelectableItem>(ItemSelected);
        public IMvxAsyncCommand CancelCommand => new MvvmCross.Commands.MvxAsyncCommand(Cancel);
        
        private async Task ItemSelected(ISelectableItem item)
        {
            // The tapped item is returned as is, even if it equals the current SelectedItem.
            await Close(item);
        }

        private async Task Cancel()
        {
            // Null is the only signal to the caller that nothing was chosen.
            await Close(null);
        }

        /// <summary>
        /// The parameter is dereferenced, so it must not be null. SelectedItem is only read from
        /// the model here and never changed afterwards.
        /// </summary>
        public override void Prepare(ItemSelectionModel parameter)
        {
            Items = parameter.Items;
            SelectedItem = parameter.SelectedItem;
        }
    }
}
