namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents a value with a defined range.
    /// </summary>
    /// <remarks>The Client does not currently support RangeValidators, but they are allowed in the format.</remarks>
    public class RangeValidator : Validator
    {
    }
}
