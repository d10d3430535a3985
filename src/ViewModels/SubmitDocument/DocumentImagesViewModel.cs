/*
 * Collects up to four attachments for a document submission and hands them to the next step. The
 * attachments are camera photos, picked photos or PDFs. Images starts with one empty FileModel as
 * a trailing placeholder, and every add path inserts the new file just before the last entry. When
 * the count then exceeds four, the last entry is trimmed, so the placeholder drops out once four
 * files are present. RemoveImage restores a placeholder when none is left. Next checks the
 * combined size, copies the real files into the DocumentSubmission received in Prepare, and
 * navigates to the reference or summary step.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    using Acr.UserDialogs;
    using Fusion.MobileHealthFund.Core.Helpers;
    using Fusion.MobileHealthFund.Core.Models;
    using Fusion.MobileHealthFund.Core.Services;
    using MvvmCross;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using FileModel = Fusion.MobileHealthFund.Core.Models.FileModel;

    public class DocumentImagesViewModel : BaseViewModel<DocumentSubmission>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        private IMedia _media;
        private DocumentSubmission model;
        private ObservableCollection<FileModel> images;
        private bool showPdfTooltip;
        private bool submitWithPdf;

        public DocumentImagesViewModel(IBvmConstructor bvmConstructor, IMedia media) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            _media = media;
            // The single FileModel with no FileName is the placeholder entry; the add methods and
            // HasImages assume it is there, so one real photo gives a Count of 2.
            Images = new ObservableCollection<FileModel>
            {
                new FileModel()
            };
        }

        public override string Title => Resources.SubmitDocument;

        public override string ScreenName => "submit_a_document_photo";

        public override string[] Steps => StepsHelper.DocumentSubmissionWithDocumentSelection;

        public override int CurrentStep => 3;

        public override string Subtitle => Resources.Attachments;

        public DocumentSubmission Model
        {
            get => model;
            private set => SetProperty(ref model, value);
        }

        public ObservableCollection<FileModel> Images
        {
            get => images;
            set
            {
                // Only replacing the whole collection raises these notifications; Insert, Add and
                // Remove on the existing collection do not pass through this setter.
                if (Equals(images, value))
                {
                    return;
                }

                images = value;
                RaisePropertyChanged(() => HasImages);
                RaisePropertyChanged(() => RemoveImageCommand);
                RaisePropertyChanged(() => Images);
            }
        }

        /// <summary>
        /// Greater than one because the placeholder is counted; with only the placeholder Count is
        /// 1 and this is false, while four files with the placeholder trimmed give 4 and true.
        /// </summary>
        public bool HasImages => Images != null && Images.Count() > 1;

        public bool ShowPdfTooltip
        {
            get => showPdfTooltip;
            private set => SetProperty(ref showPdfTooltip, value);
        }

        public bool SubmitWithPdf
        {
            get => submitWithPdf;
            private set => SetProperty(ref submitWithPdf, value);
        }

        /// <summary>
        /// Each getter builds a new command that pairs the analytics service and an event name with
        /// the method to run.
        /// </summary>
        public IMvxAsyncCommand AddCommand
        {
            get
            {
                return new AnalyticsAsyncCommand
                (
                    AnalyticsService,
                    "add_tapped",
                    Add
                );
            }
        }

        public IMvxAsyncCommand ShowCameraCommand
        {
            get
            {
                return new AnalyticsAsyncCommand
                (
                    AnalyticsService,
                    "camera_icon_tapped",
                    ShowCamera
                );
            }
        }

        public IMvxAsyncCommand PickImageCommand
        {
            get
            {
                return new AnalyticsAsyncCommand
                (
                    AnalyticsService,
                    "photos_icon_tapped",
                    PickImage
                );
            }
        }

        public IMvxAsyncCommand SelectPdfCommand
        {
            get
            {
                return new AnalyticsAsyncCommand
                (
                    AnalyticsService,
                    "pdf_icon_tapped",
                    SelectPdf
                );
            }
        }

        /// <summary>
        /// Each read returns a new command; the Images setter raises a change for this property so
        /// bindings pick it up again after the collection is replaced.
        /// </summary>
        public IMvxCommand<FileModel> RemoveImageCommand
        {
            get
            {
                return new MvxCommand<FileModel>(RemoveImage);
            }
        }

        public IMvxAsyncCommand NextCommand
        {
            get
            {
                return new MvxAsyncCommand(Next);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The flag is read before it is set, so the tooltip shows only on the first visit and
            // stays hidden on every later one.
            ShowPdfTooltip = !UserSettings.HasSeenPdfTooltip;
            UserSettings.HasSeenPdfTooltip = true;
            SubmitWithPdf = true;
        }

        /// <summary>
        /// A null parameter is replaced with a fresh DocumentSubmission, so Next can assign
        /// Model.Files without a null check.
        /// </summary>
        public override void Prepare(DocumentSubmission parameter)
        {
            if (parameter == null)
            {
                parameter = new DocumentSubmission();
            }

            Model = parameter;
        }

        private async Task Add()
        {
            var buttons = new[] { Resources.SelectPdfFile, Resources.TakePhotoWithCamera, Resources.PickPhotoFromCameraRoll };
            // The chosen button comes back as its text and is matched against the same resource
            // strings; Cancel or a dismissed sheet matches none and does nothing.
            var selection = await UserDialogs.ActionSheetAsync(null, Resources.Cancel, null, null, buttons);
            if (selection == Resources.SelectPdfFile)
            {
                await SelectPdf();
            }
            else if (selection == Resources.TakePhotoWithCamera)
            {
                await ShowCamera();
            }
            else if (selection == Resources.PickPhotoFromCameraRoll)
            {
                await PickImage();
            }
        }

        private async Task ShowCamera()
        {
            // With a test image configured, its name is added directly, without the permission
            // prompt or the four-file check.
            if (!string.IsNullOrWhiteSpace(UITestHelper.TestImage))
            {
                var fileModel = new FileModel
                {
                    FileName = UITestHelper.TestImage,
                };

                // Inserting before the last entry keeps the placeholder at the end, e.g.
                // [placeholder] becomes [photo, placeholder].
                if (Images.Count > 0)
                {
                    Images.Insert(Images.Count - 1, fileModel);
                }
                else
                {
                    Images.Add(fileModel);
                }

                // With four files plus the placeholder, Count is 5 and the trailing placeholder is
                // removed, leaving exactly four files.
                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }

                return;
            }

            // The permission is checked, then requested once; if it is still not granted, the user
            // is offered the settings screen and nothing is added.
            var permission = await Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
            if (permission != PermissionStatus.Granted)
            {
                permission = await Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
                if (permission != PermissionStatus.Granted)
                {
                    var config = new ConfirmConfig()
                    {
                        Title = Resources.CameraPermissionsAreRequiredMessage,
                        CancelText = Resources.Cancel,
                        OkText = Resources.Settings,
                    };

                    var showSettings = await UserDialogs.ConfirmAsync(config);
                    if (showSettings)
                    {
                        AppInfo.ShowSettingsUI();
                    }

                    return;
                }
            }

            // Only entries with a FileName are counted, so the placeholder does not count toward
            // the limit of four.
            if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
            {
                ErrorText = Resources.MaximumImagesSelectedMessage;
            }
            else
            {
                // The initialization result is stored in UserSettings, so it runs once per install
                // on success; a false result leaves the flag unset and it is tried again on the
                // next call.
                if (!UserSettings.IsMediaInitialized)
                {
                    UserSettings.IsMediaInitialized = await CrossMedia.Current.Initialize();
                }

                // If initialization failed or no camera can take photos, the method ends without
                // adding anything or showing a message.
                if (UserSettings.IsMediaInitialized && CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsCameraAvailable)
                {
                    var storeCameraMediaOptions = new StoreCameraMediaOptions();
                    var mediaFile = await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);
                    // A null file, as when no photo is returned, adds nothing.
                    if (mediaFile != null)
                    {
                        var fileModel = new FileModel
                        {
                            FileName = mediaFile.Path,
                        };

                        if (Images.Count > 0)
                        {
                            Images.Insert(Images.Count - 1, fileModel);
                        }
                        else
                        {
                            Images.Add(fileModel);
                        }

                        if (Images.Count > 4)
                        {
                            Images.RemoveAt(Images.Count - 1);
                        }
                    }
                }
            }
        }

        private async Task PickImage()
        {
            if (!string.IsNullOrWhiteSpace(UITestHelper.TestImage))
            {
                var fileModel = new FileModel
                {
                    FileName = UITestHelper.TestImage,
                };

                if (Images.Count > 0)
                {
                    Images.Insert(Images.Count - 1, fileModel);
                }
                else
                {
                    Images.Add(fileModel);
                }

                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }

                return;
            }

            // The same limit applies as for the camera: four named entries block picking and show
            // the maximum message.
            if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
            {
                ErrorText = Resources.MaximumImagesSelectedMessage;
            }
            else
            {
                // A null result, when no photo is chosen, leaves Images unchanged.
                var file = await MediaPicker.PickPhotoAsync();
                if (file != null)
                {
                    var fileModel = new FileModel
                    {
                        FileName = file.FullPath,
                    };

                    if (Images.Count > 0)
                    {
                        Images.Insert(Images.Count - 1, fileModel);
                    }
                    else
                    {
                        Images.Add(fileModel);
                    }

                    if (Images.Count > 4)
                    {
                        Images.RemoveAt(Images.Count - 1);
                    }
                }
            }
        }

        private async Task SelectPdf()
        {
            try
            {
                // The four-file limit is skipped when a test image is configured; otherwise it
                // matches the photo paths.
                if (string.IsNullOrWhiteSpace(UITestHelper.TestImage) && Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
                {
                    ErrorText = Resources.MaximumImagesSelectedMessage;
                    return;
                }

                var file = await FilePicker.PickAsync(new PickOptions() { FileTypes = FilePickerFileType.Pdf });

                if (file != null)
                {
                    // The opened stream is converted by the IPdfSupportService singleton, and the
                    // result is kept as PdfMemoryStream; GetStream holds file.OpenReadAsync so the
                    // PDF can be opened again later.
                    var stream = await file.OpenReadAsync();

                    var pdfMemoryStream = Mvx.IoCProvider.GetSingleton<IPdfSupportService>().GetImageStream(stream, file.FileName, file.FullPath);
                    var fileModel = new FileModel
                    {
                        FileName = file.FileName,
                        GetStream = file.OpenReadAsync,
                        PdfMemoryStream = pdfMemoryStream,
                        IsPdf = true,
                    };


                    if (Images.Count > 0)
                    {
                        Images.Insert(Images.Count - 1, fileModel);
                    }
                    else
                    {
                        Images.Add(fileModel);
                    }

                    if (Images.Count > 4)
                    {
                        Images.RemoveAt(Images.Count - 1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveImage(FileModel model)
        {
            if (model != null)
            {
                var index = Images.IndexOf(model);
                // The index is logged one-based, so removing the first entry logs photo_removed_1.
                _analyticsService.LogEvent($"photo_removed_{index + 1}");
                Images.Remove(model);
                // The backing file is deleted when it exists at FileName; any deletion error is
                // ignored, so the entry is still removed from the list.
                if (!string.IsNullOrWhiteSpace(model.FileName) && System.IO.File.Exists(model.FileName))
                {
                    try
                    {
                        System.IO.File.Delete(model.FileName);
                    }
                    catch { }
                }

                // Below four named files, the error is cleared and a placeholder is appended if
                // none exists; e.g. removing one of four photos leaves three photos plus a new
                // trailing placeholder.
                if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) < 4)
                {
                    ErrorText = string.Empty;
                    if (!Images.Any(i => string.IsNullOrWhiteSpace(i.FileName)))
                    {
                        Images.Add(new FileModel());
                    }
                }
            }
        }

        private async Task Next()
        {
            if (HasImages)
            {
                // A combined FileSize above 19500000 keeps the user on this screen with the
                // too-large message.
                if (Images.Sum(i => i.FileSize) > 19500000)
                {
                    ErrorText = Resources.FileTooLargeMessage;
                    return;
                }

                // On an unknown platform, entries with a Stream are kept; elsewhere, entries with
                // a FileName are kept, which always excludes the empty placeholder.
                if (DeviceInfo.Platform == DevicePlatform.Unknown)
                {
                    Model.Files = Images.Where(i => i.Stream != null).ToList();
                }
                else
                {
                    Model.Files = Images.Where(i => !string.IsNullOrWhiteSpace(i.FileName)).ToList();
                }

                // SkipReference sends the user straight to the summary; otherwise the reference
                // step comes next.
                if (Model.SkipReference)
                {
                    await _navigationService.Navigate<DocumentSummaryViewModel, DocumentSubmission>(Model);
                }
                else
                {
                    await _navigationService.Navigate<DocumentReferenceViewModel, DocumentSubmission>(Model);
                }
            }
            else
            {
                ErrorText = Resources.YouMustAttachOneOrMoreDocuments;
            }
        }
    }
}
