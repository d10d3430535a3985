using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Fusion.MobileHealthFund.Core;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Phone;

namespace Fusion.MobileHealthFund.Host
{
    /// <summary>
    /// Does the phone platform's part for the core: its setup, its views (the console presenter) and
    /// the user's input, read as lines: "Name = value" sets a property, "NameCommand [arg]" runs a
    /// command (a number picks a list item), "back" closes the screen, "tap title" taps a menu item, "open link" delivers a deep
    /// link, "show" prints the screen again; while the phone asks something, a line answers it.
    /// </summary>
    public class ConsoleHost
    {
        public UiThread Ui { get; } = new UiThread();

        public ConsolePresenter Presenter { get; } = new ConsolePresenter();

        /// <summary>Registers the platform's services and the core's classes, then initialises the app.</summary>
        public void Setup()
        {
            var api = Environment.GetEnvironmentVariable("FUND_API_URL");
            if (!string.IsNullOrEmpty(api))
            {
                FundConfiguration.BaseApiUrl = api;
            }
            Ui.Invoke(() => PlatformSetup.Register(Presenter)).Wait();
        }

        /// <summary>Runs the registered app start: AppStart's checks, then the first screen.</summary>
        public void Start()
        {
            Ui.Run(() => Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync());
            Ui.WaitUntilIdle();
            Presenter.Print();
        }

        /// <summary>Reads input lines until the end of input, printing the top screen after each.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // An empty line only answers a prompt ("press enter").
                if ((line.Length == 0 && !PhoneConsole.Waiting) || line.StartsWith("#"))
                {
                    continue;
                }
                PhoneConsole.Out.WriteLine("> " + line);
                Handle(line);
                Ui.WaitUntilIdle();
                if (!PhoneConsole.Waiting)
                {
                    Presenter.Print();
                }
            }
        }

        /// <summary>Acts on one input line on the main thread.</summary>
        public void Handle(string line)
        {
            if (PhoneConsole.Waiting)
            {
                PhoneConsole.Answer(line);
                return;
            }
            Ui.Run(async () =>
            {
                try
                {
                    await Act(line);
                }
                catch (Exception e)
                {
                    PhoneConsole.Show("input not understood: " + (e.InnerException ?? e).Message);
                }
            });
        }

        Task Act(string line)
        {
            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            if (line == "show")
            {
                return Task.CompletedTask;
            }
            if (line == "back")
            {
                return Presenter.Top == null ? Task.CompletedTask : navigation.Close(Presenter.Top);
            }
            if (line.StartsWith("tap "))
            {
                return Presenter.TapMenuItem(line.Substring(4).Trim());
            }
            if (line.StartsWith("open "))
            {
                return navigation.Navigate(line.Substring(5).Trim());
            }
            var assignment = Regex.Match(line, @"^([\w.]+)\s*=\s*(.*)$");
            if (assignment.Success)
            {
                var (target, name) = Find(assignment.Groups[1].Value);
                var property = target.GetType().GetProperty(name) ?? throw new ArgumentException("no property " + name);
                property.SetValue(target, Convert(target, property.PropertyType, assignment.Groups[2].Value));
                return Task.CompletedTask;
            }
            var call = Regex.Match(line, @"^([\w.]+)(?:\s+(.*))?$");
            if (call.Success)
            {
                var (target, name) = Find(call.Groups[1].Value);
                var command = target.GetType().GetProperty(name)?.GetValue(target) as ICommand ?? throw new ArgumentException("no command " + name);
                object argument = null;
                if (call.Groups[2].Success)
                {
                    var parameterType = command.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(string);
                    argument = Convert(target, parameterType, call.Groups[2].Value);
                }
                if (command.CanExecute(argument))
                {
                    command.Execute(argument);
                }
                else
                {
                    PhoneConsole.Show(name + " can't run now");
                }
                return Task.CompletedTask;
            }
            throw new ArgumentException(line);
        }

        /// <summary>
        /// The object a dotted path names and its last member: the path starts at the top screen, or
        /// at a dashboard widget or a screen below named first (the menu beside the dashboard), and
        /// goes through properties ("Model.Username") and list rows by number ("People.2.RequestCard").
        /// </summary>
        (object, string) Find(string path)
        {
            var parts = path.Split('.');
            object target = Presenter.Top ?? throw new InvalidOperationException("no screen");
            var first = 0;
            var widget = Presenter.Widgets.Cast<object>().Concat(Presenter.Screens).LastOrDefault(w => w.GetType().Name == parts[0]);
            if (widget != null)
            {
                target = widget;
                first = 1;
            }
            for (var i = first; i < parts.Length - 1; i++)
            {
                target = (int.TryParse(parts[i], out var row) ? (target as IEnumerable)?.Cast<object>().ElementAtOrDefault(row - 1)
                    : target.GetType().GetProperty(parts[i])?.GetValue(target)) ?? throw new ArgumentException("no value at " + parts[i]);
            }
            return (target, parts[parts.Length - 1]);
        }

        /// <summary>
        /// Turns typed text into a value of the type: the name of a property of the screen that holds
        /// that type gives its value (what the view shows), a number picks an item of the screen's list
        /// that holds that type; otherwise the text is parsed as the type.
        /// </summary>
        static object Convert(object target, Type type, string text)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (text == "null" || (text.Length == 0 && underlying != typeof(string)))
            {
                return null;
            }
            if (underlying == typeof(string) || underlying == typeof(object))
            {
                return text;
            }
            if (underlying.IsEnum)
            {
                return Enum.Parse(underlying, text, true);
            }
            if (underlying == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (underlying == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            }
            if (underlying.IsPrimitive || underlying == typeof(decimal))
            {
                return System.Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
            }
            var shown = target.GetType().GetProperty(text)?.GetValue(target);
            if (type.IsInstanceOfType(shown))
            {
                return shown;
            }
            if (int.TryParse(text, out var number))
            {
                foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0 || property.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                    {
                        continue;
                    }
                    var items = (property.GetValue(target) as IEnumerable)?.Cast<object>().ToList();
                    if (items != null && number >= 1 && number <= items.Count && type.IsInstanceOfType(items[number - 1]))
                    {
                        return items[number - 1];
                    }
                }
            }
            throw new ArgumentException($"'{text}' is not a {underlying.Name}");
        }
    }
}
