/*
 * A bindable menu entry in which each settable property keeps a backing field and calls
 * FirePropertyChanged with its MemberName entry only when the new value differs, so assigning the
 * same value again raises nothing. An entry can name a view model type, run an optional async
 * MenuFunction, or hold child entries in MenuItems, which makes HasSubMenu true. Visibility,
 * enabled, loading, notification and open state are separate flags. IsVisible and IsEnabled start
 * true, and the other flags start false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class MenuItem: BaseModel
    {
        private int _order;
        private string _title;
        private Type _viewModelType;
        private IList<MenuItem> _menuItems;
        private bool _shouldCloseMenu;
        private Func<Task> _menuFunction;
        /// <summary>
        /// Starts true, so a newly built entry is visible until it is hidden explicitly.
        /// </summary>
        private bool _isVisible = true;
        private MenuItemType _type;
        private bool _hasNotification;
        private bool _isLoading;
        /// <summary>
        /// Starts true, so a new entry is enabled by default.
        /// </summary>
        private bool _isEnabled = true;
        private string _informationalMessage;
        private bool _isOpen;

        public int Order
        {
            get { return _order; }
            set
            {
                if (_order == value)
                {
                    return;
                }

                _order = value;
                FirePropertyChanged(MemberName.Order);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // Ordinal comparison: a change only in letter case still counts as new and
                // notifies, while null replacing null does not.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                FirePropertyChanged(MemberName.Title);
            }
        }

        public Type ViewModelType
        {
            get { return _viewModelType; }
            set
            {
                // Assigning the same Type again returns early without notifying.
                if (_viewModelType == value)
                {
                    return;
                }

                _viewModelType = value;
                FirePropertyChanged(MemberName.ViewModelType);
            }
        }

        public IList<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                // Only assigning a different list passes through here. Adding or removing items in
                // the current list changes HasSubMenu without any notification from this class.
                if (Equals(_menuItems, value))
                {
                    return;
                }

                _menuItems = value;
                // HasSubMenu has no setter and is computed from MenuItems, so its change is
                // announced here next to MenuItems.
                FirePropertyChanged(MemberName.HasSubMenu);
                FirePropertyChanged(MemberName.MenuItems);
            }
        }

        /// <summary>
        /// An optional function to be called when menu is selected. 
        /// Use this if you need some additional work to be performed before navigating to the viewmodel.
        /// </summary>
        public Func<Task> MenuFunction
        {
            get { return _menuFunction; }
            set
            {
                // Delegates are compared with Equals, so assigning the same delegate instance
                // again does nothing.
                if (Equals(_menuFunction, value))
                {
                    return;
                }

                _menuFunction = value;
                FirePropertyChanged(MemberName.MenuFunction);
            }
        }

        public MenuItemType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                FirePropertyChanged(MemberName.Type);
            }
        }

        public bool ShouldCloseMenu
        {
            get { return _shouldCloseMenu; }
            set
            {
                if (_shouldCloseMenu == value)
                {
                    return;
                }

                _shouldCloseMenu = value;
                FirePropertyChanged(MemberName.ShouldCloseMenu);
            }
        }

        /// <summary>
        /// True only for a non-null list with at least one item; an empty list counts as no
        /// submenu.
        /// </summary>
        public bool HasSubMenu => MenuItems != null && MenuItems.Count > 0;

        public bool IsVisible
        { 
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                FirePropertyChanged(MemberName.IsVisible);
            }
        }

        public bool HasNotification
        {
            get => _hasNotification;
            set
            {
                if (_hasNotification == value)
                {
                    return;
                }

                _hasNotification = value;
                FirePropertyChanged(MemberName.HasNotification);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                FirePropertyChanged(MemberName.IsLoading);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                FirePropertyChanged(MemberName.IsEnabled);
            }
        }

        /// <summary>
        /// Messages that does not mandate access to the menu functionality but 
        /// are nice to have information for the user.
        /// </summary>
        public string InformationalMessage
        {
            get => _informationalMessage;
            set
            {
                // Ordinal comparison, as with Title: a change in case alone notifies.
                if (string.Equals(_informationalMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _informationalMessage = value;
                FirePropertyChanged(MemberName.InformationalMessage);
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                {
                    return;
                }

                _isOpen = value;
                FirePropertyChanged(MemberName.IsOpen);
            }
        }
    }
}
