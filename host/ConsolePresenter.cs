/*
 * Stands in for the phone's views. Navigation hands each screen to Show, which stacks it, runs its
 * appearing calls and, for the dashboard, builds the widget list. Close and ChangePresentation
 * take screens off with their disappearing and destroy calls, and let the uncovered screen appear
 * again. The menu is kept just below the screen it opened, so the two never hide each other.
 * TapMenuItem and Print work from the same stack, and the host reads Top, Screens and Widgets to
 * find what a typed path names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.Widgets;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Phone;

namespace Fusion.MobileHealthFund.Host
{
    /// <summary>
    /// The phone's views: keeps the stack of screens that navigation shows, makes the lifecycle
    /// calls a view makes, and prints a screen as its name, its properties and its commands. The
    /// dashboard's view hosts the widgets, as a phone's dashboard does.
    /// </summary>
    public class ConsolePresenter : IMvxViewPresenter
    {
        /// <summary>
        /// The stack in showing order: the last entry is the screen on top, and Top is null when
        /// the stack is empty.
        /// </summary>
        readonly List<IMvxViewModel> _screens = new List<IMvxViewModel>();

        public IReadOnlyList<IMvxViewModel> Screens => _screens;

        public IMvxViewModel Top => _screens.LastOrDefault();

        /// <summary>The widgets the dashboard's view hosts, while the dashboard is shown.</summary>
        public List<BaseWidgetViewModel> Widgets { get; } = new List<BaseWidgetViewModel>();

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            // Only a request that carries a ready instance is shown; a request that names just a
            // type returns false and stacks nothing.
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;
            if (viewModel == null)
            {
                return false;
            }
            if (viewModel is RootViewModel || viewModel is StartViewModel || viewModel is OnboardingViewModel)
            {
                // The app's starting screens replace the whole stack, as a root page does.
                foreach (var screen in Enumerable.Reverse(_screens.ToList()))
                {
                    // Each removed screen gets its disappearing and destroy calls, and working on
                    // a reversed copy takes them off from the top down while Remove changes the
                    // list.
                    Remove(screen);
                }
            }
            if (!(Top is MenuViewModel) && !(viewModel is MenuViewModel))
            {
                // The menu stands beside the screens it opens, so neither hides the other.
                Top?.ViewDisappearing();
                Top?.ViewDisappeared();
            }
            // A menu opened over a screen other than the root goes just below it, so Top stays the
            // detail screen; for example, [Root, Dashboard] becomes [Root, Menu, Dashboard].
            if (viewModel is MenuViewModel && Top != null && !(Top is RootViewModel))
            {
                _screens.Insert(_screens.Count - 1, viewModel);
            }
            else
            {
                _screens.Add(viewModel);
            }
            PhoneConsole.Show("shows " + viewModel.GetType().Name);
            // The appearing calls run after the screen is stacked, so Screens already includes it
            // while they run.
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
            if (viewModel is DashboardViewModel dashboard)
            {
                // Remove undoes this subscription and clears the widgets when the dashboard leaves
                // the stack.
                dashboard.PropertyChanged += RefreshWidgets;
                await ShowWidgets();
            }
            return true;
        }

        async Task ShowWidgets()
        {
            // Each showing rebuilds the list from scratch, so no widget from an earlier dashboard
            // is kept.
            Widgets.Clear();
            // Every concrete subclass of BaseWidgetViewModel in its assembly becomes one widget,
            // built through the container so its constructor arguments are resolved, and each is
            // initialised before the next one is built.
            foreach (var type in typeof(BaseWidgetViewModel).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseWidgetViewModel)) && !t.IsAbstract))
            {
                var widget = (BaseWidgetViewModel)Mvx.IoCProvider.IoCConstruct(type);
                Widgets.Add(widget);
                await widget.Initialize();
            }
        }

        /// <summary>The dashboard's view refreshes its widgets for the person chosen on the dashboard.</summary>
        async void RefreshWidgets(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of SelectedPerson to a non-null person refreshes; the widgets refresh
            // one at a time, over a copy, so clearing the list meanwhile does not break the loop.
            if (e.PropertyName == nameof(DashboardViewModel.SelectedPerson) && ((DashboardViewModel)sender).SelectedPerson != null)
            {
                foreach (var widget in Widgets.ToList())
                {
                    await widget.Refresh();
                }
            }
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            // A screen that is not on the stack is left alone and reported as not closed.
            if (!_screens.Contains(viewModel))
            {
                return Task.FromResult(false);
            }
            // Only closing the top screen uncovers another; closing one below it, such as the
            // menu, changes nothing that is visible.
            var wasTop = viewModel == Top;
            Remove(viewModel);
            if (wasTop)
            {
                Uncover();
            }
            return Task.FromResult(true);
        }

        /// <summary>The screen now on top appears again, unless it is the menu, which never hid.</summary>
        void Uncover()
        {
            if (!(Top is MenuViewModel))
            {
                Top?.ViewAppearing();
                Top?.ViewAppeared();
            }
        }

        void Remove(IMvxViewModel viewModel)
        {
            // Every removed screen gets both disappearing calls and then ViewDestroy, whether or
            // not it was on top.
            _screens.Remove(viewModel);
            viewModel.ViewDisappearing();
            viewModel.ViewDisappeared();
            viewModel.ViewDestroy(true);
            if (viewModel is DashboardViewModel dashboard)
            {
                dashboard.PropertyChanged -= RefreshWidgets;
                Widgets.Clear();
            }
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            // Every stacked screen whose exact runtime type is in the hint's list is removed.
            if (hint is CloseViewModelsPresentationHint close)
            {
                var top = Top;
                foreach (var viewModel in _screens.Where(s => close.ViewModelTypes.Contains(s.GetType())).ToList())
                {
                    Remove(viewModel);
                }
                // The screen left on top appears again only when the old top was among those
                // removed.
                if (Top != top)
                {
                    Uncover();
                }
                return Task.FromResult(true);
            }
            // Any other hint is declined.
            return Task.FromResult(false);
        }

        /// <summary>
        /// The menu's view: a tap on a visible item of the menu (or of the open sub-menu) opens its
        /// sub-menu, runs its function, or shows its screen beside the menu.
        /// </summary>
        public Task TapMenuItem(string title)
        {
            // The last menu on the stack takes the tap; with no menu on the stack, the tap fails.
            var menu = _screens.OfType<MenuViewModel>().LastOrDefault() ?? throw new InvalidOperationException("no menu");
            // While a sub-menu is on top, its items are the ones that can be tapped; otherwise the
            // main menu's items are.
            var items = Top is MenuSubViewModel sub ? sub.MenuItem.MenuItems : menu.MenuItems;
            // Titles match ignoring case, and a hidden item can't be tapped.
            var item = items.FirstOrDefault(i => i.IsVisible && string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("no menu item " + title);
            // The tap is reported first, whichever of the three actions follows it.
            menu.SendMenuTappedEventCommand.Execute(item.Type);
            if (item.HasSubMenu)
            {
                return menu.ShowSubMenuCommand.ExecuteAsync(item);
            }
            if (item.MenuFunction != null)
            {
                return item.MenuFunction();
            }
            // An item with neither a sub-menu nor a function opens its view model type through the
            // detail command of the last root screen.
            return _screens.OfType<RootViewModel>().Last().ShowDetailViewCommand.ExecuteAsync(item.ViewModelType);
        }

        /// <summary>Prints the top screen, and on the dashboard its widgets.</summary>
        public void Print()
        {
            if (Top == null)
            {
                PhoneConsole.Show("(no screen)");
                return;
            }
            PhoneConsole.Out.WriteLine($"== {Top.GetType().Name} ==");
            PrintObject(Top, "");
            // A sub-menu lists its own items and the dashboard lists the main menu's; other
            // screens print no menu line.
            var menuItems = Top is MenuSubViewModel sub ? sub.MenuItem?.MenuItems
                : Top is DashboardViewModel ? _screens.OfType<MenuViewModel>().LastOrDefault()?.MenuItems : null;
            if (menuItems != null)
            {
                PhoneConsole.Out.WriteLine("  menu (tap): " + string.Join(", ", menuItems.Where(i => i.IsVisible).Select(i => i.Title)));
            }
            if (Top is DashboardViewModel)
            {
                foreach (var widget in Widgets)
                {
                    PhoneConsole.Out.WriteLine($"-- {widget.GetType().Name} --");
                    PrintObject(widget, widget.GetType().Name + ".");
                }
            }
        }

        /// <summary>
        /// Property names left out of every printed object, whatever type declares them.
        /// </summary>
        static readonly HashSet<string> Hidden = new HashSet<string> { "CloseCompletionSource", "InitializeTask", "CanAccess", "IsInitialised", "ScreenName", "NextButtonText", "BackButtonText", "RetryFunction" };

        /// <summary>The shared state every screen has, printed only when it says something.</summary>
        static bool IsInherited(PropertyInfo property) => property.DeclaringType == typeof(BaseViewModel) || property.DeclaringType == typeof(MvxViewModel)
            || property.DeclaringType == typeof(BaseWidgetViewModel) || property.DeclaringType?.Namespace == "MvvmCross.ViewModels";

        /// <summary>
        /// Properties print in name order, and commands are collected and printed on one line at
        /// the end; only the command names carry the prefix, so a widget's commands appear as
        /// typeable paths such as "Widget.Command".
        /// </summary>
        static void PrintObject(object target, string prefix)
        {
            var commands = new List<string>();
            foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.Name))
            {
                if (property.GetIndexParameters().Length > 0 || Hidden.Contains(property.Name))
                {
                    continue;
                }
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    commands.Add(prefix + property.Name);
                    continue;
                }
                var value = Read(property, target);
                // State from the base classes prints only when it is a non-empty string or true;
                // for example, an inherited false flag or a null value is left out.
                if (IsInherited(property) && !(value is string text && text.Length > 0) && !(value is true))
                {
                    continue;
                }
                // A collection prints its count and then each item numbered from 1, the same
                // numbers that typed input uses to pick a row.
                if (value is IEnumerable list && !(value is string))
                {
                    var items = list.Cast<object>().ToList();
                    PhoneConsole.Out.WriteLine($"  {property.Name}: {items.Count} item(s)");
                    for (var i = 0; i < items.Count; i++)
                    {
                        PhoneConsole.Out.WriteLine($"    {i + 1}. {Describe(items[i])}");
                    }
                }
                else
                {
                    PhoneConsole.Out.WriteLine($"  {property.Name} = {Describe(value)}");
                }
            }
            PhoneConsole.Out.WriteLine("  commands: " + string.Join(", ", commands));
        }

        /// <summary>A simple value as itself; an object as its simple properties.</summary>
        public static string Describe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            var type = value.GetType();
            // A type that overrides ToString prints with it; otherwise its non-indexed
            // simple-typed properties print as {Name=value, ...}, leaving out null and
            // empty-string values.
            if (IsSimple(type) || type.GetMethod("ToString", Type.EmptyTypes)?.DeclaringType != typeof(object))
            {
                return value.ToString();
            }
            var parts = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                .Select(p => (p.Name, Value: Read(p, value)))
                .Where(p => p.Value != null && !(p.Value is string s && s.Length == 0))
                .Select(p => $"{p.Name}={p.Value}");
            return "{" + string.Join(", ", parts) + "}";
        }

        /// <summary>A property's value, or null where its getter throws.</summary>
        static object Read(PropertyInfo property, object target)
        {
            // Reflection wraps a getter's exception in TargetInvocationException, so the value
            // shows as null instead of stopping the print.
            try { return property.GetValue(target); }
            catch (TargetInvocationException) { return null; }
        }

        static bool IsSimple(Type type)
        {
            // A nullable type counts as its underlying type, so an int? is as simple as an int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
        }
    }
}
