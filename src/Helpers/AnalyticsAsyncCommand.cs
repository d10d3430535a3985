/*
 * Async MvvmCross commands that log an analytics event named after the action each time they run,
 * then hand off to the normal command execution. There are two forms: one without a parameter and
 * a generic one taking a typed parameter. Each form accepts an execute delegate with or without a
 * cancellation token. The event is logged before the base execution starts, so an action that
 * later fails or is cancelled is still counted.
 */
using MvvmCross.Commands;
using System;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Services;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class AnalyticsAsyncCommand : MvxAsyncCommand
    {
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Event name sent to the analytics service; a null, empty or whitespace name turns logging
        /// off for this command.
        /// </summary>
        private string _actionName;
        private IDictionary<string, object> _parameters;

        public AnalyticsAsyncCommand(IAnalyticsService analyticsService, string actionName, Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
        : base(execute, canExecute, allowConcurrentExecutions)
        {
            _actionName = actionName;
            _analyticsService = analyticsService;
        }

        public AnalyticsAsyncCommand(IAnalyticsService analyticsService, string actionName, Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(execute, canExecute, allowConcurrentExecutions)
        {
            _actionName = actionName;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Runs on each execution that reaches the implementation; logging happens first, and the
        /// base task is returned unchanged so callers await the real work.
        /// </summary>
        protected override Task ExecuteAsyncImpl(object parameter)
        {
            if (!string.IsNullOrWhiteSpace(_actionName))
            {
                _analyticsService.LogEvent(_actionName, _parameters);
            }
            return base.ExecuteAsyncImpl(parameter);
        }
    }

    public class AnalyticsAsyncCommand<T> : MvxAsyncCommand<T>
    {
        private IAnalyticsService _analyticsService;
        private string _actionName;
        private IDictionary<string, object> _parameters;

        public AnalyticsAsyncCommand(IAnalyticsService analyticsService, string actionName, Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
        : base(execute, canExecute, allowConcurrentExecutions)
        {
            _actionName = actionName;
            _analyticsService = analyticsService;
        }

        public AnalyticsAsyncCommand(IAnalyticsService analyticsService, string actionName, Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(execute, canExecute, allowConcurrentExecutions)
        {
            _actionName = actionName;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Same flow as the non-generic command: log the event if an action name is set, then
        /// return the base task that runs the typed delegate.
        /// </summary>
        protected override Task ExecuteAsyncImpl(object parameter)
        {
            if (!string.IsNullOrWhiteSpace(_actionName))
            {
                _analyticsService.LogEvent(_actionName, _parameters);
            }
            return base.ExecuteAsyncImpl(parameter);
        }
    }
}
