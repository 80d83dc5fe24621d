namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Base class which implements optional validation methods for settings.  Inherited classes provide validation
    /// methods that are used by the client to validate the values of the settings.  Some settings outside the
    /// client do not supply a validator. Those settings will accept raw values through no help of the client.
    /// </summary>
    /// <remarks>
    /// Used for both <see cref="RangeValidator"/> and <see cref="RegexValidator"/>.
    /// </remarks>
    public abstract class Validator
    {
        /// <summary>
        /// Gets or sets the validator for the setting.
        /// </summary>
        public string ValidationRule { get; set; }
    }
}
