/*
 * Runs the receipts step of claim submission. The user attaches photos or PDFs into Images and
 * then moves on to reference entry. While there is room, Images keeps a blank FileModel as its
 * last entry. The add paths insert each new file just before that blank entry and drop the last
 * entry once the count passes four, and RemoveImage puts the blank entry back when room frees up.
 * Prepare supplies the benefit-account flag, Initialize sets the one-time PDF tooltip, and Next
 * filters Images into the ClaimAddPhoto model and navigates with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
    /// <summary>
    /// Takes a bool navigation parameter through BaseViewModel&lt;bool&gt;, which Prepare stores as
    /// BenefitAccountRequired.
    /// </summary>
    public class ImagesViewModel : BaseViewModel<bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IMedia _media;

        /// <summary>
        /// Starts as an empty ClaimAddPhoto so Steps can read Model.BenefitAccountRequired before
        /// Next fills it in.
        /// </summary>
        private ClaimAddPhoto _model = new ClaimAddPhoto();
        private ObservableCollection<FileModel> _images;
        private bool _showPdfTooltip;
        private bool _submitWithPdf;
        private bool _benefitAccountRequired;

        public ImagesViewModel(IBvmConstructor bvmConstructor,
                               IMedia media)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;

            _media = media;

            // Starts with one blank FileModel, the tail entry that new files are inserted before.
            // Its FileName is empty, so the four-file checks and the FileName filter in Next skip
            // it.
            Images = new ObservableCollection<FileModel>
            {
                new FileModel()
            };
        }

        public override string Title => Resources.SubmitClaim;
        public override string ScreenName => "submit_claim_photo";
        public override string Subtitle => Resources.Receipts;

        private ClaimAddPhoto Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;

                // Steps is computed from Model.BenefitAccountRequired, so replacing Model must
                // refresh it as well.
                RaisePropertyChanged(() => Steps);
                RaisePropertyChanged(() => Model);
            }
        }

        public ObservableCollection<FileModel> Images
        {
            get => _images;
            set
            {
                if (Equals(_images, value))
                {
                    return;
                }

                _images = value;

                // HasImages and RemoveImageCommand are raised only when a new collection is
                // assigned; adds and removes inside the collection do not pass through this
                // setter.
                RaisePropertyChanged(() => HasImages);
                RaisePropertyChanged(() => RemoveImageCommand);
                RaisePropertyChanged(() => Images);
            }
        }

        /// <summary>
        /// Compares against 1 because the first blank entry is not a file: [blank] gives false and
        /// [photo, blank] gives true. With four files the blank tail has been dropped, Count is 4,
        /// and this stays true.
        /// </summary>
        public bool HasImages => Images != null && Images.Count() > 1;

        public bool ShowPdfTooltip
        {
            get => _showPdfTooltip;
            private set
            {
                if (_showPdfTooltip == value)
                {
                    return;
                }

                _showPdfTooltip = value;
                RaisePropertyChanged(() => ShowPdfTooltip);
            }
        }

        public bool SubmitWithPdf
        {
            get => _submitWithPdf;
            private set
            {
                if (_submitWithPdf == value)
                {
                    return;
                }

                _submitWithPdf = value;
                RaisePropertyChanged(() => SubmitWithPdf);
            }
        }

        /// <summary>
        /// The step labels depend on whether a benefit account is required, and CurrentStep marks
        /// this screen as 2 within them.
        /// </summary>
        public override string[] Steps => Helpers.StepsHelper.Claim(Model.BenefitAccountRequired);
        public override int CurrentStep => 2;

        /// <summary>
        /// Each getter builds a new command on every read, and each one pairs its handler with the
        /// analytics event name given here.
        /// </summary>
        public IMvxAsyncCommand AddCommand
            => new AnalyticsAsyncCommand(AnalyticsService, "add_tapped", Add);
        public IMvxAsyncCommand ShowCameraCommand
            => new AnalyticsAsyncCommand(AnalyticsService, "camera_icon_tapped", ShowCamera);
        public IMvxAsyncCommand PickImageCommand
            => new AnalyticsAsyncCommand(AnalyticsService, "photos_icon_tapped", PickImage);
        public IMvxAsyncCommand SelectPdfCommand
            => new AnalyticsAsyncCommand(AnalyticsService, "pdf_icon_tapped", SelectPdf);
        /// <summary>
        /// Removal uses a plain MvxCommand, and RemoveImage logs its own indexed event.
        /// </summary>
        public IMvxCommand<FileModel> RemoveImageCommand => new MvxCommand<FileModel>(RemoveImage);
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        /// <summary>
        /// Lets the view show the warning only when the resource string has content.
        /// </summary>
        public bool HasAddClaimImageWarningMessage =>
            !string.IsNullOrEmpty(Resources.AddClaimImageWarningMessage);

        public bool BenefitAccountRequired
        {
            get => _benefitAccountRequired;
            private set
            {
                if (_benefitAccountRequired == value)
                {
                    return;
                }

                _benefitAccountRequired = value;
                RaisePropertyChanged(() => BenefitAccountRequired);
            }
        }

        /// <summary>
        /// The parameter is held here and copied into Model only in Next.
        /// </summary>
        public override void Prepare(bool parameter) => BenefitAccountRequired = parameter;

        public override async Task Initialize()
        {
            await base.Initialize();

            // Reads the flag before setting it, so the tooltip shows on the first visit and is
            // false on every later one.
            ShowPdfTooltip = !UserSettings.HasSeenPdfTooltip;
            UserSettings.HasSeenPdfTooltip = true;

            SubmitWithPdf = true;
        }

        private async Task Add()
        {
            var buttons = new[]
            {
                Resources.SelectPdfFile,
                Resources.TakePhotoWithCamera,
                Resources.PickPhotoFromCameraRoll
            };

            // ActionSheetAsync returns the text of the tapped button, so the branches compare it
            // with the same resource strings. Cancel, or any other text, matches no branch and
            // nothing happens.
            var result = await UserDialogs.ActionSheetAsync(null,
                                                            Resources.Cancel,
                                                            null,
                                                            buttons: buttons);


            if (result == Resources.SelectPdfFile)
            {
                await SelectPdf();
            }
            else if (result == Resources.TakePhotoWithCamera)
            {
                await ShowCamera();
            }
            else if (result == Resources.PickPhotoFromCameraRoll)
            {
                await PickImage();
            }
        }

        private async Task ShowCamera()
        {
            // When a UI test image is set, permissions and the camera are bypassed and that path
            // is added directly, with no four-file check.
            if (!string.IsNullOrWhiteSpace(UITestHelper.TestImage))
            {
                var file = new FileModel { FileName = UITestHelper.TestImage };
                if (Images.Count > 0)
                {
                    // Inserting at Count - 1 keeps the blank tail last, so [blank] becomes [file,
                    // blank].
                    Images.Insert(Images.Count - 1, file);
                }
                else
                {
                    Images.Add(file);
                }

                // After a fourth file the list is [f1, f2, f3, f4, blank] with Count 5, so the
                // last entry, the blank tail, is removed and no add slot remains.
                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }

                return;
            }

            // Checks the permission first and requests it only if it is not granted. A second
            // refusal offers the settings screen and then stops, so no photo is taken.
            var granted = await Permissions.CheckStatusAsync<Permissions.Camera>()
                        == PermissionStatus.Granted;

            if (!granted)
            {
                granted = await Permissions.RequestAsync<Permissions.Camera>()
                        == PermissionStatus.Granted;

                if (!granted)
                {
                    var result = await UserDialogs.ConfirmAsync(
                        new Acr.UserDialogs.ConfirmConfig
                        {
                            Title = Resources.CameraPermissionsAreRequiredMessage,
                            CancelText = Resources.Cancel,
                            OkText = Resources.Settings
                        });

                    if (result)
                    {
                        AppInfo.ShowSettingsUI();
                    }

                    return;
                }
            }

            // Counts only entries with a FileName, so the blank tail does not count toward the
            // limit of four.
            if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
            {
                ErrorText = Resources.MaximumImagesSelectedMessage;
                return;
            }

            // The media plugin is initialized once and the result is cached in UserSettings. A
            // false result leaves the flag false, so the next tap tries again.
            if (!UserSettings.IsMediaInitialized)
            {
                UserSettings.IsMediaInitialized = await _media.Initialize();
            }

            if (UserSettings.IsMediaInitialized &&
                _media.IsTakePhotoSupported && _media.IsCameraAvailable)
            {
                // Photos are taken at the Large size preset with compression quality 60 and no
                // metadata.
                var options = new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Large,
                    CompressionQuality = 60,
                    SaveMetaData = false
                };

                var result = await _media.TakePhotoAsync(options);

                // A null result means no photo came back, and the list is left as it is.
                if (result != null)
                {
                    var file = new FileModel { FileName = result.Path };

                    if (Images.Count > 0)
                    {
                        Images.Insert(Images.Count - 1, file);
                    }
                    else
                    {
                        Images.Add(file);
                    }

                    if (Images.Count > 4)
                    {
                        Images.RemoveAt(Images.Count - 1);
                    }
                }
            }
        }

        private async Task PickImage()
        {
            // Same test bypass as in ShowCamera; this path requests no permission before calling
            // MediaPicker.
            if (!string.IsNullOrWhiteSpace(UITestHelper.TestImage))
            {
                var file = new FileModel { FileName = UITestHelper.TestImage };
                if (Images.Count > 0)
                {
                    Images.Insert(Images.Count - 1, file);
                }
                else
                {
                    Images.Add(file);
                }

                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }

                return;
            }

            if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
            {
                ErrorText = Resources.MaximumImagesSelectedMessage;
                return;
            }

            // A null image leaves Images unchanged; otherwise the picked file's FullPath becomes
            // FileName.
            var image = await MediaPicker.PickPhotoAsync();

            if (image != null)
            {
                var file = new FileModel { FileName = image.FullPath, IsPdf = false };

                if (Images.Count > 0)
                {
                    Images.Insert(Images.Count - 1, file);
                }
                else
                {
                    Images.Add(file);
                }

                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }
            }
        }

        private async Task SelectPdf()
        {
            if (!string.IsNullOrWhiteSpace(UITestHelper.TestImage))
            {
                // The test PDF carries its bytes in Data rather than in a FileName.
                var file = new FileModel { Data = UITestHelper.FakePdfData };
                if (Images.Count > 0)
                {
                    Images.Insert(Images.Count - 1, file);
                }
                else
                {
                    Images.Add(file);
                }

                if (Images.Count > 4)
                {
                    Images.RemoveAt(Images.Count - 1);
                }

                return;
            }

            if (Images.Count(i => !string.IsNullOrWhiteSpace(i.FileName)) >= 4)
            {
                ErrorText = Resources.MaximumImagesSelectedMessage;
                return;
            }

            // An exception from picking, opening or converting the PDF is swallowed before
            // anything is inserted, so a failure leaves Images unchanged.
            try
            {
                var result = await FilePicker.PickAsync(
                    new PickOptions
                    {
                        FileTypes = FilePickerFileType.Pdf
                    });

                if (result != null)
                {
                    var stream = await result.OpenReadAsync();
                    // The opened stream goes to the registered IPdfSupportService together with
                    // the file's name and path, and the returned stream is kept as
                    // PdfMemoryStream. GetStream keeps OpenReadAsync so the picked file can be
                    // opened again later.
                    var memory = Mvx.IoCProvider.GetSingleton<IPdfSupportService>()
                                    .GetImageStream(stream, result.FileName, result.FullPath);

                    // For PDFs, FileName holds only the picked file's name, not its FullPath.
                    var pdf = new FileModel
                    {
                        FileName = result.FileName,
                        GetStream = result.OpenReadAsync,
                        PdfMemoryStream = memory,
                        IsPdf = true
                    };

                    if (Images.Count > 0)
                    {
                        Images.Insert(Images.Count - 1, pdf);
                    }
                    else
                    {
                        Images.Add(pdf);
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
                // The position is taken before removal, so the event names the 1-based slot: the
                // second entry gives photo_removed_2. A model not in Images gives IndexOf -1 and
                // the event photo_removed_0.
                var index = Images.IndexOf(model);

                _analyticsService.LogEvent($"photo_removed_{index + 1}");

                Images.Remove(model);

                // Deletes the file that FileName names, if it exists on disk. Any failure to
                // delete is ignored, and the entry stays removed from Images.
                if (!string.IsNullOrWhiteSpace(model.FileName) &&
                    File.Exists(model.FileName))
                {
                    try
                    {
                        File.Delete(model.FileName);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Once fewer than four named files remain, the maximum-images error is cleared and
                // a blank tail is added if none is left. Removing f2 from [f1, f2, f3, f4] gives
                // [f1, f3, f4, blank].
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
                // Sums FileSize over every entry, including the blank tail, and rejects a total
                // above 19,500,000.
                var fileSize = Images.Sum(i => i.FileSize);
                if (fileSize > 19500000)
                {
                    ErrorText = Resources.FileTooLargeMessage;
                    return;
                }

                // On an unknown platform, files are chosen by a non-null Stream; on any known
                // platform they are chosen by a non-blank FileName, which drops the blank tail.
                if (DeviceInfo.Platform == DevicePlatform.Unknown)
                {
                    Model.Files = Images.Where(i => i.Stream != null).ToList();
                }
                else
                {
                    Model.Files = Images.Where(i => !string.IsNullOrWhiteSpace(i.FileName)).ToList();
                }

                // The navigation flag is copied in just before Model is passed to the next step.
                Model.BenefitAccountRequired = BenefitAccountRequired;

                await _navigationService
                    .Navigate<AddClaim.ReferenceEntryViewModel, ClaimAddPhoto>(Model);
            }
            else
            {
                // Reached when Images holds at most one entry, normally just the blank tail.
                ErrorText = Resources.YouMustAttachOneOrMoreDocuments;
            }
        }
    }
}
