/*
 * A WPF validation rule that accepts only a non-empty string, and exposes the same check as a
 * plain bool through IValidationRule. The parameterless constructor leaves ErrorMessage null until
 * it is set.
 */
namespace AcsCompatibilityTestTool.Wizard.ValidationRules
{
    using System;
    using System.Windows.Controls;

    using Telvonex.UI.Mvvm.Validation;

    public class NotEmptyOrNullStringValidationRule : ValidationRule, IValidationRule
    {
        public NotEmptyOrNullStringValidationRule(string message)
        {
            ErrorMessage = message;
        }

        public NotEmptyOrNullStringValidationRule()
        {
        }

        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A non-string value becomes null and fails; a string of spaces passes.
            var result = !String.IsNullOrEmpty(value as string)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, ErrorMessage);

            return result;
        }

        public bool Validate(object value)
        {
            // The culture argument does not affect the result; this just unwraps IsValid.
            return this.Validate(value, System.Globalization.CultureInfo.CurrentCulture).IsValid;
        }
    }
}
