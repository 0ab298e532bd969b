using System;

namespace meldetec.SMPP
{
	/// <summary>
	/// Delete responses use smppCancelResponseReceivedEventArgs, which carries the same
	/// SequenceNumber and Status pair that this interface declares.
	/// </summary>
	public delegate void smppDeleteResponseReceivedEvent(object Sender, smppCancelResponseReceivedEventArgs e);


	/// <summary>
	/// COM clients bind to this interface by this GUID, so the GUID and the order of its members
	/// must stay fixed once clients are built against them.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("1732DAAA-83E7-48db-ABEB-CA16894BE4D4"), System.Runtime.InteropServices.ComVisible(true)]
	public interface ISmppDeleteResponseReceivedEventArgs
	{
		uint SequenceNumber
		{
			get;
		}
		System.Int32 Status
		{
			get;
		}

	}
}
