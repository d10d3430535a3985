/*
 * Optional reference step of the submission flow, reached from the attachments screen when
 * SkipReference is false. Prepare stores the incoming DocumentSubmission, and Model has a public
 * setter so a view can bind to it and edit its Reference. Next logs an analytics event only when a
 * non-blank reference was entered, then passes the same submission to the summary screen.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    public class DocumentReferenceViewModel : BaseViewModel<DocumentSubmission>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        private DocumentSubmission model;

        public DocumentReferenceViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SubmitDocument;

        public override string ScreenName => "submit_a_document_reference";

        public override string[] Steps => Helpers.StepsHelper.DocumentSubmissionWithDocumentSelection;

        public override int CurrentStep => 4;

        public override string Subtitle => Resources.Reference;

        public DocumentSubmission Model
        {
            get => model;
            set => SetProperty(ref model, value);
        }

        public IMvxAsyncCommand NextCommand
        {
            get
            {
                return new MvxAsyncCommand(Next);
            }
        }

        /// <summary>
        /// The parameter is stored as given, so this screen edits the very submission object that
        /// the earlier steps filled in.
        /// </summary>
        public override void Prepare(DocumentSubmission parameter)
        {
            Model = parameter;
        }

        /// <summary>
        /// A null, empty or whitespace-only Reference skips the reference_entered event; navigation
        /// to the summary happens either way.
        /// </summary>
        private async Task Next()
        {
            if (!string.IsNullOrWhiteSpace(Model.Reference))
            {
                _analyticsService.LogEvent("reference_entered");
            }

            await _navigationService.Navigate<DocumentSummaryViewModel, DocumentSubmission>(Model);
        }
    }
}
