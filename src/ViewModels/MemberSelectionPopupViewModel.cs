/*
 * A popup that lets the user pick one person on the membership and returns that person to the
 * caller. Initialize fetches the membership through DataCall and exposes its people.
 * PersonSelected closes through the navigation service with the chosen Person as the result. As an
 * IMvxViewModelResult, it holds a completion source that the awaiting caller listens to.
 * ViewDestroy cancels that source if the view finishes without a result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.Extensions;

namespace Fusion.MobileHealthFund.Core.ViewModels
{    
    public class MemberSelectionPopupViewModel : BaseViewModel, IMvxViewModelResult<Person>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private TaskCompletionSource<object> closeCompletionSource;
        private IList<Person> people;
 
        public MemberSelectionPopupViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Held so the navigation service can complete it with the selected person when the popup
        /// closes.
        /// </summary>
        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => closeCompletionSource;
            set
            {
                if (Equals(closeCompletionSource, value))
                {
                    return;
                }

                closeCompletionSource = value;
                RaisePropertyChanged(() => CloseCompletionSource);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancels only when the view is really finishing and the task is still pending.
            // Without this, a dismissed popup would leave the caller's await hanging. After a
            // normal PersonSelected close, the task is already completed and nothing is cancelled.
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted)
                CloseCompletionSource?.TrySetCanceled();

            base.ViewDestroy(viewFinishing);
        }

        public IList<Person> People
        {
            get => people;
            private set
            {
                if (Equals(people, value))
                {
                    return;
                }

                people = value;
                RaisePropertyChanged(() => People);
            }
        }

        public IMvxAsyncCommand<Person> PersonSelectedCommand => new MvvmCross.Commands.MvxAsyncCommand<Person>(PersonSelected);

        public override async Task Initialize()
        {
            await base.Initialize();

            var membership = await DataCall
            (
                DataService.GetMembership
            );

            // The membership result is used directly, so People reflects whatever list it carries.
            People = membership.People;
        }
        
        private async Task PersonSelected(Person person)
        {         
            // Closing with the person completes the pending result, which ViewDestroy then leaves
            // alone.
            await _navigationService.Close(this, person);
        }
    }
}
