using System.Globalization;
using System.Text.RegularExpressions;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class handles password validation in the app.
    /// </summary>
    public class PasswordHelper
    {
        /// <summary>
        /// Each Must call appends a zero-width lookahead after the start anchor, so constraints
        /// only accumulate on an instance; repeating one is harmless.
        /// </summary>
        private string _passwordRegex = "^";

        /// <summary>
        /// Doubled braces are string.Format escapes: with 7 this gives ".{7,20}$", so the upper
        /// limit is always 20.
        /// </summary>
        private const string LengthConstraint = ".{{{0},{1}}}$";

        private const string OneLowerCaseConstraint = "(?=.*?[a-z])";

        private const string OneUpperCaseConstraint = "(?=.*?[A-Z])";

        private const string OneNumericConstraint = "(?=.*?[0-9])";

        private const string OneSpecialCharacterConstraint = "(?=.*?[#?!@$%^&*-])";

        /// <summary>
        /// Minimum character length the password must have.
        /// </summary>
        public int MinimumCharacters { get; private set; }

        /// <summary>
        /// Parameter to set minimum number of characters the password must have.
        /// </summary>
        /// <param name="min">The number of min characters.</param>
        public PasswordHelper MustHaveLength(int min)
        {
            MinimumCharacters = min;

            return this;
        }

        /// <summary>
        /// The password must also include among other things a lowercase letter i.e 'pizza'
        /// </summary>
        public PasswordHelper MustHaveAtAtLeastOneLowerCase()
        {
            _passwordRegex = _passwordRegex + OneLowerCaseConstraint;

            return this;
        }

        /// <summary>
        /// The password must also include among other things a uppercase letter i.e 'PIZZA'
        /// </summary>
        public PasswordHelper MustHaveAtAtLeastOneUpperCase()
        {
            _passwordRegex = _passwordRegex + OneUpperCaseConstraint;

            return this;
        }

        /// <summary>
        /// The password must also include among other things an numeric 'PIZZA10'
        /// </summary>
        public PasswordHelper MustHaveAtAtLeastOneNumberic()
        {
            _passwordRegex = _passwordRegex + OneNumericConstraint;

            return this;
        }

        /// <summary>
        /// The password must also include among other things a special character '#?!@$%^&amp;*-'
        /// </summary>
        public PasswordHelper MustHaveAtAtLeastOneSpecialCharacter()
        {
            _passwordRegex = _passwordRegex + OneSpecialCharacterConstraint;

            return this;
        }

        /// <summary>
        /// To perform a regex password and match password string requirements.
        /// </summary>
        /// <param name="password">The password string to be validated.</param>
        /// <returns>True if the password passes the regex otherwise false.</returns>
        public bool Validate(string password)
        {
            string regexToCheckWith;

            // A non-blank configured PasswordRegex replaces everything set on this instance,
            // including the minimum length.
            if (!string.IsNullOrWhiteSpace(FundConfiguration.Authentication?.PasswordRegex))
            {
                regexToCheckWith = FundConfiguration.Authentication.PasswordRegex;
            }
            else
            {
                regexToCheckWith = _passwordRegex;

                // With no positive minimum the pattern has no end anchor, so length is unchecked;
                // with no constraints either, "^" matches any string, even empty.
                if (MinimumCharacters > 0)
                {
                    regexToCheckWith += string.Format(CultureInfo.InvariantCulture, LengthConstraint, MinimumCharacters, 20);
                }
            }
            
            // Example: length 7 plus lower case and number gives
            // "^(?=.*?[a-z])(?=.*?[0-9]).{7,20}$"; "pizza10" passes, "pizza1" fails. A null
            // password throws.
            var match = Regex.Match(password, regexToCheckWith, RegexOptions.None, System.TimeSpan.FromSeconds(2));

            return match.Success;
        }
    }
}
