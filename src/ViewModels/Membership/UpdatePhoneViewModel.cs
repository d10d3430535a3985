/*
 * Edits one phone number of a given type and either saves it to the membership or returns it to
 * the caller, depending on ShouldSaveToMembership from Prepare. The type drives the title, the
 * analytics screen name and the success event. Before saving, ValidateOrContinue asks DataService
 * to check the number and, if the check reports a problem, lets the user confirm or cancel; a
 * check that throws does not block the update. Editing the number clears a shown error message.
 */
using System;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdatePhoneViewModel : BaseViewModel<UpdatePhoneNumberModel, PhoneNumber>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;

        public UpdatePhoneViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }


        /// <summary>
        /// The type's description is lower-cased into the UpdateItemNumber format, so the title
        /// follows PhoneNumberType.
        /// </summary>
        public override string Title => string.Format(Resources.UpdateItemNumber, PhoneNumberType.GetDescription().ToLower());

        public override string ScreenName
        {
            get
            {
                switch (PhoneNumberType)
                {
                    case PhoneNumberType.Home:
                        return "member_updates_home_phone";
                    case PhoneNumberType.Work1:
                    case PhoneNumberType.Work2:
                        return "member_updates_work_phone";
                    case PhoneNumberType.Mobile1:
                    case PhoneNumberType.Mobile2:
                        return "member_updates_mobile";
                    default:
                        // A type outside the five listed gives an empty screen name.
                        return string.Empty;
                }
            }
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
                    return;

                _phoneNumber = value;
                // Called before the change is raised, so a stale error disappears as soon as the
                // number is edited.
                OnPhoneNumberChanged();
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        private PhoneNumberType _phoneNumberType;
        public PhoneNumberType PhoneNumberType
        {
            get { return _phoneNumberType; }
            set
            {
                if (_phoneNumberType == value)
                    return;

                _phoneNumberType = value;
                // Title and ScreenName are computed from the type, so their changes are raised
                // here for bindings to refresh.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => ScreenName);
                RaisePropertyChanged(() => PhoneNumberType);
            }
        }

        private string _phoneNumberErrorMessage;
        public string PhoneNumberErrorMessage
        {
            get { return _phoneNumberErrorMessage; }
            set
            {
                if (string.Equals(_phoneNumberErrorMessage, value, StringComparison.Ordinal))
                    return;

                _phoneNumberErrorMessage = value;
                RaisePropertyChanged(() => PhoneNumberErrorMessage);
            }
        }

        public override string Subtitle => Resources.ContactDetails;

        private string _updateErrorMessage;
        public string UpdateErrorMessage
        {
            get { return _updateErrorMessage; }
            private set
            {
                if (string.Equals(_updateErrorMessage, value, StringComparison.Ordinal))
                    return;

                _updateErrorMessage = value;
                RaisePropertyChanged(() => UpdateErrorMessage);
            }
        }

        private bool _saveToMembership;
        public bool SaveToMembership
        {
            get { return _saveToMembership; }
            private set
            {
                if (_saveToMembership == value)
                    return;

                _saveToMembership = value;
                RaisePropertyChanged(() => SaveToMembership);
            }
        }


        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        public override void Prepare(UpdatePhoneNumberModel parameter)
        {

            // A missing number becomes an empty string with type Mobile1, and an empty number
            // skips validation in ValidateOrContinue.
            PhoneNumber = parameter.PhoneNumber?.Number ?? "";
            PhoneNumberType = parameter.PhoneNumber?.Type ?? PhoneNumberType.Mobile1;
            SaveToMembership = parameter.ShouldSaveToMembership;
        }

        async Task Update()
        {
            // One PhoneNumber object is validated, saved and returned, so all three use the values
            // captured here.
            var phoneNumber = new PhoneNumber { Number = PhoneNumber, Type = PhoneNumberType };

            if (await ValidateOrContinue(phoneNumber))
            {
                if (SaveToMembership)
                {
                    // The lambda hands this same number to UpdateSuccess, which logs the event and
                    // closes with it.
                    await DataCall(async (ct) => await DataService.UpdatePhone(phoneNumber, ct), () => UpdateSuccess(phoneNumber));
                }
                else
                {
                    await Close(phoneNumber);
                }
            }
        }

        async Task UpdateSuccess(PhoneNumber phoneNumber)
        {
            // Each type family has its own success event; an unlisted type logs nothing but still
            // closes.
            switch (PhoneNumberType)
            {
                case PhoneNumberType.Home:
                    _analyticsService.LogEvent("member_updated_home_phone");
                    break;
                case PhoneNumberType.Mobile1:
                case PhoneNumberType.Mobile2:
                    _analyticsService.LogEvent("member_updated_mobile");
                    break;
                case PhoneNumberType.Work1:
                case PhoneNumberType.Work2:
                    _analyticsService.LogEvent("member_updated_work_phone");
                    break;
            }

            await Close(phoneNumber);
        }

        /// <summary>
        /// Returns true to go on with the update, and false only when the user cancels one of the
        /// confirm dialogs.
        /// </summary>
        async Task<bool> ValidateOrContinue(PhoneNumber phoneNumber)
        {
            // Don't validate if the number is empty
            if (string.IsNullOrWhiteSpace(PhoneNumber))
                return true;

            try
            {
                // Runs with setBusy true, so the user waits on the busy state while the number is
                // checked.
                var result = await DataCall(async ct => await DataService.ValidatePhoneNumber(phoneNumber, ct), setBusy: true);

                if (result.IsValidForCountry)
                {
                    // Type is checked only for mobile numbers; a home or work number valid for the
                    // country goes through. Example: a Mobile2 number valid for the country but
                    // not as a mobile shows the not-mobile dialog, and tapping Update returns
                    // true.
                    if (PhoneNumberType == PhoneNumberType.Mobile1 || PhoneNumberType == PhoneNumberType.Mobile2)
                    {
                        if (!result.IsValidForType)
                        {
                            return await UserDialogs.ConfirmAsync(new ConfirmConfig
                            {
                                Message = Resources.NumberDoesNotAppearToBeMobile,
                                OkText = Resources.Update,
                                CancelText = Resources.Cancel
                            });
                        }
                    }
                }
                else
                {
                    // A number invalid for the country asks for confirmation whatever its type.
                    return await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Message = Resources.NumberDoesNotMeetStandardsMessage,
                        OkText = Resources.Update,
                        CancelText = Resources.Cancel
                    });
                }
            }
            catch
            {
                // Continue. We don't want to break just because validation fails
            }

            // Reached when the number passed every check, or when the check threw and the
            // exception was caught.
            return true;
        }

        void OnPhoneNumberChanged()
        {
            // Only a non-blank message is reset, so a null message is left as it is.
            if (!string.IsNullOrWhiteSpace(PhoneNumberErrorMessage))
                PhoneNumberErrorMessage = "";
        }
    }
}
