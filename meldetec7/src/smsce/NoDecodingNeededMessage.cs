/*
 * EncodedMessage subclass whose ToParts and FromParts do nothing, so its parts list stays empty
 * unless other code adds to it.
 */
using System.IO.Ports;
using System.Runtime.InteropServices;
  
namespace smsce 
{
	//NO DECODING NEEDED MESSAGE
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[ComVisible(true)]
	public class NoDecodingNeededMessage : EncodedMessage, INotInterestingMessage
	{
		protected internal NoDecodingNeededMessage(SMSCencoder Owner) : base(Owner) {}
		protected internal override void ToParts() {}
		protected internal override void FromParts() {}
	}
}
