/*
 * Runs the final review step of a claim. It receives the claim model from the previous screen,
 * loads the submission terms, the member's name and the first email address into that model, then
 * checks terms acceptance and the optional email before sending the claim through DataCall.
 * Prepare must set Model before anything reads Steps, CurrentStep or SelectedClaimType, since
 * those read Model's members directly. A successful submission stores the response, which switches
 * the subtitle and builds the reference text, while failures show an alert. Afterwards,
 * ShowSuccess closes the earlier claim screens, or AnotherClaim opens the images screen for a new
 * claim.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Refit;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.AddClaim
{
	public class SummaryViewModel : BaseViewModel<ClaimAddPhoto>
	{
		private readonly IMvxNavigationService _navigationService;
		private string _title;
		private ClaimAddPhoto _model;
		private string _termsText;
		private string _referenceText;
		private int _numberOfDays;
		private bool _hasAcceptedTerms;
		private bool _sendEmail;
		private bool _isLoading;
		/// <summary>
		/// Set only by OnSuccess; once it is non-null, Subtitle reports the claim as submitted.
		/// </summary>
		private ClaimAddPhotoResponse _claimWithPhotosResponse;

		public SummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_title = Resources.ReviewClaimSubmission;
			NumberOfDays = GlobalSettings.NumOfBusinessDaysToProcess;
		}

		public override string Title => _title;

		public override string Subtitle => ClaimAddPhotoResponse != null ? Resources.ClaimSubmitted : Resources.ReviewClaim;

		public override string ScreenName => "submit_claim_review";

		public ClaimAddPhoto Model
		{
			get => _model;
			set
			{
				if (Equals(_model, value))
					return;
				_model = value;
				// Steps, CurrentStep and SelectedClaimType are computed from Model, so bindings
				// are told to re-read them when it changes.
				RaisePropertyChanged(() => Steps);
				RaisePropertyChanged(() => CurrentStep);
				RaisePropertyChanged(() => SelectedClaimType);
				RaisePropertyChanged(() => Model);

			}
		}

		public override string[] Steps => Fusion.MobileHealthFund.Core.Helpers.StepsHelper.Claim(Model.BenefitAccountRequired);

		/// <summary>
		/// The step count doubles as the current step, which puts this screen on the last step; if
		/// StepsHelper.Claim returns four steps, CurrentStep is 4.
		/// </summary>
		public override int CurrentStep => Steps.Count();

		public string TermsText
		{
			get => _termsText;
			private set
			{
				if (string.Equals(_termsText, value, StringComparison.Ordinal))
					return;
				_termsText = value;
				RaisePropertyChanged(() => TermsText);
			}
		}

		public string ReferenceText
		{
			get => _referenceText;
			private set
			{
				if (string.Equals(_referenceText, value, StringComparison.Ordinal))
					return;
				_referenceText = value;
				RaisePropertyChanged(() => ReferenceText);
			}

		}

		public int NumberOfDays
		{
			get => _numberOfDays;
			private set
			{
				if (_numberOfDays == value)
					return;
				_numberOfDays = value;
				RaisePropertyChanged(() => NumberOfDays);
			}
		}

		public bool HasAcceptedTerms
		{
			get => _hasAcceptedTerms;
			set
			{
				if (_hasAcceptedTerms == value)
					return;
				_hasAcceptedTerms = value;
				// AcceptTermsCommand builds a new command on every read, so this notification
				// makes bindings fetch it again.
				RaisePropertyChanged(() => AcceptTermsCommand);
				// Runs before the HasAcceptedTerms notification, so a terms error is already
				// cleared when the checkbox state is published.
				OnHasAcceptedTermsChanged();
				RaisePropertyChanged(() => HasAcceptedTerms);
			}
		}

		public bool IsSendEmailMandatory
		{
			get
			{
				return false;
			}
		}

		public bool SendEmail
		{
			get => _sendEmail;
			set
			{
				if (_sendEmail == value)
					return;
				_sendEmail = value;
				RaisePropertyChanged(() => ShowEditEmailAddress);
				RaisePropertyChanged(() => ChangeSendEmailCommand);
				RaisePropertyChanged(() => SendEmail);
			}
		}

		public bool ShowEditEmailAddress => SendEmail;

		public bool IsSubmitLoading
		{
			get => _isLoading;
			private set
			{
				if (_isLoading == value)
					return;
				_isLoading = value;
				RaisePropertyChanged(() => IsSubmitLoading);
			}
		}

		public bool ShowReference => true;

		public bool ShowClaimableItem => false;

		public bool ShowClaimType => false;

		public string SelectedClaimType
		{
			get
			{
				if (Model.IsThirdPartyClaim.HasValue)
				{
					return Model.IsThirdPartyClaim.Value == false
						? Resources.AddClaimTypeFirstPary
						: Resources.AddClaimTypeThirdPary;
				}
				return "";
			}
		}

		public ClaimAddPhotoResponse ClaimAddPhotoResponse
		{
			get => _claimWithPhotosResponse;
			private set
			{
				if (Equals(_claimWithPhotosResponse, value))
					return;
				_claimWithPhotosResponse = value;
				RaisePropertyChanged(() => Subtitle);
				RaisePropertyChanged(() => ClaimAddPhotoResponse);
			}
		}

		public override string NextButtonText => Resources.SubmitClaim;


		/// <summary>
		/// Each command property builds a new command on every read; the string is the analytics
		/// event name logged with the tap.
		/// </summary>
		public IMvxAsyncCommand SubmitCommand => new AnalyticsAsyncCommand(AnalyticsService, "claim_submitted_tapped",
			Submit);

		public IMvxAsyncCommand ShowUpdateEmailAddressCommand =>
		new AnalyticsAsyncCommand(AnalyticsService, "user_updates_email",
			ShowUpdateEmailAddress);

		public IMvxCommand<bool?> ChangeSendEmailCommand =>
		new MvxCommand<bool?>(ChangeSendEmail);

		public IMvxCommand<bool?> AcceptTermsCommand =>
		new MvxCommand<bool?>(AcceptTerms);


		public IMvxAsyncCommand ShowSuccessCommand =>
		new AnalyticsAsyncCommand(AnalyticsService, "claim_submitted_complete",
			ShowSuccess);

		public IMvxAsyncCommand AnotherClaimCommand =>
		new AnalyticsAsyncCommand(AnalyticsService, "make_another_claim_tapped",
			AnotherClaim);

		private void ChangeSendEmail(bool? send)
		{
			// A null argument toggles the current value, so from false with null SendEmail becomes
			// true; a concrete value is applied as given.
			SendEmail = send ?? !SendEmail;
		}

		private void AcceptTerms(bool? accept)
		{
			HasAcceptedTerms = accept ?? !HasAcceptedTerms;
		}

		public override void Prepare(ClaimAddPhoto parameter)
		{
			Model = parameter;
		}

		public override async Task Initialize()
		{
			IsBusy = true;
			await base.Initialize();
			// The terms are loaded first, then GetData fills the member details; both go through
			// DataCall with its cancellation token.
			var html = await DataCall(DataService.GetClaimSubmissionTerms);
			TermsText = html;

			await DataCall(GetData);
		}

		private async Task GetData(System.Threading.CancellationToken cancellationToken)
		{
			var membership = await DataService.GetMembership(cancellationToken);
			Model.MembershipId = membership.MembershipId;

			// The signed-in person is matched by the id stored in user settings; if no one in
			// People matches, both names become null.
			var personId = await UserSettings.GetPersonId();
			var person = membership?.People
							?.FirstOrDefault(p => p.PersonId == personId);
			Model.GivenName = person?.GivenName;
			Model.Surname = person?.Surname;

			var emailAddresses = await DataService
				.GetEmailAddresses(cancellationToken);

			// Only the first address returned is used; an empty or null list leaves EmailAddress
			// null.
			Model.EmailAddress = emailAddresses
				?.FirstOrDefault()
				?.Email;
		}

		private bool IsValidEmail(string email)
		{
			try
			{
				var addr = new System.Net.Mail.MailAddress(email);
				// MailAddress accepts forms such as a display name followed by an address in angle
				// brackets, whose Address differs from the input, so the comparison rejects them;
				// strings that fail to parse throw and return false.
				return addr.Address == email;
			}
			catch
			{
				return false;
			}
		}

		private async Task Submit()
		{
			// Proceeds only when the terms are accepted and either no email is requested or the
			// trimmed address parses as a plain address.
			if (HasAcceptedTerms && (!SendEmail || (!string.IsNullOrEmpty(Model.EmailAddress) && IsValidEmail(Model.EmailAddress.Trim()))))
			{
				ErrorText = string.Empty;
				// When no email is requested, the address is blanked so the claim is sent without
				// one.
				if (!SendEmail)
					Model.EmailAddress = string.Empty;
				else if (string.IsNullOrWhiteSpace(Model.EmailAddress))
				{
					ErrorText = Resources.PleaseEnterAnEmailAddress;
					return;
				}

				IsSubmitLoading = true;
				// The fake path returns a fixed response after a delay, through the same success
				// and error handlers.
				if (UITestHelper.IsFakeSubmit)
				{
					await DataCall(FakeSubmit,
					  OnSuccess,
					  OnError);

				}
				else
				{
					await DataCall(async (ct) => await DataService.AddClaim(Model, ct),
					  OnSuccess,
					  OnError);
				}


				// Cleared once DataCall returns, whichever handler it ran.
				IsSubmitLoading = false;
			}
			else
			{
				// Email errors are set first, and the terms message is assigned last, so it wins
				// when both apply.
				if (SendEmail && string.IsNullOrEmpty(Model.EmailAddress))
					ErrorText = Resources.YouMustEnterAnEmail;
				else if (SendEmail && !IsValidEmail(Model.EmailAddress.Trim()))
					ErrorText = Resources.InvalidEmail;

				if (!HasAcceptedTerms)
					ErrorText = Resources.YouMustAcceptTheTermsBeforeSubmitting;
			}
		}

		private async Task OnSuccess(ClaimAddPhotoResponse response)
		{
			ClaimAddPhotoResponse = response;
			// The reference number is formatted into the resource text, and a sentence about the
			// emailed receipt is appended when ReceiptSentToMember is true.
			ReferenceText = string.Format(Resources.ClaimReferenceNumberText, response.ReferenceNumber);
			if (response.ReceiptSentToMember)
			{
				ReferenceText += " " +Resources.ACopyHasBeenSentToTheEmailAddressProvided;
			}
			// On an unknown platform the completion event is logged here; the same event name is
			// otherwise logged when ShowSuccessCommand runs.
			if (DeviceInfo.Platform == DevicePlatform.Unknown)
			{
				AnalyticsService.LogEvent("claim_submitted_complete");
			}

		}

		private async Task OnError(Exception e)
		{
			// A 413 response from the API gets the file-too-large message; every other exception
			// gets the generic retry message. Neither alert is awaited.
			if (e is ApiException apiEx &&
				apiEx.StatusCode == HttpStatusCode.RequestEntityTooLarge)
			{
				UserDialogs.AlertAsync(Resources.FileTooLargeMessage);
			}
			else
				UserDialogs.AlertAsync(Resources.IssueDuringClaimSubmissionPleaseTryAgain);
		}

		private async Task ShowUpdateEmailAddress()
		{
			// The edit screen is told not to save to the membership, so the new address only
			// changes this claim; a null result leaves the current address and error text as they
			// are.
			var emailResult = await _navigationService.Navigate<UpdateEmailAddressViewModel, UpdateEmailModel, string>(
					new UpdateEmailModel
					{
						EmailAddress = Model.EmailAddress,
						ShouldSaveToMembership = false
					});
			if (emailResult != null)
			{
				Model.EmailAddress = emailResult;
				ErrorText = string.Empty;
			}
		}

		private async Task ShowSuccess()
		{
			// The title is changed before the screens close, and bindings are notified explicitly
			// because Title reads the field.
			_title = Resources.SubmitClaim;
			await RaisePropertyChanged(nameof(Title));

			// The hint closes every open screen of the listed types, which are the earlier claim
			// screens and the claims list.
			var closeHint = new CloseViewModelsPresentationHint();

			closeHint.ViewModelTypes.Add(typeof(ClaimUpdateBenefitAccountViewModel));
			closeHint.ViewModelTypes.Add(typeof(ClaimableItemsViewModel));
			closeHint.ViewModelTypes.Add(typeof(ReferenceEntryViewModel));
			closeHint.ViewModelTypes.Add(typeof(ImagesViewModel));
			closeHint.ViewModelTypes.Add(typeof(IntroViewModel));
			closeHint.ViewModelTypes.Add(typeof(ClaimsViewModel));

			await _navigationService.ChangePresentation(closeHint);
		}

		private async Task AnotherClaim()
		{
			await _navigationService.Navigate<ImagesViewModel>();
			// This screen is closed after the images screen opens only when the platform is known.
			if (DeviceInfo.Platform != DevicePlatform.Unknown)
			{
				await _navigationService.Close(this);
			}

		}
		private async Task<ClaimAddPhotoResponse> FakeSubmit(System.Threading.CancellationToken cancellationToken)
		{
			// Waits four seconds, or less if cancelled, then returns a fixed response with the
			// receipt flag set, so the success text includes the email sentence.
			await Task.Delay(4000, cancellationToken);
			return new ClaimAddPhotoResponse
			{
				ReceiptSentToMember = true,
				ReferenceNumber = "TestReceiptNumber"
			};
		}

		protected void OnHasAcceptedTermsChanged()
		{
			// Only acceptance clears the error; withdrawing acceptance leaves any existing message
			// in place.
			if (HasAcceptedTerms)
				ErrorText = string.Empty;
		}
	}
}
