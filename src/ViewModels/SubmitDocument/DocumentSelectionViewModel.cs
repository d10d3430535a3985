/*
 * First step of the document submission flow, where the user picks a document type. Initialize
 * loads the available types through DataCall with DataService.GetDocumentTypes and exposes them in
 * DocumentTypes for binding. Selecting a type writes it onto the shared DocumentSubmission, logs
 * the choice with its category name, and navigates to the intro screen with the same model. That
 * model then travels through the intro, attachments, reference and summary steps.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    using Fusion.MobileHealthFund.Core.Helpers;
    using Fusion.MobileHealthFund.Core.Models;
    using Fusion.MobileHealthFund.Core.Services;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class DocumentSelectionViewModel : BaseViewModel<DocumentSubmission>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        private IList<DocumentType> documentTypes;

        /// <summary>
        /// Initialized inline so Model is never null, even if navigation reaches SelectDocumentType
        /// before Prepare has run.
        /// </summary>
        private DocumentSubmission model = new DocumentSubmission();

        public DocumentSelectionViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SubmitDocument;

        public override string ScreenName => "submit_a_document_select";

        public override string[] Steps => StepsHelper.DocumentSubmissionWithDocumentSelection;

        public override int CurrentStep => 1;

        public override string Subtitle => Resources.DocumentType;

        private DocumentSubmission Model
        {
            get => model;
            set => SetProperty(ref model, value);
        }

        public IList<DocumentType> DocumentTypes
        {
            get => documentTypes;
            private set => SetProperty(ref documentTypes, value);
        }

        public IMvxAsyncCommand<DocumentType> SelectDocumentTypeCommand
        {
            get
            {
                return new MvxAsyncCommand<DocumentType>(SelectDocumentType);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The loaded list replaces DocumentTypes in one assignment, raising a single property
            // change for the bound list.
            var types = await DataCall(DataService.GetDocumentTypes);

            DocumentTypes = types;
        }

        private async Task SelectDocumentType(DocumentType documentType)
        {
            // The chosen type is written onto the shared model, so later steps can read it from
            // the submission passed along.
            Model.DocumentType = documentType;

            // A null documentType is logged with an empty category name instead of failing on the
            // Name lookup.
            var dict = new Dictionary<string, object>()
            {
                { $"category_of_document", documentType?.Name ?? string.Empty }
            };

            _analyticsService.LogEvent("user_wants_to_upload_document", dict);

            await _navigationService.Navigate<DocumentIntroViewModel, DocumentSubmission>(Model);
        }

        /// <summary>
        /// A null parameter is replaced with a new DocumentSubmission, keeping the invariant that
        /// Model is never null.
        /// </summary>
        public override void Prepare(DocumentSubmission parameter)
        {
            if (parameter == null)
            {
                parameter = new DocumentSubmission();
            }

            Model = parameter;
        }
    }
}
