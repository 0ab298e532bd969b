/*
 * Holds one message segment's UDH, content and extended parameters. The two-argument constructor
 * sets extended parameters to an empty string rather than null, and callers outside the assembly
 * can only read these values through the properties.
 */
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace smsce 
{   
    [StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    [ComVisible(true)]
    public class MessagePart: IMessagePart
	{
		protected internal string FUDH;
		protected internal string FContent;
		protected internal string FExtendedParameters;
		
		protected internal MessagePart (string aUDH, string aContent )
		{
			FUDH = aUDH;
			FContent = aContent;
			FExtendedParameters = "";
		}
		protected internal MessagePart (string aUDH, string aContent, string aExtendedParameters)
		{
			FUDH = aUDH;
			FContent = aContent;
			FExtendedParameters = aExtendedParameters;
		}

		public string UDH { get{ return FUDH; } }
		public string Content { get{ return FContent; } }
		public string ExtendedParameters { get{ return FExtendedParameters; } }
	}
}
