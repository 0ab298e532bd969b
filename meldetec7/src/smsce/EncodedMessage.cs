/*
 * Base for messages owned by an SMSCencoder. Subclasses implement ToParts and FromParts to convert
 * between their own state and the FParts list of MessagePart objects, and GetMessageParts returns
 * a new array copied from that list.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace smsce 
{
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public abstract class EncodedMessage
	{
		protected SMSCencoder FOwner;
		
		protected internal abstract void ToParts();
		protected internal abstract void FromParts();
		protected internal List<MessagePart> FParts;
		
		protected internal EncodedMessage(SMSCencoder Owner)
		{
			FOwner = Owner;
			FParts = new List<MessagePart>();
		}
		private string ToHexString (byte[] val, int len)
		{
			string hex = "";
			if (val != null)
			{
				byte b;
				for( int i = 0; i < len && i < val.Length; i++)
				{
					b = val[i];
					hex += b.ToString("x2");
				}
			}
			return hex;
		}
		protected MessagePart[] GetMessageParts() { return FParts.ToArray(); }
		protected string HexDump(byte[] buffer)
		{
			return HexDump(buffer, -1);
		}
		protected string HexDump(byte[] buffer , int len)
		{
			// A null buffer gives null and a length of 0 gives an empty string. A negative or
			// too-large length means the whole buffer, so {0x0A, 0xFF} with -1 gives "0aff".
			if (buffer == null) return null;
			if (len == 0) return "";
			if (len < 0 || len > buffer.Length) len = buffer.Length;
			return ToHexString(buffer, len);
		}	
	}
}
