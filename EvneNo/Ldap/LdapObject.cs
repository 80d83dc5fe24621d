namespace EvneNo.Ldap
{
	using System;
	using System.DirectoryServices;

	/// <summary>
	/// An object from the LDAP directory.
	/// </summary>
	public class LdapObject
	{
		/// <summary>
		/// Gets or sets the Object GUID.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the path.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets the display name of the object.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the type of the object.
		/// </summary>
		public LdapObjectTypes Type { get; set; }

		/// <summary>
		/// Gets or sets the search result.
		/// </summary>
		public SearchResult Result { get; set; }
	}
}
