using System;

namespace EvneNo.ClientSettings.Core
{
	/// <summary>
	/// Flags that specify globally where the settings are stored.
	/// </summary>
	[Flags]
	public enum ContainerTypes
	{
    /// <summary>
    /// None is zero so it is the flag value when no container is set; testing HasFlag(None) is
    /// always true.
    /// </summary>
    None = 0,

		/// <summary>
		/// This container stores information for the Machine settings.  The machine settings contain information related to the machine regardless of user.
		/// Settings are only stored in this container if the user has permission to write to the HKLM hive of the registry.
		/// If not other containers will be used as defined by the options below.  UserDefault may also be used.
		/// </summary>
		System = 1 << 0,

		///<summary>
		/// This container stores information per user.
		/// </summary>
		User = 1 << 1,

		///<summary>
		/// This container stores information for the default user settings.
		/// Those settings can be retrieved from here if nothing is available in the container for the user.
		/// If UserDefault is configured to store information then all User container setting will also have the Default value populated
		/// if the Default container hasn't already been set.  
		///</summary>
		UserDefault = 1 << 2,

		/// <summary>
		/// This container will store settings in a scheduled task json file.
		/// </summary>
		[System.Xml.Serialization.XmlEnum("Task")]  // keep it compatible with old enum name
        ScheduledTask = 1 << 3,

    /// <summary>
    /// This container will store settings in a specified local file.
    /// </summary>
    LocalFile = 1 << 4,

		/// <summary>
		/// Return all container types.
		/// </summary>
		All = System | User | UserDefault | ScheduledTask | LocalFile
	}
}
