using System;
using Fusion.MobileHealthFund.Core.ViewModels.Payment;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class PaymentTests
    {
        readonly ApiStandIn _api;

        public PaymentTests(ApiStandIn api) => _api = api;

        /// <summary>
        /// These are the card fields both tests share. The expiry is always two years after today
        /// in MM/yy form, so the card never expires while the tests are kept.
        /// </summary>
        static readonly string[] Card = { "CreditCardHolderName = Sam Taylor", $"CreditCardExpiryDate = {DateTime.Today.AddYears(2):MM/yy}", "CreditCardCvv = 123" };

        [Fact]
        public void PaymentByAmountWithTheDateChangedOnTheSummaryPaysToThatDate()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Make a payment", "AmountCommand", "PaymentAmount = 200", "CalculatePaidToDateCommand");
            // CurrentPaidToDate is read through .Value, which throws if the screen has no paid-to
            // date yet.
            var paidTo = phone.Screen<PaymentAmountViewModel>().Model.CurrentPaidToDate.Value;
            Assert.True(phone.Screen<PaymentAmountViewModel>().NewPaidTo > paidTo);

            phone.Type("NextCommand").Type(Card).Type("CreditCardNumber = 4111 1111 1111 1111", "NextCommand",
                "EditNewPaidDateCommand", $"EnteredDate = {paidTo.AddMonths(3):yyyy-MM-dd}", "UpdateCommand");
            // Changing the date on the summary must move the new paid-to date to exactly three
            // months past the current one and recompute the amount. The test only requires that
            // amount to exceed the 200 first entered.
            var summary = phone.Screen<PaymentSummaryViewModel>();
            Assert.Equal(paidTo.AddMonths(3), summary.Model.NewPayToDate);
            Assert.True(summary.Amount > 200);

            phone.Type("AcceptTermsCommand", "SubmitCommand");
            Assert.True(summary.PaymentResultResponse.IsSuccess);
            // The success message must contain the chosen date in the "d MMM yyyy" form.
            Assert.Contains(paidTo.AddMonths(3).ToString("d MMM yyyy"), summary.PaymentResultResponse.Message);
        }

        [Fact]
        public void AmountAndDateLimitsAndADeclinedCard()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Make a payment", "AmountCommand", "PaymentAmount = 99999", "CalculatePaidToDateCommand");
            Assert.StartsWith("Please enter a valid amount of no more than $", phone.Screen<PaymentAmountViewModel>().PaymentAmountErrorMessage);
            // An amount with three decimal places is refused with its own message, separate from
            // the upper-limit message above.
            phone.Type("PaymentAmount = 100.123", "CalculatePaidToDateCommand", "NextCommand");
            Assert.Equal("Please enter a valid amount with no more than 2 decimal places.", phone.Screen<PaymentAmountViewModel>().PaymentAmountErrorMessage);
            var paidTo = phone.Screen<PaymentAmountViewModel>().Model.CurrentPaidToDate.Value;

            // Switches to paying by date. One day before the current paid-to date is refused,
            // three years after it is refused as invalid, and one month after it goes through.
            phone.Type("back", "DateCommand", $"EnteredDate = {paidTo.AddDays(-1):yyyy-MM-dd}");
            Assert.Equal("Please enter a date after your current paid-to date.", phone.Screen<PaymentByDateViewModel>().PaymentByDateErrorMessage);
            phone.Type($"EnteredDate = {paidTo.AddYears(3):yyyy-MM-dd}");
            Assert.Equal("Please enter a valid date.", phone.Screen<PaymentByDateViewModel>().PaymentByDateErrorMessage);

            phone.Type($"EnteredDate = {paidTo.AddMonths(1):yyyy-MM-dd}", "NextCommand").Type(Card)
                .Type("CreditCardNumber = 4000 0000 0000 0002", "NextCommand", "AcceptTermsCommand", "SubmitCommand");
            Assert.IsType<PaymentUnsuccessfulViewModel>(phone.Top);
        }
    }
}
