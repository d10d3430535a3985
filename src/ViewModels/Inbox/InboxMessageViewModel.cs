/*
 * Loads one inbox message through a fetch delegate handed in at navigation, then fetches its
 * primary attachment for display. On an unknown platform the attachment arrives as a content
 * string; on a device it arrives as a file URL. Prepare stores the delegate and the search flag,
 * and Initialize runs the fetch. MessageLoadSuccess and ViewAppearing each start LoadDocuments
 * once both the message and the shown view are in place. The other attachments are listed
 * separately and can be opened on their own screen or downloaded to be saved or shared, and the
 * appearing view closes earlier sign-in and registration screens.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Refit;
using Fusion.MobileHealthFund.Core.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.ViewModels.Inbox
{
    /// <summary>
    /// The navigation parameter is a tuple of the message fetch delegate, which takes a
    /// cancellation token, and a flag stored as FromSearch.
    /// </summary>
    public class InboxMessageViewModel : BaseViewModel<(Func<System.Threading.CancellationToken, Task<InboxMessage>>, bool)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Set to true by ViewAppearing and never cleared here, so MessageLoadSuccess can tell
        /// whether it must start LoadDocuments itself.
        /// </summary>
        private bool _viewHasAppeared;

        public InboxMessageViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Title is null until a message loads, which is why the Message setter also raises a
        /// change for Title.
        /// </summary>
        public override string Title => Message?.Subject;
        public override string ScreenName => "inbox_message";

        private Func<System.Threading.CancellationToken, Task<InboxMessage>> _getMessageFunc;
        public Func<System.Threading.CancellationToken, Task<InboxMessage>> GetMessageFunc
        {
            get => _getMessageFunc;
            private set
            {
                // Equals on delegates compares their target and method, so assigning the same
                // delegate again raises no notification.
                if (Equals(_getMessageFunc, value))
                    return;
                _getMessageFunc = value;
                RaisePropertyChanged(() => GetMessageFunc);
            }
        }

        private InboxMessage _message;
        public InboxMessage Message
        {
            get => _message;
            private set
            {
                if (Equals(_message, value))
                    return;
                _message = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// Supplied from outside and invoked by DocumentLoadSuccessWeb once the web content for the
        /// primary attachment has been stored.
        /// </summary>
        Action _downloadSuccessCallBack;

        public Action DownloadSuccessCallBack
        {
            get => _downloadSuccessCallBack;
            set
            {
                if (object.Equals(_downloadSuccessCallBack, value))
                    return;
                _downloadSuccessCallBack = value;
                RaisePropertyChanged(() => DownloadSuccessCallBack);
            }
        }

        private InboxMessageAttachment _primaryAttachement;
        public InboxMessageAttachment PrimaryAttachement
        {
            get => _primaryAttachement;
            private set
            {
                if (Equals(_primaryAttachement, value))
                    return;
                _primaryAttachement = value;
                RaisePropertyChanged(() => PrimaryAttachement);
            }
        }

        private IList<InboxMessageAttachment> _attachments;
        public IList<InboxMessageAttachment> Attachments
        {
            get => _attachments;
            private set
            {
                if (Equals(_attachments, value))
                    return;
                _attachments = value;
                RaisePropertyChanged(() => FirstAttachment);
                RaisePropertyChanged(() => Attachments);
            }
        }

        /// <summary>
        /// This is the first of the secondary attachments, because LoadDocuments leaves the primary
        /// out of Attachments. It is null when that list is null or empty, and the Attachments
        /// setter raises its change.
        /// </summary>
        public InboxMessageAttachment FirstAttachment => Attachments?.FirstOrDefault();

        private string _documentUrl;

        public string DocumentUrl
        {
            get => _documentUrl;
            private set
            {
                if (string.Equals(_documentUrl, value, StringComparison.Ordinal))
                    return;
                _documentUrl = value;
                RaisePropertyChanged(() => DocumentUrl);
            }
        }

        private string _pdfContentWeb;
        /// <summary>
        /// Holds the string returned by the web attachment fetch for the primary attachment, set
        /// only in DocumentLoadSuccessWeb.
        /// </summary>
        public string pdfContentWeb
        {
            get => _pdfContentWeb;
            private set
            {
                if (string.Equals(_pdfContentWeb, value, StringComparison.Ordinal))
                    return;
                _pdfContentWeb = value;
                RaisePropertyChanged(() => pdfContentWeb);
            }
        }

        private string _pdfContentWebDownloaded;
        /// <summary>
        /// Holds the web fetch result for an attachment the user chose to download; unlike
        /// pdfContentWeb its setter is public.
        /// </summary>
        public string pdfContentWebDownloaded
        {
            get => _pdfContentWebDownloaded;
            set
            {
                if (string.Equals(_pdfContentWebDownloaded, value, StringComparison.Ordinal))
                    return;
                _pdfContentWebDownloaded = value;
                RaisePropertyChanged(() => pdfContentWebDownloaded);
            }
        }
        private bool _fromSearch;
        public bool FromSearch
        {
            get => _fromSearch;
            private set
            {
                if (_fromSearch == value)
                    return;
                _fromSearch = value;
                RaisePropertyChanged(() => FromSearch);
            }
        }

        /// <summary>
        /// Runs before Initialize, which relies on GetMessageFunc already being set here.
        /// </summary>
        public override void Prepare((Func<System.Threading.CancellationToken, Task<InboxMessage>>, bool) parameter)
        {
            GetMessageFunc = parameter.Item1;
            FromSearch = parameter.Item2;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Only a success callback is passed, so MessageLoadSuccess runs only once the delegate
            // has produced a message.
            await
                DataCall(GetMessageFunc, MessageLoadSuccess);
        }

        public override void ViewAppearing()
        {
            _viewHasAppeared = true;
            base.ViewAppearing();

            // Runs on every appearance, so returning to a loaded message with attachments fetches
            // the primary attachment again.
            if (Message?.Attachments != null && Message.Attachments.Any())
                LoadDocuments();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Asks the navigation service to close the listed sign-in, registration, password
            // reset, biometrics and member selection screens; this is repeated on every
            // appearance.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(RegisterViewModel));
            closeHint.ViewModelTypes.Add(typeof(RegisterSelectCommunicationViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordCodeEntryViewModel));
            closeHint.ViewModelTypes.Add(typeof(RegisterPasswordCodeErrorViewModel));
            closeHint.ViewModelTypes.Add(typeof(RegisterEnterPasswordViewModel));
            closeHint.ViewModelTypes.Add(typeof(SignInViewModel));
            closeHint.ViewModelTypes.Add(typeof(BiometricsViewModel));
            closeHint.ViewModelTypes.Add(typeof(MemberSelectionViewModel));
            _navigationService.ChangePresentation(closeHint);
        }

        private async Task MessageLoadSuccess(InboxMessage message)
        {
            Message = message;
            // LoadDocuments only runs here if the view is already showing; otherwise ViewAppearing
            // runs it. The not-found alert is set only when the message has no attachments.
            if (Message?.Attachments != null && Message.Attachments.Any())
            {
                if (_viewHasAppeared)
                    LoadDocuments();
            }
            else
            {
                // Also reached when the fetched message is null.
                AlertText = Resources.InboxMessageNotFound;
            }

            await Task.CompletedTask;
        }

        private void LoadDocuments()
        {
            // A Primary-typed attachment wins, otherwise the first in the list. For [A Other, B
            // Primary, C Other] the primary is B and Attachments becomes [A, C]; with no Primary
            // type, A is primary and the list is [B, C]. First cannot meet an empty list because
            // both callers check Any first.
            PrimaryAttachement = Message.Attachments.FirstOrDefault(a => a.Type == InboxMessageAttachmentType.Primary) ?? Message.Attachments.First();
            Attachments = Message.Attachments.Where(a => a != PrimaryAttachement).ToList();

            // Cleared first, so a URL from an earlier load is not kept while the new file is
            // fetched; DocumentLoadSuccess sets it again.
            DocumentUrl = string.Empty;

            // An unknown platform takes the ForWeb fetch, whose string goes to pdfContentWeb
            // instead of becoming a file URL.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Unknown)
            {
                DataCall(
                    ct => DataService.GetInboxMessagesAttachmentFileForWeb(Message.MessageId, PrimaryAttachement.AttachmentId, ct),
                    DocumentLoadSuccessWeb,
                    DocumentLoadError
                );
            }
            else
            {
                DataCall(
                    ct => DataService.GetInboxMessagesAttachmentFile(Message.MessageId, PrimaryAttachement.AttachmentId, ct),
                    DocumentLoadSuccess,
                    DocumentLoadError
                );
            }
        }

        private Task DocumentLoadSuccessWeb(string fileName)
        {
            pdfContentWeb = fileName;
            DownloadSuccessCallBack();
            // The message is marked read only after the content has arrived.
            Message.IsRead = true;

            return Task.CompletedTask;
        }

        private Task DocumentLoadSuccess(string fileName)
        {
            // A blank file name leaves DocumentUrl empty and the message unread.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                Message.IsRead = true;
                var fileUrl = $"file://{fileName}";

                if (fileName.EndsWith(".pdf") && DeviceInfo.Platform == DevicePlatform.Android)
                {
                    DocumentUrl = $"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(fileUrl)}";
                }
                else
                {
                    DocumentUrl = fileUrl;
                }
            }

            return Task.CompletedTask;
        }

        private Task DocumentLoadError(Exception e)
        {
            if (e is ApiException ae)
            {
                // For HTTP 410 Gone the server's own error text is shown when it has any; every
                // other failure gets the generic load error.
                if (ae.StatusCode == HttpStatusCode.Gone)
                {
                    var apiMessage = GetApiErrorMessage(ae);
                    AlertText = string.IsNullOrWhiteSpace(apiMessage) ? Resources.InboxMessageLoadError : apiMessage;
                }
                else
                {
                    AlertText = Resources.InboxMessageLoadError;
                }
            }
            else
            {
                AlertText = Resources.InboxMessageLoadError;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each read of this property builds a new command around ViewAttachment.
        /// </summary>
        public IMvxAsyncCommand<InboxMessageAttachment> ViewAttachmentCommand => new MvxAsyncCommand<InboxMessageAttachment>(ViewAttachment);

        private async Task ViewAttachment(InboxMessageAttachment attachment)
        {
            // The attachment screen receives the message id together with the chosen attachment,
            // so it can fetch that attachment itself.
            await _navigationService.Navigate<InboxMessageAttachmentViewModel, (string, InboxMessageAttachment)>((Message.MessageId, attachment));
        }

        public IMvxAsyncCommand<InboxMessageAttachment> DownloadAttachmentCommand => new MvxAsyncCommand<InboxMessageAttachment>(DownloadAttachment);

        private async Task DownloadAttachment(InboxMessageAttachment attachment)
        {

            // Uses the same platform split as LoadDocuments, but the result is delivered for
            // download rather than display.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Unknown)
            {
                await DataCall(
                    ct => DataService.GetInboxMessagesAttachmentFileForWeb(Message.MessageId, attachment.AttachmentId, ct),
                    DocumentLoadSuccessWebDownload,
                    DownloadAttachmentError
                );
            }
            else
            {
                await DataCall(
                    ct => DataService.GetInboxMessagesAttachmentFile(Message.MessageId, attachment.AttachmentId, ct),
                    fileName => DownloadAttachmentSuccess(attachment, fileName),
                    DownloadAttachmentError
                );
            }
        }

        private Task DocumentLoadSuccessWebDownload(string base64string)
        {
            // Unlike DocumentLoadSuccessWeb, this neither marks the message read nor invokes
            // DownloadSuccessCallBack.
            pdfContentWebDownloaded = base64string;
            return Task.CompletedTask;
        }

        private async Task DownloadAttachmentSuccess(InboxMessageAttachment attachment, string fileName)
        {
            // On Android the user picks Download or Share from an action sheet titled with the
            // file name. The returned label is compared with the resource strings, so Cancel or a
            // dismissed sheet does nothing. Other platforms go straight to sharing.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var fileInfo = new FileInfo(fileName);
                var option = await UserDialogs.ActionSheetAsync(fileInfo.Name, Resources.Cancel, null, null, Resources.Download, Resources.Share);
                if (option == Resources.Download)
                {
                    await SaveToStorage(fileInfo);
                }
                else if (option == Resources.Share)
                {
                    await ShareFile(attachment, fileName);
                }
            }
            else
            {
                await ShareFile(attachment, fileName);
            }
        }

        private async Task SaveToStorage(FileInfo fileInfo)
        {
            // The file provider is resolved from the IoC container at call time rather than
            // injected through the constructor.
            var localFileProvider = Mvx.IoCProvider.GetSingleton<ILocalFileProvider>();
            await localFileProvider.AddToDownloads(fileInfo);
        }

        private async Task ShareFile(InboxMessageAttachment attachment, string fileName)
        {
            // Opens the system share sheet for the local file, titled with the attachment's name.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = attachment.Name,
                File = new ShareFile(fileName)
            });
        }

        private async Task DownloadAttachmentError(Exception e)
        {
            await Task.CompletedTask;
        }
    }
}
