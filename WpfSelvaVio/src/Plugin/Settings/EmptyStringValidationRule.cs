/*
 * Checks bound text for WPF: a failing value gets a fixed message, and any other value gets the
 * shared valid result.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Plugin.Settings
{
    /// <summary>
    /// Rejects an empty or blank text.
    /// </summary>
    public class EmptyStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that isn't a string becomes null through as, so it fails just like blank
            // text.
            return string.IsNullOrWhiteSpace(value as string)
                ? new ValidationResult(false, "The value cannot be empty.")
                : ValidationResult.ValidResult;
        }
    }
}
