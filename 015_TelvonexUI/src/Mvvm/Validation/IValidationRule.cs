namespace Telvonex.UI.Mvvm.Validation
{
    /// <summary>
    /// A rule a property value of a view model must follow.
    /// </summary>
    public interface IValidationRule
    {
        /// <summary>
        /// The error shown on the property when its value breaks the rule.
        /// </summary>
        string ErrorMessage { get; }

        bool Validate(object value);
    }
}
