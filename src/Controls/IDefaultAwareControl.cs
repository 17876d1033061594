using System;

namespace CloudConnector.Controls
{
    /// <summary>
    /// IDefaultAwareControl
    /// </summary>
    public interface IDefaultAwareControl
    {
        /// <summary>
        /// Gets if the value of the control is Default
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Raises when the IsDefault property changed from true to false
        /// </summary>
        event EventHandler ChangedFromDefault;

        /// <summary>
        /// Raises when the IsDefault property changed from false to true
        /// </summary>
        event EventHandler ChangedToDefault;

        /// <summary>
        /// Sets the current value to be the default value
        /// </summary>
        void SetCurrentToDefault();

        /// <summary>
        /// Resets the value to the default value
        /// </summary>
        void ResetDefaultValue();
    }
}
