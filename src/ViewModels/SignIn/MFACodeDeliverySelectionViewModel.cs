/*
 * Lets the user pick which multi-factor authenticator receives a sign-in security code, then asks
 * the server to send it. Prepare takes an MfaHelper from the previous screen and keeps its token,
 * authenticators and navigation data, and Initialize builds the description text from them. The
 * next command copies the selected authenticator into that shared helper, sends an
 * MfaChallengeRequest through DataCall, and on success navigates to MFACodeEntryViewModel with a
 * new helper that adds the returned OobCode. Failures are turned into ErrorText, and cancelling
 * closes this screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Fingerprint.Abstractions;
using Refit;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
	[AllowAnonymousAccess]
    public class MFACodeDeliverySelectionViewModel : BaseViewModel<MfaHelper>
    {
		#region Members

	    readonly IMvxNavigationService _navigationService;
	    readonly IAnalyticsService _analyticsService;
	    MfaHelper _mfaHelper; 
	    ViewModelNavigationParameters _viewModelNavigationParameters;
	    AuthenticationType _authenticationType;

		#endregion

        #region Constructor

	    public MFACodeDeliverySelectionViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor) 
	    {
			_navigationService = bvmConstructor.NavigationService;
			_analyticsService = bvmConstructor.AnalyticsService;
	    }

	    #endregion

		#region Overrrides
		
		/// <summary>
		/// Each time the view appears, the presenter is asked to close any SignInViewModel still on
		/// the stack.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();

			var closeViewModelsPresentationHint = new CloseViewModelsPresentationHint();
			closeViewModelsPresentationHint.ViewModelTypes.Add(typeof(SignInViewModel));
			_navigationService.ChangePresentation(closeViewModelsPresentationHint);
        }	

		public override string Subtitle => Resources.SecurityCode;
        public override string ScreenName => "mfa_code_delivery_selection";

		#endregion

		#region Properties	    

		string _youCanReceiveMfaCodeDescription;
		public string YouCanReceiveMfaCodeDescription
		{
			get { return _youCanReceiveMfaCodeDescription; }
			private set
			{
				if (string.Equals(_youCanReceiveMfaCodeDescription, value, StringComparison.Ordinal))
					return;
				_youCanReceiveMfaCodeDescription = value;
				RaisePropertyChanged(() => YouCanReceiveMfaCodeDescription);
			}
		}

		IList<MfaAuthenticator> _availableMfaAuthenticators;
		public IList<MfaAuthenticator> AvailableMfaAuthenticators
		{
			get { return _availableMfaAuthenticators; }
			private set
			{
				if (Equals(_availableMfaAuthenticators, value))
					return;
				_availableMfaAuthenticators = value;
				RaisePropertyChanged(() => AvailableMfaAuthenticators);
			}
		}

		MfaAuthenticator _selectedMfaAuth;
		public MfaAuthenticator SelectedMfaAuth
		{
			get { return _selectedMfaAuth; }
			set
			{
				if (Equals(_selectedMfaAuth, value))
					return;
				_selectedMfaAuth = value;
				RaisePropertyChanged(() => SelectedMfaAuth);
			}
		}

		#endregion

        #region Public Methods

		/// <summary>
		/// Runs before Initialize, which reads _mfaHelper, so the helper must be set here first.
		/// </summary>
		public override void Prepare(MfaHelper parameter)
		{
			_mfaHelper = parameter;
			_viewModelNavigationParameters = _mfaHelper.ViewModelNavigationParameters;
			_authenticationType = _mfaHelper.AuthenticationType;
			AvailableMfaAuthenticators = _mfaHelper.AvailableMfaAuthenticators;

			// With exactly one authenticator it is preselected, so the next command can run
			// without the user choosing; with two or more, SelectedMfaAuth stays null until the
			// view sets it.
			if (AvailableMfaAuthenticators.Count == 1)
				SelectedMfaAuth = AvailableMfaAuthenticators.First();
		}

		public async override Task Initialize()
		{
			await base.Initialize();

			// The first authenticator whose OobChannel is "sms" supplies the phone part, and the
			// first with any other channel supplies the email part; if either is missing, the
			// null-conditional gives null and string.Format renders it as empty text.
			var smsAuth = _mfaHelper.AvailableMfaAuthenticators.FirstOrDefault(p => p.OobChannel.Equals("sms"));
			var emailAuth = _mfaHelper.AvailableMfaAuthenticators.FirstOrDefault(p => !p.OobChannel.Equals("sms"));
			var smsNameLastThree = smsAuth?.Name.GetLast(3);
			var emailName = emailAuth?.Name;

			YouCanReceiveMfaCodeDescription = string.Format(Resources.YouCanReceiveMfaCodeDescription, smsNameLastThree, emailName);
		}

        #endregion

        #region Commands

		/// <summary>
		/// Expression-bodied, so each read of the property builds a new command instance.
		/// </summary>
		public IMvxAsyncCommand NextCommand =>  new MvxAsyncCommand(GotoMfaCodeEntryScreen);
		public IMvxAsyncCommand CancelInWebCommand =>  new MvxAsyncCommand(CancelInWeb);

        #endregion

        #region Private Methods

        async Task GotoMfaCodeEntryScreen()
		{
			// With nothing selected the command does nothing and no request is sent.
			if (SelectedMfaAuth == null)
				return;

			// These fields must be written before RequestCode, which builds its request from the
			// helper rather than from SelectedMfaAuth.
			_mfaHelper.MfaAuthenticator_AuthenticatorType = SelectedMfaAuth.AuthenticatorType;
			_mfaHelper.MfaAuthenticator_Id = SelectedMfaAuth.Id;
			_mfaHelper.MfaAuthenticator_Name = SelectedMfaAuth.Name;
			_mfaHelper.MfaAuthenticator_OobChannel = SelectedMfaAuth.OobChannel;

			await RequestCode();
		}

		async Task RequestCode()
		{
			var request = new MfaChallengeRequest
			{
				AuthenticatorId = _mfaHelper.MfaAuthenticator_Id,
				ChallengeType = _mfaHelper.MfaAuthenticator_AuthenticatorType,
				MfaToken = _mfaHelper.MfaToken
			};

			await DataCall(ct => DataService.MfaChallenge(request, ct), OnMFAChallengeSuccess, OnMFAError);
		}

		async Task OnMFAChallengeSuccess(MfaChallengeResponse response)
		{
			// A fresh helper carries forward only the listed fields plus the server's OobCode; the
			// authenticator list is not passed on.
			var mfaHelper = new MfaHelper()
			{
				Username = _mfaHelper.Username,
				MfaAuthenticator_AuthenticatorType = _mfaHelper.MfaAuthenticator_AuthenticatorType,
				MfaAuthenticator_Id = _mfaHelper.MfaAuthenticator_Id,
				MfaAuthenticator_Name = _mfaHelper.MfaAuthenticator_Name,
				MfaAuthenticator_OobChannel = _mfaHelper.MfaAuthenticator_OobChannel,
				MfaToken = _mfaHelper.MfaToken,
				OobCode = response.OobCode,
				ViewModelNavigationParameters = _viewModelNavigationParameters,
				AuthenticationType = _authenticationType
			};

			await _navigationService.Navigate<MFACodeEntryViewModel, MfaHelper>(mfaHelper);
		}
		
		async Task OnMFAError(Exception e)
		{
			// Busy state is cleared whatever the error; an exception that is not an ApiException
			// leaves ErrorText unchanged.
			IsBusy = false;

			var apiException = e as ApiException;
			if (apiException != null)
			{
				var statusCode = apiException.StatusCode;
                // For example, a 400 with a body shows the server's message, or
                // UnknownErrorMessage if none can be read; a 503, or a 4xx with no content, shows
                // ErrorSigningIn.
                if (statusCode < System.Net.HttpStatusCode.InternalServerError && apiException.HasContent)
				{
					var apiError = GetApiErrorMessage(apiException);
					if (string.IsNullOrWhiteSpace(apiError))
						ErrorText = Resources.UnknownErrorMessage;
					else
						ErrorText = apiError;
				}
				else
					ErrorText = Resources.ErrorSigningIn;
			}

			// Awaiting a completed task gives this async method an await without changing its
			// result.
			await Task.CompletedTask;
		}

		async Task CancelInWeb()
		{
			// Closes only this view model, leaving the user on whatever screen lies beneath it.
			await _navigationService.Close(this);
		}


		#endregion
    }
}
