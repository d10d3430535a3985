/*
 * Second step of the document submission flow, which shows how to submit. Prepare keeps the
 * incoming DocumentSubmission, or a new one if none is passed, and Next forwards that same object
 * to the attachments step.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    using Fusion.MobileHealthFund.Core.Helpers;
    using Fusion.MobileHealthFund.Core.Models;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using System.Threading.Tasks;

    public class DocumentIntroViewModel : BaseViewModel<DocumentSubmission>
    {
        private IMvxNavigationService _navigationService;
        private DocumentSubmission model;

        public DocumentIntroViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.SubmitDocument;

        public override string ScreenName => "submit_a_document_start";

        public override string[] Steps => StepsHelper.DocumentSubmissionWithDocumentSelection;

        public override int CurrentStep => 2;

        public override string Subtitle => Resources.HowToSubmit;

        public DocumentSubmission Model
        {
            get => model;
            private set => SetProperty(ref model, value);
        }

        public IMvxAsyncCommand NextCommand
        {
            get
            {
                return new MvxAsyncCommand(Next);
            }
        }

        /// <summary>
        /// Substituting a new DocumentSubmission for null means the attachments screen always
        /// receives a model to fill in.
        /// </summary>
        public override void Prepare(DocumentSubmission parameter)
        {
            if (parameter == null)
            {
                parameter = new DocumentSubmission();
            }

            Model = parameter;
        }

        /// <summary>
        /// Passing the same Model instance on carries the document type chosen on the first step
        /// through to the attachments screen.
        /// </summary>
        private async Task Next()
        {
            await _navigationService.Navigate<DocumentImagesViewModel, DocumentSubmission>(Model);
        }
    }
}
