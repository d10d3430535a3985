/*
 * Loads the member's membership, chooses a person and fetches that person's tax statements for
 * display, then downloads a chosen statement file and offers to save or share it depending on the
 * platform. Initialize sets Membership and then SelectedPerson, and the SelectedPerson setter
 * triggers the statement fetch into TaxStatements while busy text is shown.
 * DownloadTaxStatementCommand runs the file request through DataCall, passing the returned file
 * name to the success handler and any exception to the error handler. Both commands depend on
 * Membership and SelectedPerson, so they do nothing useful until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using Polly.Timeout;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.TaxStatements
{
    public class TaxStatementsViewModel : BaseViewModel
    {
        private IAnalyticsService _analyticsService;

        private Models.Membership membership;
        private Person selectedPerson;
        private IList<TaxStatement> taxStatements;

        private string informationTitle;
        private string informationMessage;

        public TaxStatementsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.Statements;

        public override string Subtitle => Resources.YourTaxStatements;

        public override string ScreenName => "tax_statements";

        public Models.Membership Membership
        {
            get => membership;
            private set
            {
                if (Equals(membership, value))
                    return;

                membership = value;
                // UpdateMemberCommand looks people up in Membership, so bindings are told to
                // re-read it; its getter builds a new command on each read.
                RaisePropertyChanged(() => UpdateMemberCommand);
                RaisePropertyChanged(() => Membership);
            }
        }

        public Person SelectedPerson
        {
            get => selectedPerson;
            private set
            {
                if (Equals(selectedPerson, value))
                    return;

                selectedPerson = value;
                // The fetch starts before the SelectedPerson notification is raised. It is async
                // void, so it carries on after the setter returns. Because of the Equals guard,
                // reselecting the same person does not refetch.
                OnSelectedPersonChanged();
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public IList<TaxStatement> TaxStatements
        {
            get => taxStatements;
            private set
            {
                if (Equals(taxStatements, value))
                    return;

                taxStatements = value;
                // HasStatements is computed rather than stored, so its notification has to be
                // raised here whenever the list reference changes.
                RaisePropertyChanged(() => HasStatements);
                RaisePropertyChanged(() => TaxStatements);
            }
        }

        /// <summary>
        /// A null list and an empty list both count as having no statements.
        /// </summary>
        public bool HasStatements => TaxStatements != null && TaxStatements.Any();

        public string InformationTitle
        {
            get => informationTitle;
            private set
            {
                if (string.Equals(informationTitle, value, StringComparison.Ordinal))
                    return;

                informationTitle = value;
                RaisePropertyChanged(() => InformationTitle);
            }
        }

        public string InformationMessage
        {
            get => informationMessage;
            private set
            {
                if (string.Equals(informationMessage, value, StringComparison.Ordinal))
                    return;

                informationMessage = value;
                RaisePropertyChanged(() => InformationMessage);
            }
        }

        public IMvxCommand<int> UpdateMemberCommand => new MvxCommand<int>(UpdateMember);

        public IMvxAsyncCommand<TaxStatement> DownloadTaxStatementCommand => new MvxAsyncCommand<TaxStatement>(DownloadTaxStatement);

        public override async Task Initialize()
        {
            await base.Initialize();

            Membership = await DataCall(DataService.GetMembership);

            // The person saved in user settings is preferred. If that id is not among the people,
            // the first person is chosen instead. With no membership or no people, null is
            // assigned, and the setter's guard then leaves the state unchanged.
            var personId = await UserSettings.GetPersonId();
            var storedPerson = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if(storedPerson != null)
                SelectedPerson = storedPerson;
            else
                SelectedPerson = Membership?.People?.FirstOrDefault(); 
        }

        private void UpdateMember(int personId)
        {
            // An unknown id is ignored, so the current selection and its statements stay in place.
            var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (person != null)
                SelectedPerson = person;
        }

        public async void OnSelectedPersonChanged()
        {
            if (SelectedPerson != null)
            {
                // Busy text is set only around the fetch and cleared once it returns.
                IsBusyTitle = Resources.GeneratingYourStatement;
                IsBusyDescription = Resources.ItWillDownloadToYourDeviceUponCompletion;

                // With no onError, DataCall shows any error itself; TaxStatements is then assigned
                // whatever it returns, which HasStatements treats as empty if null.
                var taxStatements = await DataCall(ct => DataService.GetTaxStatements(SelectedPerson.PersonId, ct));

                TaxStatements = taxStatements;

                IsBusyTitle = null;
                IsBusyDescription = null;
            }
        }

        private async Task DownloadTaxStatement(TaxStatement taxStatement)
        {
            // Both a statement and a selected person are needed, because the file request uses the
            // person's id.
            if (taxStatement != null && SelectedPerson != null)
            {
                // On success, the returned file name goes to DownloadTaxStatementSuccess; on
                // failure, the exception goes to DownloadTaxStatementError.
                await DataCall(ct => DataService.GetTaxStatmentFile(SelectedPerson.PersonId, taxStatement, ct), fileName => DownloadTaxStatementSuccess(taxStatement, fileName), DownloadTaxStatementError);
            }
        }

        private async Task DownloadTaxStatementSuccess(TaxStatement taxStatement, string fileName)
        {
            SuccessText = Resources.YourStatementHasBeenSuccessfullyGenerated;

            // Android asks the user to download or share. iOS goes straight to sharing. Any other
            // platform gets only the success text.
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                var fileInfo = new FileInfo(fileName);

                string chosenOption = await UserDialogs.ActionSheetAsync(fileInfo.Name, Resources.Cancel, null, null, Resources.Download, Resources.Share);

                // The choice is matched against the same resource strings shown in the sheet.
                // Cancel or any other result does nothing more.
                if (chosenOption == Resources.Download)
                {
                    await SaveToStorage(fileInfo);
                }
                else if (chosenOption == Resources.Share)
                {
                    await ShareFile(taxStatement, fileName);
                }
            }
            else if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                await ShareFile(taxStatement, fileName);
            }
        }

        private async Task SaveToStorage(FileInfo fileInfo)
        {
            // The local file provider is resolved from the IoC container at call time rather than
            // injected.
            await Mvx.IoCProvider.GetSingleton<ILocalFileProvider>().AddToDownloads(fileInfo);
        }

        private async Task ShareFile(TaxStatement taxStatement, string fileName)
        {
            // The share title joins the TaxStatement resource text and the statement's year with a
            // space.
            var messagingRequest = new ShareFileRequest
            {
                Title = $"{Resources.TaxStatement} {taxStatement.Year}",
                File = new ShareFile(fileName)
            };

            await Share.RequestAsync(messagingRequest);
        }

        private async Task DownloadTaxStatementError(Exception e)
        {
            // A Polly timeout is reported through the information title and message rather than as
            // an alert. Every other exception shows the generic unknown-error alert.
            if (e is TimeoutRejectedException)
            {
                InformationTitle = Resources.SorryYourStatementIsTakingLongerThanUsual;
                InformationMessage = Resources.ItWillContinueGeneratingInTheBackground;
            }
            else
            {
                AlertText = Resources.UnknownErrorMessage;
            }
        }
    }
}
