/*
 * Shows a submenu for one MenuItem received in Prepare. Title and ScreenName are derived from that
 * item's title. The command logs an analytics event named from the tapped item's type.
 */
using System;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels
{    
    [AllowAnonymousAccess]
    public class MenuSubViewModel : BaseViewModel<MenuItem>
    {
        private readonly IAnalyticsService _analyticsService;
        private MenuItem menuItem;
 
        public MenuSubViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => MenuItem?.Title;

        /// <summary>
        /// Spaces become underscores and the text is lowercased, so "My Cover" gives
        /// "menu_my_cover". A null or blank title gives plain "menu".
        /// </summary>
        public override string ScreenName => !string.IsNullOrWhiteSpace(MenuItem?.Title)
            ? $"menu_{MenuItem.Title.Replace(" ", "_").ToLowerInvariant()}"
            : "menu";

        public MenuItem MenuItem
        {
            get => menuItem;
            set
            {
                if (Equals(menuItem, value))
                {
                    return;
                }

                menuItem = value;
                // Title and ScreenName are computed from MenuItem, so both are announced before
                // the item itself.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => ScreenName);
                RaisePropertyChanged(() => MenuItem);
            }
        }

        public override void Prepare(MenuItem parameter)
        {
            MenuItem = parameter;       
        }

        public IMvxCommand<MenuItemType> SendMenuTappedEventCommand => new MvvmCross.Commands.MvxCommand<MenuItemType>(SendMenuTappedEvent);

        private void SendMenuTappedEvent(MenuItemType menuItemType)
        {
            try
            {
                // The event name is "menu_", then the snake-cased enum name, then "_tapped". Any
                // exception in building or logging it is swallowed, so a tap never fails here.
                var menuItemTypeAsString = menuItemType.ToString().ToSnakeCase();
                _analyticsService.LogEvent($"menu_{menuItemTypeAsString}_tapped", null);
            }
            catch
            {
                //do nothing
            }
        }
    }
}
