/*
 * Holds a value, a failed-validation flag and its error message.
 */
namespace CloudConnector.Controls {
    public class CustomValidationArguments {
        public bool Invalid { get; set; }
        public object Value { get; set; }
        public string ErrorMessage { get; set; }
    }
}
