using System.Text.RegularExpressions;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Regex validator for a setting.
    /// </summary>
    public class RegexValidator : Validator
    {
        /// <summary>
        /// Gets or sets the regex options.
        /// </summary>
        public RegexOptions RegexOptions { get; set; }
    }
}
