namespace EvneNo.Ldap
{
	using System;

	/// <summary>
	/// Result item from member listing.
	/// </summary>
	public class ListMemberResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListMemberResult"/> class.
		/// </summary>
		/// <param name="id">The Object-Guid.</param>
		/// <param name="resultType">The result type.</param>
		/// <param name="path">The path.</param>
		public ListMemberResult(Guid id, ListMemberResultType resultType, string path = null)
		{
			Id = id;
			ResultType = resultType;
			// Path is set only for groups in ListMembers and is otherwise null.
			Path = path;
		}

		/// <summary>
		/// Gets the Object-Guid.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Gets the type of the result.
		/// </summary>
		public ListMemberResultType ResultType { get; private set; }

		/// <summary>
		/// Gets the path.
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is a user.
		/// </summary>
		public bool IsUser
		{
			get { return ResultType == ListMemberResultType.User; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is a computer.
		/// </summary>
		public bool IsComputer
		{
			get { return ResultType == ListMemberResultType.Computer; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is a group.
		/// </summary>
		public bool IsGroup
		{
			get { return ResultType == ListMemberResultType.Group; }
		}
	}
}
