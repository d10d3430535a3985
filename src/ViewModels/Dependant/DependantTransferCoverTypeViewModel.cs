/*
 * Shows the cover type prompt at step 3 of the dependant transfer steps that StepsHelper lists.
 * Prepare takes the TransferCoverDetails passed in, fills in a missing cover start date and keeps
 * that same object. Next then hands the object to the summary screen. Because one object travels
 * through the flow, whatever is set on it here is what later screens read.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverTypeViewModel : BaseViewModel<TransferCoverDetails>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverTypeViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title
        {
            get
            {
                // The dependant-specific heading is used whenever Xamarin.Essentials reports a
                // known platform. The generic transfer heading is used only when the platform is
                // Unknown.
                if (DeviceInfo.Platform != DevicePlatform.Unknown)
                    return Resources.TransferDependantCoverDetails;
                return Resources.TransferCover;
            }
        }

        /// <summary>
        /// Reads TransferCoverDetails.Person.GivenName, so it depends on Prepare having stored the
        /// details first.
        /// </summary>
        public override string Subtitle
            => string.Format(Resources.WhatTypeOfCoverIsNewPolicyHolderInterestedIn, TransferCoverDetails.Person.GivenName);

        public override string ScreenName
            => "dependant_transfer_cover_type";

        public override string BackButtonText
            => Resources.Back;

        public override string[] Steps
            => StepsHelper.DependantTransferCover;

        public override int CurrentStep => 3;

        TransferCoverDetails _transferCoverDetails;

        public TransferCoverDetails TransferCoverDetails
        {
            get => _transferCoverDetails;
            private set
            {
                if (Equals(_transferCoverDetails, value))
                    return;

                _transferCoverDetails = value;
                // Subtitle is built from this object, so it is raised as well; without this a
                // bound view would keep showing the old name.
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => TransferCoverDetails);
            }
        }

        string _coverStartDateErrorMessage;

        public string CoverStartDateErrorMessage
        {
            get => _coverStartDateErrorMessage;
            private set
            {
                if (string.Equals(_coverStartDateErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _coverStartDateErrorMessage = value;
                RaisePropertyChanged(() => CoverStartDateErrorMessage);
            }
        }

        /// <summary>
        /// A new list is built on every read. Index 0 is an empty string placed ahead of the three
        /// cover names; the update screen's list has only the three.
        /// </summary>
        public IList<string> CoverTypes
            => new List<string>
            {
                "",
                Resources.HospitalAndExtras,
                Resources.HospitalOnly,
                Resources.ExtrasOnly
            };

        /// <summary>
        /// The third argument allows concurrent executions, so a repeated tap can start a second
        /// navigation. A new command is also created on each read.
        /// </summary>
        public IMvxAsyncCommand NextCommand
            => new MvxAsyncCommand(Next, null, true);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(TransferCoverDetails parameter)
        {
            TransferCoverDetails = parameter;
            // Keeps an existing start date; otherwise it uses the person's cover expiry date, and
            // if that is null too, today. For example, with no start date and an expiry on the
            // 30th, the start date becomes the 30th. The value is written onto the passed object
            // itself.
            TransferCoverDetails.CoverStartDate = TransferCoverDetails.CoverStartDate ?? TransferCoverDetails.Person.DateCoverExpires ?? System.DateTime.Today;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        async Task Next()
        {
            await _navigationService.Navigate<DependantTransferCoverSummaryViewModel, TransferCoverDetails>(TransferCoverDetails);
        }
    }
}
