namespace EvneNo.Ldap
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Information about a path.
	/// </summary>
	public class UserPathInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UserPathInfo"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="path">The path parts.</param>
		public UserPathInfo(string name, List<string> path)
		{
			Name = name;
			Path = path;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the path parts.
		/// </summary>
		public List<string> Path { get; set; }

		/// <summary>
		/// Gets or sets the group identifier (object guid of the group).
		/// </summary>
		public Nullable<Guid> GroupId { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is group.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is group; otherwise, <c>false</c>.
		/// </value>
		public bool IsGroup { get { return GroupId != null; } }
	}
}
