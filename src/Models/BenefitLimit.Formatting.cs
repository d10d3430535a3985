namespace Fusion.MobileHealthFund.Core.Models
{
    public partial class BenefitLimit
    {
        /// <summary>
        /// Dollar amount text without the "$", two decimals like the other amounts in the app,
        /// e.g. 380 shows "380.00".
        /// </summary>
        private static string FormatDouble(double value) => value.ToString("0.00");
    }
}
