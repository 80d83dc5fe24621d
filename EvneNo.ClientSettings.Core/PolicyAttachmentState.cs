namespace EvneNo.ClientSettings.Core
{
	/// <summary>
	/// Policy Attachment processing states.
	/// </summary>
	public enum PolicyAttachmentState
	{
    /// <summary>
    /// No NAA policy attachments in database.
    /// </summary>
    None,

    /// <summary>
    /// At least 1 NAA policy attachment in database.
    /// </summary>
    Generated,

    /// <summary>
    /// All known NAA policy attachments are ready in database.
    /// </summary>
    Ready
	}
}
