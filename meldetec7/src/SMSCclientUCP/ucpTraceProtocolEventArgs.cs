using System;

namespace meldetec.UCP
{
	public delegate void ucpTraceProtocolEvent(System.Object Sender, ucpTraceProtocolCallbackArgs e);

	/// <summary>
	/// The fixed GUID gives COM clients a stable interface identity. Every member is read-only.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("1D3ADD87-6A34-4f46-ABDA-12ED83BCBEFB"), System.Runtime.InteropServices.ComVisible(true)]
	public interface IUcpTraceProtocolEventArgs
	{
		string FromAddress
		{
			get;
		}
		string ToAddress
		{
			get;
		}
		int Operation
		{
			get;
		}
		int OperationType
		{
			get;
		}
		string PDU
		{
			get;
		}

	}
}
