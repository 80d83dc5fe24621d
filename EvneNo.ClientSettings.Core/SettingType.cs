using System.Diagnostics.CodeAnalysis;

namespace EvneNo.ClientSettings.Core
{
	/// <summary>
	/// An enumeration of the type of a setting.
	/// </summary>
	public enum SettingType
	{
    /// <summary>
    /// Invalid is zero, so an uninitialized SettingType reads as Invalid rather than a real type.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Invalid")]
    Invalid,

		/// <summary>
		/// Bool
		/// </summary>
		Bit,
    
		/// <summary>
		/// String
		/// </summary>
		String,

		/// <summary>
		/// Int
		/// </summary>
		Integer,

		/// <summary>
		/// Binary collection
		/// </summary>
		Binary
	}
}
