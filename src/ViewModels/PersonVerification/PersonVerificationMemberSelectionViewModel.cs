/*
 * Lets the user pick which person on the membership is being verified. Prepare stores the
 * navigation parameters and Initialize loads the membership and exposes its people for the view.
 * Choosing a person saves that person's ID in user settings and then opens the code entry screen
 * with the same parameters. The saved ID is written before the navigation begins.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.PersonVerification
{
    public class
        PersonVerificationMemberSelectionViewModel : BaseViewModel<ViewModelNavigationParameters>
    {
        private readonly IMvxNavigationService _navigationService;
        private ViewModelNavigationParameters _viewModelNavigationParameters;

        public PersonVerificationMemberSelectionViewModel(IBvmConstructor bvmConstructor,
            IDeepLinkHelper deepLinkHelper) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        /// <summary>
        /// A DigitalCardViewModel target shows the digital card title; any other target shows an
        /// empty title.
        /// </summary>
        public override string Title => _viewModelNavigationParameters.ViewModelType == typeof(DigitalCardViewModel) ?  Resources.DigitalCard : "";

        public override string ScreenName => "sign_in_member_select";

        private IList<Person> _people;

        public IList<Person> People
        {
            get => _people;
            private set
            {
                // Object.Equals is used, so for list types without their own equality, only the
                // same list instance counts as unchanged.
                if (Equals(_people, value))
                {
                    return;
                }

                _people = value;
                RaisePropertyChanged(() => People);
            }
        }

        public IMvxAsyncCommand<Person> PersonSelectedCommand => new MvxAsyncCommand<Person>(PersonSelected);
        
        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            _viewModelNavigationParameters = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            var membership = await DataCall(DataService.GetMembership);
            // People are taken straight from the membership response with no filtering or ordering
            // here.
            People = membership.People;
        }

        /// <summary>
        /// Should store the selected person ID in App Storage, and then navigate.
        /// </summary>
        private async Task PersonSelected(Person person)
        {
            // The ID is stored before navigating, so it is already saved when the code entry
            // screen starts.
            await UserSettings.SetPersonId(person.PersonId);
            await _navigationService.Navigate<PersonVerificationCodeEntryViewModel, ViewModelNavigationParameters>(_viewModelNavigationParameters);
        }
    }
}
