/*
 * Shows one inbox message attachment and offers it for saving or sharing. Prepare takes the
 * message id and the attachment from the navigation tuple. Initialize then fetches the attachment
 * as a local file path through DataCall and turns it into DocumentUrl for the view to load. On
 * Android, PDFs are routed through a bundled pdf.js viewer page. DownloadCommand fetches the file
 * again; on success it either shares it directly or, on Android, asks whether to save it to
 * downloads or share it. Prepare must run before Initialize and before the command, because both
 * read MessageId and Attachment.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Inbox
{
    public class InboxMessageAttachmentViewModel : BaseViewModel<(string, InboxMessageAttachment)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private string messageId;
        private InboxMessageAttachment attachment;
        private string documentUrl;

        public InboxMessageAttachmentViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Attachment?.Name;
        public override string ScreenName => "inbox_message_attachment";

        public string MessageId
        {
            get => messageId;
            private set
            {
                if (String.Equals(messageId, value, StringComparison.Ordinal))
                {
                    return;
                }
                messageId = value;
                RaisePropertyChanged(nameof(MessageId));
            }
        }

        public InboxMessageAttachment Attachment
        {
            get => attachment;
            private set
            {
                if (Equals(attachment, value))
                {
                    return;
                }
                attachment = value;
                // Title is read from Attachment.Name, so it is notified whenever the attachment
                // changes.
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Attachment));
            }
        }

        public string DocumentUrl
        {
            get => documentUrl;
            private set
            {
                if (String.Equals(documentUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                documentUrl = value;
                RaisePropertyChanged(nameof(DocumentUrl));
            }
        }

        public IMvxAsyncCommand DownloadCommand => new MvxAsyncCommand(Download);

        public override void Prepare((string, InboxMessageAttachment) parameter)
        {
            MessageId = parameter.Item1;
            Attachment = parameter.Item2;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Without an attachment nothing is fetched and DocumentUrl stays null.
            if (Attachment != null)
            {
                // No success callback is given, so the path comes from DataCall's return value;
                // failures go to DocumentLoadError, which sets the alert text.
                var filePath = await DataCall(ct => DataService.GetInboxMessagesAttachmentFile(MessageId, Attachment.AttachmentId, ct), null, DocumentLoadError);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    var fileUrl = "file://" + filePath;
                    // The .pdf check is case-sensitive, so a path ending in .PDF is loaded as a
                    // plain file URL on every platform.
                    if (filePath.EndsWith(".pdf") && DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        DocumentUrl = "file:///android_asset/pdfjs/web/viewer.html?file=" + WebUtility.UrlEncode(fileUrl);
                    }
                    else
                    {
                        DocumentUrl = fileUrl;
                    }
                }
            }
        }

        private Task DocumentLoadError(Exception e)
        {
            AlertText = Resources.InboxMessageLoadError;
            return Task.CompletedTask;
        }

        private async Task Download()
        {
            // Reads Attachment.AttachmentId, so Prepare must have set Attachment before this
            // command runs.
            await DataCall(ct => DataService.GetInboxMessagesAttachmentFile(MessageId, Attachment.AttachmentId, ct), DownloadSuccess, DownloadError);
        }

        private async Task DownloadSuccess(string fileName)
        {
            // Outside Android the system share sheet is the only option offered.
            if (DeviceInfo.Platform != DevicePlatform.Android)
            {
                await ShareFile(Attachment, fileName);
                return;
            }

            var fileInfo = new FileInfo(fileName);
            // The sheet is titled with the bare file name from FileInfo.Name; the result is
            // compared back against the Download and Share resource strings, and any other result
            // does nothing.
            var result = await UserDialogs.ActionSheetAsync(fileInfo.Name, Resources.Cancel, null, default, Resources.Download, Resources.Share);
            if (result == Resources.Download)
            {
                await SaveToStorage(fileInfo);
            } else if (result == Resources.Share)
            {
                await ShareFile(Attachment, fileName);
            }

        }

        private async Task SaveToStorage(FileInfo fileInfo)
        {
            // The file provider is resolved from the IoC container on each call rather than held
            // in a field.
            var provider = Mvx.IoCProvider.GetSingleton<ILocalFileProvider>();
            await provider.AddToDownloads(fileInfo);
        }

        private async Task ShareFile(InboxMessageAttachment attachment, string fileName)
        {
            var request = new ShareFileRequest
            {
                Title = attachment.Name,
                File = new ShareFile(fileName),
            };
            await Share.RequestAsync(request);
        }

        private async Task DownloadError(Exception e)
        {
            await Task.CompletedTask;
        }
    }
}
