using System;

namespace meldetec.SMPP
{
	/// <summary>
	/// With ClassInterfaceType.None, COM clients see only ISmppTraceProtocolEventArgs, so members
	/// added here must also be declared there. Keep the GUID fixed for registered clients.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("571129ED-7B3A-4d37-A32C-07AD13C5FD7E"), System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class smppTraceProtocolEventArgs : System.EventArgs, ISmppTraceProtocolEventArgs
	{
		private string _fromAddress;
		private string _toAddress;
		private uint _commandID;
		private uint _sequenceNumber;
		private string _pdu;

		/// <summary>
		/// Values are stored unchecked, so null addresses or PDU text reach handlers as null.
		/// </summary>
		public smppTraceProtocolEventArgs(string aFromAddress, string aToAddress, uint aCommandID, uint aSequenceNumber, string aPDU)
		{
			this._fromAddress = aFromAddress;
			this._toAddress = aToAddress;
			this._commandID = aCommandID;
			this._sequenceNumber = aSequenceNumber;
			this._pdu = aPDU;
		}

		public string FromAddress
		{
			get
			{
				return this._fromAddress;
			}
		}

		public string ToAddress
		{
			get
			{
				return this._toAddress;
			}
		}

		public uint CommandID
		{
			get
			{
				return this._commandID;
			}
		}

		public uint SequenceNumber
		{
			get
			{
				return this._sequenceNumber;
			}
		}

		public string PDU
		{
			get
			{
				return this._pdu;
			}
		}
	}

	public delegate void smppTraceProtocolEvent(object Sender, smppTraceProtocolEventArgs e);


	/// <summary>
	/// COM binds by this GUID and by member order, so add new members at the end instead of
	/// reordering or removing.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("B0076E5C-34A2-4338-ACDE-C253A086D402"), System.Runtime.InteropServices.ComVisible(true)]
	public interface ISmppTraceProtocolEventArgs
	{
		string FromAddress
		{
			get;
		}
		string ToAddress
		{
			get;
		}
		uint CommandID
		{
			get;
		}
		uint SequenceNumber
		{
			get;
		}
		string PDU
		{
			get;
		}

	}
}
