// Stand-in for the phone's dialogs (Acr.UserDialogs): each dialog is printed and the user's choice is
// the next input line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Phone
{
    public class ConsoleUserDialogs : IUserDialogs
    {
        /// <summary>Shown without waiting; the dialog stays until the user presses enter.</summary>
        public void Alert(AlertConfig config)
        {
            _ = AlertAsync(config.Message, config.Title, config.OkText);
        }

        public Task AlertAsync(string message, string title = null) => AlertAsync(message, title, null);

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            ShowTitle(config.Title, config.Message);
            var answer = await PhoneConsole.Ask($"[{config.OkText ?? "OK"}] / [{config.CancelText ?? "Cancel"}] (y/n)");
            var text = (answer ?? string.Empty).Trim();
            return text.Equals("y", StringComparison.OrdinalIgnoreCase)
                || text.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || (config.OkText != null && text.Equals(config.OkText, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Takes a button's number or text; an empty answer is the cancel button.</summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var options = new List<string>(buttons ?? new string[0]);
            if (destructive != null)
            {
                options.Add(destructive);
            }
            if (cancel != null)
            {
                options.Add(cancel);
            }

            if (title != null)
            {
                PhoneConsole.Show(title);
            }
            for (var i = 0; i < options.Count; i++)
            {
                PhoneConsole.Show($"  {i + 1}. {options[i]}");
            }

            // The cancelToken argument is never read, so in this stub the prompt keeps waiting for
            // input after the token is cancelled, whereas Acr.UserDialogs dismisses the action
            // sheet when its token is cancelled.
            while (true)
            {
                var answer = ((await PhoneConsole.Ask("Choose a number or a button's text:")) ?? string.Empty).Trim();
                if (answer.Length == 0)
                {
                    return cancel;
                }
                if (int.TryParse(answer, out var number) && number >= 1 && number <= options.Count)
                {
                    return options[number - 1];
                }
                var match = options.FirstOrDefault(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
                PhoneConsole.Show("No such button.");
            }
        }

        static async Task AlertAsync(string message, string title, string okText)
        {
            ShowTitle(title, message);
            await PhoneConsole.Ask($"[{okText ?? "OK"}] (press enter)");
        }

        static void ShowTitle(string title, string message)
        {
            if (!string.IsNullOrEmpty(title))
            {
                PhoneConsole.Show(title);
            }
            if (!string.IsNullOrEmpty(message))
            {
                PhoneConsole.Show(message);
            }
        }
    }
}
