namespace EvneNo.Security
{
	using System;
	using System.DirectoryServices;
	using EvneNo.Ldap;

	/// <summary>
	/// Holds a <see cref="DirectoryEntry"/> and keeps the impersonation context for the lifetime of this instance.
	/// </summary>
	public sealed class DirectoryEntryHolder : ImpersonatedContext<DirectoryEntry>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryEntryHolder"/> class.
		/// </summary>
		/// <param name="creator">The creator.</param>
		public DirectoryEntryHolder(Func<DirectoryEntry> creator) : base(creator)
		{
		}
	}
}
