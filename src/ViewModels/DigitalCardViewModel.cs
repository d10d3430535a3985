/*
 * Loads the member's digital card and turns it into screen state: whether to offer a card request,
 * NFC support and on/off state, and, for an active card, the current person, product and
 * membership joined into a DigitalCardControl, plus platform-specific FAQs. Initialize sends the
 * card fetch through DataCall, which hands the result to OnDigitalCardSuccess or the failure to
 * OnDigitalCardError. A Forbidden response leaves this screen for person verification instead.
 * While the view is showing, the digital card service is given a card-number source and a
 * tap-completed callback, and the card-number source is cleared when the view disappears. Inside
 * the success handler, NfcEnabled must be set before the action texts and the control are built,
 * because both read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Refit;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class DigitalCardViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDigitalCardService _digitalCardService;
        private DigitalCard _digitalCard;
        private DigitalCardControl _digitalCardControl;
        private IList<DigitalCardFaq> _digitalCardFaq;
        private DigitalCardPeople _selectedPerson;
        private int _membershipId;
        private Product _product;
        private string _cardImage;
        private string _cardStatusImage;
        private bool _showCardStatusImage;
        private bool _nfcSupported;
        private bool _nfcEnabled;
        private bool _nfcMessageVisible;
        private bool _requestCard;
        private string _activeCardActionTitle;
        private string _activeCardActionDescription;

        public DigitalCardViewModel(IBvmConstructor bvmConstructor, IDigitalCardService digitalCardService) : base(
            bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            _digitalCardService = digitalCardService;

            // CardImage starts with a fixed background file name before any data loads.
            CardImage = "display_digital_card_background.png";
        }

        public override string Title => Resources.DigitalCard;
        public override string Subtitle => Resources.TapAndClaim;
        public override string ScreenName => "digital_card";

        public DigitalCard DigitalCard
        {
            get => _digitalCard;
            set
            {
                if (Equals(_digitalCard, value))
                {
                    return;
                }

                _digitalCard = value;
                // Both platform flags are computed from DigitalCard, so they are raised here.
                // Without these raises, bindings would keep stale values after the card changes.
                RaisePropertyChanged(() => ShowAndroidActiveActions);
                RaisePropertyChanged(() => ShowiOSActiveActions);
                RaisePropertyChanged(() => DigitalCard);
            }
        }

        public DigitalCardControl DigitalCardControl
        {
            get => _digitalCardControl;
            set
            {
                if (Equals(_digitalCardControl, value))
                {
                    return;
                }

                _digitalCardControl = value;
                RaisePropertyChanged(() => DigitalCardControl);
            }
        }
        
        public IList<DigitalCardFaq> DigitalCardFaq
        {
            get => _digitalCardFaq;
            set
            {
                if (Equals(_digitalCardFaq, value))
                {
                    return;
                }

                _digitalCardFaq = value;
                RaisePropertyChanged(() => DigitalCardFaq);
            }
        }

        public DigitalCardPeople SelectedPerson
        {
            get => _selectedPerson;
            set
            {
                if (Equals(_selectedPerson, value))
                {
                    return;
                }

                _selectedPerson = value;
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public int MembershipId
        {
            get => _membershipId;
            set
            {
                if (_membershipId == value)
                {
                    return;
                }

                _membershipId = value;
                RaisePropertyChanged(() => MembershipId);
            }
        }

        public Product Product
        {
            get => _product;
            private set
            {
                if (Equals(_product, value))
                {
                    return;
                }

                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public string CardImage
        {
            get => _cardImage;
            set
            {
                if (string.Equals(_cardImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardImage = value;
                RaisePropertyChanged(() => CardImage);
            }
        }

        public string CardStatusImage
        {
            get => _cardStatusImage;
            set
            {
                if (string.Equals(_cardStatusImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardStatusImage = value;
                RaisePropertyChanged(() => CardStatusImage);
            }
        }

        public bool ShowCardStatusImage
        {
            get => _showCardStatusImage;
            set
            {
                if (_showCardStatusImage == value)
                {
                    return;
                }

                _showCardStatusImage = value;
                RaisePropertyChanged(() => ShowCardStatusImage);
            }
        }

        public bool NfcSupported
        {
            get => _nfcSupported;
            private set
            {
                if (_nfcSupported == value)
                {
                    return;
                }

                _nfcSupported = value;
                RaisePropertyChanged(() => NfcSupported);
            }
        }

        public bool NfcEnabled
        {
            get => _nfcEnabled;
            private set
            {
                if (_nfcEnabled == value)
                {
                    return;
                }

                _nfcEnabled = value;
                // CanUseCardToClaim is derived from NfcEnabled, so it is raised together with it.
                RaisePropertyChanged(() => CanUseCardToClaim);
                RaisePropertyChanged(() => NfcEnabled);
            }
        }

        public bool NfcMessageVisible
        {
            get => _nfcMessageVisible;
            set
            {
                if (_nfcMessageVisible == value)
                {
                    return;
                }

                _nfcMessageVisible = value;
                RaisePropertyChanged(() => NfcMessageVisible);
            }
        }

        public bool RequestCard
        {
            get => _requestCard;
            set
            {
                if (_requestCard == value)
                {
                    return;
                }

                _requestCard = value;
                RaisePropertyChanged(() => RequestCard);
            }
        }

        public bool IsAndroid => DeviceInfo.Platform == DevicePlatform.Android;
        public bool IsIos => DeviceInfo.Platform == DevicePlatform.iOS;

        /// <summary>
        /// True only on Android with a non-null, active card; for example, an inactive card on
        /// Android gives false.
        /// </summary>
        public bool ShowAndroidActiveActions =>
            DeviceInfo.Platform == DevicePlatform.Android && DigitalCard != null && DigitalCard.IsActive;

        public bool ShowiOSActiveActions =>
            DeviceInfo.Platform == DevicePlatform.iOS && DigitalCard != null && DigitalCard.IsActive;

        public string ActiveCardActionTitle
        {
            get => _activeCardActionTitle;
            set
            {
                if (string.Equals(_activeCardActionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activeCardActionTitle = value;
                RaisePropertyChanged(() => ActiveCardActionTitle);
            }
        }

        public string ActiveCardActionDescription
        {
            get => _activeCardActionDescription;
            set
            {
                if (string.Equals(_activeCardActionDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activeCardActionDescription = value;
                RaisePropertyChanged(() => ActiveCardActionDescription);
            }
        }

        /// <summary>
        /// Needs NFC on and no suspension; for example, NFC on with a suspended membership gives
        /// false.
        /// </summary>
        public bool CanUseCardToClaim => NfcEnabled && !IsMembershipSuspended;

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public IMvxCommand OpenSettingsCommand => new MvxCommand(OpenSettings);

        /// <summary>
        /// Pairs PlaceOrder with the analytics event name member_tapped_place_order.
        /// </summary>
        public IMvxAsyncCommand PlaceOrderCommand => new AnalyticsAsyncCommand(AnalyticsService,
            "member_tapped_place_order", PlaceOrder);


        void OpenSettings()
        {
            _digitalCardService.OpenNfcSettings();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Both handlers are passed to DataCall, so a failed fetch goes to OnDigitalCardError
            // rather than the success path.
            await DataCall(DataService.GetDigitalCard, OnDigitalCardSuccess, OnDigitalCardError);
        }

        async Task PlaceOrder()
        {
            int personId = await UserSettings.GetPersonId();
            // The order covers only the signed-in person: a one-element list holding their person
            // id.
            await DataCall(ct => DataService.RequestCards(new List<int> { personId }, ct), OnOrderSuccess);
        }

        /// <summary>
        /// The responses are not inspected; any successful call navigates to the request-success
        /// screen.
        /// </summary>
        async Task OnOrderSuccess(IList<RequestCardResponse> responses)
        {
            await _navigationService.Navigate<ViewModels.Membership.RequestCardSuccessViewModel>();
        }

        async Task OnDigitalCardSuccess(DigitalCard digitalCard)
        {
            DigitalCard = digitalCard;
            // A request is offered when no card came back or the card is LostOrStolen; for
            // example, a LostOrStolen card gives RequestCard = true.
            RequestCard = (DigitalCard == null) || (DigitalCard.StatusEnum == DigitalCardStatus.LostOrStolen);
            NfcSupported = _digitalCardService.DeviceSupported();

            // On a device without NFC support, any returned card is replaced by a NoCard
            // placeholder. The status-image logic below then shows the image. RequestCard keeps
            // the value computed above.
            if (!NfcSupported)
            {
                DigitalCard = new DigitalCard
                {
                    StatusEnum = DigitalCardStatus.NoCard,
                    IsActive = false,
                    Title = Resources.NfcNotAvailableTitle,
                    Description = Resources.NfcNotAvailableDescription
                };
            }
            else if (DigitalCard != null)
            {
                // Needs both device NFC on and an active card, so NFC switched on with an inactive
                // card still gives false. SetActiveCardActions and DigitalCardControl read this
                // value, so it must be set first.
                NfcEnabled = _digitalCardService.NfcEnabled() && DigitalCard.IsActive;

                if (DigitalCard.IsActive)
                {
                    var personId = await UserSettings.GetPersonId();
                    // Matches the card's people by the stored person id. The result is null when
                    // People is null or nothing matches, which leaves PatientId and DisplyName
                    // null in the control.
                    SelectedPerson = DigitalCard.People?.FirstOrDefault(x => x.PersonId == personId);
                    if (SelectedPerson != null)
                    {
                        // Copies the membership's suspended state onto the matched person model.
                        SelectedPerson.IsSuspended = IsMembershipSuspended;
                    }
                    SetActiveCardActions();

                    MembershipId = await UserSettings.GetMembershipId();
                    // The product may come back null, hence the null-conditional ProductName
                    // below.
                    Product = await DataCall(DataService.GetProduct);

                    DigitalCardControl = new DigitalCardControl
                    {
                        ProductName = Product?.Name,
                        MembershipId = MembershipId,
                        PatientId = SelectedPerson?.PatientId,
                        DisplyName = SelectedPerson?.DisplyName,
                        IsNfcEnabled = NfcEnabled
                    };
                }
                else if (DigitalCard.StatusEnum == DigitalCardStatus.NoCard)
                {
                    RequestCard = true;
                }

                var faqType = DeviceInfo.Platform == DevicePlatform.Android ? FaqType.DigitalCardAndroid : FaqType.DigitalCardiOS;

                // FAQ type follows the running platform, for example Android devices get
                // FaqType.DigitalCardAndroid.
                DigitalCardFaq = await DataCall(ct => DataService.GetDigitalCardFaq(faqType, ct),
                    onSuccess: _ => Task.CompletedTask);

                // The FAQ call can yield null; an empty list replaces it. This runs for any
                // non-null card on a supported device, active or not.
                if (DigitalCardFaq == null)
                {
                    DigitalCardFaq = new List<DigitalCardFaq> ();
                }
            }
            else
            {
                // A null card with no error recorded counts as "no card" and gets a placeholder.
                // If OnDigitalCardError has set ErrorText, DigitalCard stays null and the null
                // check below ends the method.
                if (ErrorText is null)
                {
                    RequestCard = true;
                    DigitalCard = new DigitalCard
                    {
                        StatusEnum = DigitalCardStatus.NoCard,
                        IsActive = false,
                        Title = Resources.DigitalCardNoneTitle,
                        Description = Resources.DigitalCardNoneDescription
                    };
                }
            }

            // Reached with a null card only when the error branch left it unset.
            if (DigitalCard == null)
            {
                return;
            }

            // Shown when the card names a status image or is NoCard. Example: NoCard with an empty
            // image gives true, and the image becomes "None". Another status with an empty image
            // gives false, and CardStatusImage falls back to the Status text.
            ShowCardStatusImage = !string.IsNullOrEmpty(DigitalCard.CardStatusImage) ||
                                  DigitalCard.StatusEnum == DigitalCardStatus.NoCard;
            if (string.IsNullOrEmpty(DigitalCard.CardStatusImage) && ShowCardStatusImage)
            {
                // This writes into the card model itself, not only into view state.
                DigitalCard.CardStatusImage = "None";
            }

            CardStatusImage =
                !string.IsNullOrEmpty(DigitalCard.CardStatusImage) ? DigitalCard.CardStatusImage : DigitalCard.Status;
        }

        /// <summary>
        /// Called only for active cards, after NfcEnabled is set. When NFC is off, only the title
        /// changes, and the description keeps its previous value.
        /// </summary>
        void SetActiveCardActions()
        {
            if (NfcEnabled)
            {
                if (IsMembershipSuspended)
                {
                    ActiveCardActionTitle = Resources.Suspended;
                    ActiveCardActionDescription = Resources.DigitalCardCantUseDescription;
                }
                else
                {
                    ActiveCardActionTitle = Resources.HoldNearReader;
                    ActiveCardActionDescription = Resources.HoldYourPhoneAgainst;
                }
            }
            else
            {
                ActiveCardActionTitle = Resources.NfcNotEnabled;
            }
        }

        async Task OnDigitalCardError(Exception e)
        {
            // Forbidden opens member selection, passing this view model's type, and then closes
            // this screen. Any other failure sets a generic ErrorText, which also stops the
            // success path from showing the no-card placeholder.
            if (e is ApiException apiEx && apiEx.StatusCode == HttpStatusCode.Forbidden)
            {
                await _navigationService.Navigate<PersonVerification.PersonVerificationMemberSelectionViewModel,ViewModelNavigationParameters>(new ViewModelNavigationParameters{ ViewModelType = typeof(DigitalCardViewModel) });
                await _navigationService.Close(this);
                return;
            }

            ErrorText = Resources.UnknownErrorMessage;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The function reads DigitalCard at the moment it is called, so the service gets the
            // current card number, or null when there is no card.
            _digitalCardService.SendCardFunction(() => Task.FromResult(DigitalCard?.CardNumber));
            // After each completed exchange, the phone vibrates for 250 ms and a DigitalCardTapped
            // audit entry is sent as a background call.
            _digitalCardService.CommunicationCompletedAction(() =>
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(250));
                BackgroundDataCall(ct => DataService.AddAuditLog(new AuditLog{ EventName = "DigitalCardTapped"}, ct));
            });

        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Clearing the function means the service no longer gets card numbers from this view
            // model once it is hidden.
            _digitalCardService.SendCardFunction(null);
        }
    }
}
