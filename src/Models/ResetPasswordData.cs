using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Carried through the reset-password screens: who is resetting, the ways a code can be sent,
    /// the one chosen and the status of the last code entered. It is also the navigation
    /// parameters to return to once done, so the screen a deep link asked for can still open.
    /// </summary>
    public class ResetPasswordData : ViewModelNavigationParameters
    {
        public string Username { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public IList<Communication> Communications { get; set; }
        public Communication SelectedCommunication { get; set; }
        public ResetPasswordCodeStatus? CodeStatus { get; set; }
    }
}
