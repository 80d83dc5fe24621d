using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.ClientSettings.Core
{
	/// <summary>
	/// The type of distributed search operation to perform.
	/// </summary>
	[DataContract(Namespace = "http://www.evneno.example")]
	public enum DistributedSearchType
	{
		/// <summary>
		/// Members are serialized by name, so renaming one breaks data exchanged with the other
		/// side.
		/// </summary>
		[EnumMember]
		None,
		[EnumMember]
		OneEndpoint,
		[EnumMember]
		LoadBalancing
	}
}
