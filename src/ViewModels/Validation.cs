using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Checks the values that view models take, and records an error on the view model's property for a value
    /// that fails.
    /// </summary>
    public static class Validation
    {
        // The basic character set of GSM 03.38, which SMS messages are written in.
        private const string GSM7BitCharacters =
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        /// <summary>
        /// Checks that a text is no longer than <paramref name="maxLength"/>, and not empty unless allowed.
        /// </summary>
        public static bool ValidateStringLength(ViewModelBase viewModel, string propertyName, string value,
            string localisedName, int maxLength, bool allowEmpty)
        {
            // A null text counts as empty, so it fails unless empty is allowed.
            value = value ?? string.Empty;
            if (value.Length == 0 && !allowEmpty)
            {
                return Fail(viewModel, propertyName, localisedName, Resources.String_ValidationError_CannotBeEmpty);
            }
            if (value.Length > maxLength)
            {
                return Fail(viewModel, propertyName, localisedName, Resources.String_ValidationError_StringTooLong);
            }
            return true;
        }

        /// <summary>
        /// Checks that a text is an absolute URL with a host; an empty text, or one without a host, passes only where
        /// empty is allowed.
        /// </summary>
        public static bool ValidateURL(ViewModelBase viewModel, string propertyName, string localisedName, string url,
            bool allowEmpty)
        {
            System.Uri uri;
            if (string.IsNullOrEmpty(url) && allowEmpty)
            {
                return true;
            }
            if (System.Uri.TryCreate(url, System.UriKind.Absolute, out uri) && (uri.Host.Length > 0 || allowEmpty))
            {
                return true;
            }
            return Fail(viewModel, propertyName, localisedName, Resources.String_ValidationError_InvalidURL);
        }

        /// <summary>
        /// Checks that a text is a phone number: digits, with an optional leading '+', no longer than
        /// <paramref name="maxLength"/>, and not empty unless allowed.
        /// </summary>
        public static bool ValidatePhoneNumber(ViewModelBase viewModel, string propertyName, string number, int maxLength,
            bool allowEmpty)
        {
            number = number ?? string.Empty;
            // The length is checked first, so a number that is too long or wrongly empty records
            // only that error.
            if (!ValidateStringLength(viewModel, propertyName, number, Resources.String_LoggerInformation_PhoneNumber, maxLength, allowEmpty))
            {
                return false;
            }
            // Only one leading '+' is stripped, so "+" alone leaves no digits and "++1" keeps a
            // '+'; both then fail.
            string digits = number.StartsWith("+") ? number.Substring(1) : number;
            // An empty number reaches here only when empty is allowed, and passes. char.IsDigit
            // accepts any Unicode decimal digit, not only 0 to 9.
            if (number.Length > 0 && (digits.Length == 0 || !digits.All(char.IsDigit)))
            {
                // This message is recorded without the field name in front, unlike those made by
                // Fail.
                viewModel.AddError(propertyName, Resources.String_ValidationError_InvalidPhoneNumber);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records that the value chosen for a property is not one of those allowed.
        /// </summary>
        public static void SetInvalidSelectionError(ViewModelBase viewModel, string propertyName, string localisedName)
        {
            Fail(viewModel, propertyName, localisedName, Resources.String_ValidationError_InvalidSelection);
        }

        /// <summary>
        /// Records that a property's text holds characters that it may not.
        /// </summary>
        public static void SetInvalidCharacterError(ViewModelBase viewModel, string propertyName,
            IEnumerable<char> invalidCharacters, string localisedName)
        {
            // Each bad character is listed once, in the order first found, separated by spaces;
            // "€€[" lists "€ [".
            Fail(viewModel, propertyName, localisedName, string.Format("{0} ({1})",
                Resources.String_ValidationError_InvalidCharactersFound, string.Join(" ", invalidCharacters.Distinct())));
        }

        /// <summary>
        /// Checks that a text can be sent in an SMS message: every character in the GSM 7 bit alphabet.
        /// </summary>
        public static bool ValidateGSM7Bit(ViewModelBase viewModel, string propertyName, string localisedName, string value)
        {
            // A null text counts as empty and passes. Characters outside the basic set, such as
            // '[' or '€', are rejected. A character outside the Basic Multilingual Plane is
            // checked as two separate halves, and both are rejected.
            char[] invalid = (value ?? string.Empty).Where(c => GSM7BitCharacters.IndexOf(c) < 0).ToArray();
            if (invalid.Length > 0)
            {
                SetInvalidCharacterError(viewModel, propertyName, invalid, localisedName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records "name: message" on the property and always returns false, so a check can return
        /// its result directly.
        /// </summary>
        private static bool Fail(ViewModelBase viewModel, string propertyName, string localisedName, string message)
        {
            viewModel.AddError(propertyName, string.Format("{0}: {1}", localisedName, message));
            return false;
        }
    }
}
