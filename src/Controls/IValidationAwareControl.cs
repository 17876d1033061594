namespace CloudConnector.Controls
{
    /// <summary>
    /// Provides validation ability for controls
    /// </summary>
    public interface IValidationAwareControl
    {
        /// <summary>
        /// Gets or sets if the control is currently in validation error state
        /// </summary>
        bool IsValidationError { get; set; }

        /// <summary>
        /// Gets or sets the Error Message to display if validation fails.
        /// </summary>
        string ValidationErrorMessage { get; set; }

        /// <summary>
        /// Performs validation on the control
        /// </summary>
        /// <returns>true if validation succeeded, false otherwise</returns>
        bool Validate();
    }
}
