using System.Text.RegularExpressions;

namespace WelveraUtils.Validation
{
    public static class Validator
    {
        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// An address of the form name@domain.tld, with no spaces.
        /// </summary>
        public static bool EmailIsValid(string email)
        {
            return email != null && emailPattern.IsMatch(email);
        }
    }
}
