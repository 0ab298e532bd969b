namespace EventLog {
	/// <summary>
	/// Marks whether a logged event was sent by the client or received by it.
	/// </summary>
	internal enum TEventDirection
	{
		edOutgoing,
		edIncoming
	}
}
