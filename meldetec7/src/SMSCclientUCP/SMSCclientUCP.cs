/*
 * Exposes a UCP session as a COM-visible component that can sit on a designer surface. Each public
 * method or property hands its work to the one UcpSession object made in the constructor, and most
 * string arguments first go through ConversionHelpers.EmptyIfNull. The constructor also registers
 * private Emit methods as the session's callbacks. Each Emit method builds a fresh event-args
 * object and delivers it to every subscriber, through ISynchronizeInvoke.BeginInvoke where the
 * handler's target supports it and by a direct call otherwise. The trace callback runs handlers
 * synchronously and copies their edits back to the session through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

namespace meldetec.UCP
{
	/// <summary>
	/// Read-only data for one asynchronous submit response.
	/// EmitOnUcpSubmitResponseAsyncReceivedEvent builds a new instance for each subscriber. With
	/// ClassInterfaceType.None, COM clients read it only through
	/// IUcpSubmitResponseAsyncReceivedEventArgs.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("BB6B0011-8B24-4965-B723-CD250C512A39")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpSubmitResponseAsyncReceivedEventArgs : System.EventArgs, IUcpSubmitResponseAsyncReceivedEventArgs
	{
		private uint FTransactionNumber;
		private int FStatus;
		private string FSystemMessage;
		private DateTime FTimeStamp;

		public ucpSubmitResponseAsyncReceivedEventArgs(uint aTransactionNumber, int aStatus, string aSystemMessage, DateTime aTimeStamp)
		{
			FTransactionNumber = aTransactionNumber;
			FStatus = aStatus;
			FSystemMessage = aSystemMessage;
			FTimeStamp = aTimeStamp;
		}
		public uint TransactionNumber { get{ return FTransactionNumber; } }
		public int Status { get{ return FStatus; } }
		public string SystemMessage { get{ return FSystemMessage; } }
		public DateTime TimeStamp { get{ return FTimeStamp; } }
	}

	/// <summary>
	/// Read-only data for one query response, built per subscriber by
	/// EmitOnUcpQueryResponseReceivedEvent from the session callback's values, unchanged.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("A74A1F10-552B-4011-BD63-FF8F043A0373")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpQueryResponseReceivedEventArgs : System.EventArgs, IUcpQueryResponseReceivedEventArgs
	{
		private uint FTransactionNumber;
		private int FErrorCode;
		private string FSystemMessage;
		
		public ucpQueryResponseReceivedEventArgs (uint aTransactionNumber, int aErrorCode, string aSystemMessage)
		{
			FTransactionNumber = aTransactionNumber;
			FErrorCode = aErrorCode;
			FSystemMessage = aSystemMessage;
		}
		public uint TransactionNumber { get{ return FTransactionNumber; } }
		public int ErrorCode { get{ return FErrorCode; } }
		public string SystemMessage { get{ return FSystemMessage; } }
	}

	/// <summary>
	/// Same shape as the query-response args, but raised through OnUcpDeleteResponseReceived by
	/// EmitOnUcpDeleteResponseReceivedEvent.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("7A165F35-3F54-4023-9092-407A4AEAA3B0")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpDeleteResponseReceivedEventArgs : System.EventArgs , IUcpDeleteResponseReceivedEventArgs
	{
		private uint FTransactionNumber;
		private int FErrorCode;
		private string FSystemMessage;
	
		public ucpDeleteResponseReceivedEventArgs (uint aTransactionNumber, int aErrorCode, string aSystemMessage)
		{
			FTransactionNumber = aTransactionNumber;
			FErrorCode = aErrorCode;
			FSystemMessage = aSystemMessage;
		}
		public uint TransactionNumber { get{ return FTransactionNumber; } }
		public int ErrorCode { get{ return FErrorCode; } }
		public string SystemMessage { get{ return FSystemMessage; } }
		
	}
	
	/// <summary>
	/// Read-only status-report data with two separate timestamps, DeliveryTimeStamp and TimeStamp,
	/// both passed straight through from the session callback in constructor order.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("01C1EB15-C1A9-4024-A3B9-25D3085C85E7")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpStatusReportReceivedEventArgs : System.EventArgs, IUcpStatusReportReceivedEventArgs
	{
		private DateTime FDeliveryTimeStamp;
		private string FDestination;
		private string FOriginator;
		private int FDeliveryStatus;
		private int FReasonCode;
		private string FContent;
		private DateTime FTimeStamp;
		
		public ucpStatusReportReceivedEventArgs(DateTime aDeliveryTimeStamp, string aDestination, string aOriginator, int aDeliveryStatus, int aReasonCode, string aContent, DateTime aTimeStamp)
		{
			FDeliveryTimeStamp = aDeliveryTimeStamp;
			FDestination = aDestination;
			FOriginator = aOriginator;
			FDeliveryStatus = aDeliveryStatus;
			FReasonCode = aReasonCode;
			FContent = aContent;
			FTimeStamp = aTimeStamp;
		}
		public DateTime DeliveryTimeStamp { get{ return FDeliveryTimeStamp; } }
		public string Destination { get{ return FDestination; } }
		public string Originator  { get{ return FOriginator; } }
		public int DeliveryStatus { get{ return FDeliveryStatus; } }
		public int ReasonCode { get{ return FReasonCode; } }
		public string Content { get{ return FContent; } }
		public DateTime TimeStamp { get{ return FTimeStamp; } }
	}	

	/// <summary>
	/// Read-only data for an inbound message. Encoding holds the session's DataCoding value cast by
	/// number to EncodingEnum, so the two enums must keep matching underlying values.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("076827E9-66B8-4d2e-9C9C-5167CF5EC427")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpMessageReceivedEventArgs : System.EventArgs, IUcpMessageReceivedEventArgs
	{
		private string FDestination;
		private string FOriginator;
		private string FContent;
		private EncodingEnum FEncoding;
		private string FUserDataHeader;
		private DateTime FTimeStamp;
		
		public ucpMessageReceivedEventArgs(string aDestination, string aOriginator, string aContent, EncodingEnum aEncoding, string aUserDataHeader, DateTime aTimeStamp)
		{
			FDestination = aDestination;
			FOriginator = aOriginator;
			FContent = aContent;
			FEncoding = aEncoding;
			FUserDataHeader = aUserDataHeader;
			FTimeStamp = aTimeStamp;
		}
		public string Destination { get{ return FDestination; } }
		public string Originator { get{ return FOriginator; } }
		public string Content { get{ return FContent;} }
		public EncodingEnum Encoding { get{ return FEncoding; } }
		public string UserDataHeader { get{ return FUserDataHeader; } }
		public DateTime TimeStamp { get{ return FTimeStamp; } }
	}
	
	/// <summary>
	/// Unlike the other args classes, TransactionNumber, Operation, OperationType and PDU can be
	/// written. EmitOnUcpTraceProtocolEvent copies them back to the session after the handlers
	/// return, so a handler can change what the session goes on to use. FromAddress and ToAddress
	/// stay read-only.
	/// </summary>
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	[Guid("E3BBFF09-9970-4457-85F0-6B59579EE1B5")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ucpTraceProtocolCallbackArgs : System.EventArgs, IUcpTraceProtocolCallbackArgs
	{
		private string FFromAddress;
		private string FToAddress;
		private int FTransactionNumber;
		private int FOperation;
		private int FOperationType;
		private string FPDU;

		public ucpTraceProtocolCallbackArgs(string aFromAddress, string aToAddress, int aTransactionNumber, int aOperation, int aOperationType, string aPDU)
		{
			FFromAddress = aFromAddress;
			FToAddress = aToAddress;
			FTransactionNumber = aTransactionNumber;
			FOperation = aOperation;
			FOperationType = aOperationType;
			FPDU = aPDU;
		}
		public string FromAddress { get{ return FFromAddress; } }
		public string ToAddress { get{ return FToAddress; } }
		public int TransactionNumber { get{ return FTransactionNumber; } set{ FTransactionNumber = value; } }
		public int Operation { get{ return FOperation; } set{ FOperation = value; } }
		public int OperationType { get{ return FOperationType; } set{ FOperationType = value; } }
		public string PDU { get{ return FPDU; } set { FPDU = value; } }
	}

	/// <summary>
	/// COM clients receive its events through the two source interfaces named here. With
	/// ClassInterfaceType.None, they reach methods and properties only through ISMSCclientUCP.
	/// </summary>
	[Guid("D841254D-263B-4843-ACD1-2A5BC30C097D")]
	[ToolboxBitmap(typeof(SMSCclientUCP), "SMSCclientUCP")]
	[DesignTimeVisible(true)]
	[ToolboxItem(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(ISMSCclientUCPEventsDisp), typeof(ISMSCclientUCPEvents)), ComVisible(true)]
	[StructLayout(LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class SMSCclientUCP : System.ComponentModel.Component, ISMSCclientUCP
	{
		/// <summary>
		/// The session is created once in the constructor and kept for the component's lifetime.
		/// Dispose calls its tcpDisconnect and ucpFinalizeInbound.
		/// </summary>
		private UcpSession FSession;
		/// <summary>
		/// Backing delegates for the custom events below. Each stays null until a handler is added,
		/// and the Emit methods test for null before building any args.
		/// </summary>
		private tcpDisconnectedEvent FOnTcpDisconnected;
		private ucpMessageReceivedEvent FOnUcpMessageReceived;
		private ucpSubmitResponseAsyncReceivedEvent FOnUcpSubmitResponseAsyncReceived;
		private ucpStatusReportReceivedEvent FOnUcpStatusReportReceived;
		private ucpQueryResponseReceivedEvent FOnUcpQueryResponseReceived;
		private ucpDeleteResponseReceivedEvent FOnUcpDeleteResponseReceived;
		private ucpTraceProtocolCallback FOnUcpTraceProtocol;
		
		public SMSCclientUCP()
		{
			// The session must exist before its callbacks are bound. Each callback routes to the
			// matching Emit method, so session activity turns into component events only once
			// handlers are subscribed.
			FSession = new UcpSession();
			FSession.SetTcpDisconnectedCallback(new IntegerEventHandler(EmitOnTcpDisconnectedEvent));
			FSession.SetMessageReceivedCallback(new PushHandler(EmitOnUcpMessageReceivedEvent));
			FSession.SetSubmitResponseAsyncCallback(new DeliveryHandler(EmitOnUcpSubmitResponseAsyncReceivedEvent));
			FSession.SetStatusReportCallback(new TimestampHandler(EmitOnUcpStatusReportReceivedEvent));
			FSession.SetQueryResponseCallback (new AlertHandler (EmitOnUcpQueryResponseReceivedEvent));
			FSession.SetDeleteResponseCallback(new NotifyHandler (EmitOnUcpDeleteResponseReceivedEvent));
			FSession.SetTraceProtocolCallback(new ParseHandler(EmitOnUcpTraceProtocolEvent));
		}
		/// <summary>
		/// These protected accessors back the public properties at the end of the class. Each reads
		/// or writes the session setting directly, with no caching or checks here.
		/// </summary>
		protected bool GetConnected() { return FSession.Connected(); }
		protected int GetKeepAliveInterval() { return FSession.KeepAliveInterval(); }
		protected void SetKeepAliveInterval(int Value) { FSession.SetKeepAliveInterval(Value);}
		protected int GetResponseTimeOut() { return FSession.ResponseTimeOut(); }
		protected void SetResponseTimeOut(int Value) { FSession.SetResponseTimeOut(Value); }
		protected int GetThrottleRate() { return FSession.ThrottleRate(); }
		protected void SetThrottleRate(int Value) { FSession.SetThrottleRate(Value); }
		protected bool GetImmediateResponse() { return FSession.ImmediateResponse(); }
		protected void SetImmediateResponse(bool Value) { FSession.SetImmediateResponse(Value); }
		/// <summary>
		/// The keep-alive operation crosses between ucpKeepAliveOperationEnum and the session's
		/// UcpKeepAliveOperation by numeric cast. A number with no named member passes through
		/// unchanged instead of failing.
		/// </summary>
		protected ucpKeepAliveOperationEnum GetKeepAliveOperation() { return (ucpKeepAliveOperationEnum)FSession.KeepAliveOperation; } 
		protected void SetKeepAliveOperation(ucpKeepAliveOperationEnum Value) { FSession.KeepAliveOperation = (UcpKeepAliveOperation)Value; }
		
		
		/// <summary>
		/// DefaultParameterValue records an empty-string default for ExtendedParameters in the
		/// parameter metadata. The session's integer result code is returned as is, with no
		/// translation here.
		/// </summary>
		public int tcpConnect(string RemoteHost, int RemotePort , [DefaultParameterValue("")]string ExtendedParameters) { return FSession.tcpConnect(ConversionHelpers.EmptyIfNull(RemoteHost), RemotePort, ConversionHelpers.EmptyIfNull(ExtendedParameters)); }
		public void tcpDisconnect() { FSession.tcpDisconnect(); }
		/// <summary>
		/// Only a call with disposing true, as from an explicit Dispose, disconnects TCP and then
		/// finalizes inbound before the base Component cleanup. A call with disposing false leaves
		/// the session alone.
		/// </summary>
		protected override void Dispose(bool disposing) { if (disposing) { tcpDisconnect(); ucpFinalizeInbound(); } base.Dispose(disposing); }
		/// <summary>
		/// The string arguments go through EmptyIfNull. TON, NPI and UseAuthentication reach the
		/// session unchanged, and its result code comes back as is.
		/// </summary>
		public int ucpInitializeSession(string Originator, int TON, int NPI , string Password, bool UseAuthentication, string ExtendedParameters) { return FSession.ucpInitializeSession(ConversionHelpers.EmptyIfNull(Originator), TON, NPI, ConversionHelpers.EmptyIfNull(Password), UseAuthentication, ConversionHelpers.EmptyIfNull(ExtendedParameters)); }
		/// <summary>
		/// The local host string is passed through EmptyIfNull, and the port is passed unchanged.
		/// </summary>
		public int ucpInitializeInbound(string LocalHost, int LocalPort) { return FSession.ucpInitializeInbound(ConversionHelpers.EmptyIfNull(LocalHost), LocalPort); }
		public void ucpFinalizeInbound() { FSession.ucpFinalizeInbound(); }
		/// <summary>
		/// Encoding is cast by number to the session's DataCoding. SystemMessage and TimeStamp come
		/// straight from the session's out parameters.
		/// </summary>
		public int ucpSubmitMessage(string Destination, string Originator, string Content, EncodingEnum Encoding , string UserDataHeader, int Options, out string SystemMessage, out DateTime TimeStamp) { return FSession.ucpSubmitMessage(ConversionHelpers.EmptyIfNull(Destination), ConversionHelpers.EmptyIfNull(Originator), ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, out SystemMessage, out TimeStamp); }
		/// <summary>
		/// Calls the same session method name as ucpSubmitMessage, adding DeliveryTime,
		/// ValidityPeriod and ExtendedParameters. The DateTime values are passed without
		/// conversion.
		/// </summary>
		public int ucpSubmitMessageEx(string Destination, string Originator, string Content, EncodingEnum Encoding , string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ExtendedParameters, out string SystemMessage, out DateTime TimeStamp) { return FSession.ucpSubmitMessage(ConversionHelpers.EmptyIfNull(Destination), ConversionHelpers.EmptyIfNull(Originator), ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, DeliveryTime, ValidityPeriod, ConversionHelpers.EmptyIfNull(ExtendedParameters), out SystemMessage, out TimeStamp); }
		/// <summary>
		/// This method hands out TransactionNumber as an int, while subscribers to
		/// OnUcpSubmitResponseAsyncReceived see the transaction number as a uint.
		/// </summary>
		public int ucpSubmitMessageAsync(string Destination, string Originator, string Content,  EncodingEnum Encoding,  string UserDataHeader, int Options, DateTime DeliveryTime,  DateTime ValidityPeriod, string ExtendedParameters,  out int TransactionNumber) { return FSession.ucpSubmitMessageAsync(ConversionHelpers.EmptyIfNull(Destination), ConversionHelpers.EmptyIfNull(Originator), ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, DeliveryTime, ValidityPeriod, ExtendedParameters, out TransactionNumber); }
		/// <summary>
		/// The uint transaction number given out here has the same type as TransactionNumber in
		/// OnUcpQueryResponseReceived args.
		/// </summary>
		public int ucpQueryMessage(string Destination, string Originator, out uint TransactionNumber)  { return FSession.ucpQueryMessage(ConversionHelpers.EmptyIfNull(Destination), ConversionHelpers.EmptyIfNull(Originator), out TransactionNumber); }
		/// <summary>
		/// The uint transaction number given out here has the same type as TransactionNumber in
		/// OnUcpDeleteResponseReceived args.
		/// </summary>
		public int ucpDeleteMessage(string Destination, string Originator, DateTime TimeStamp, out uint TransactionNumber) { return FSession.ucpDeleteMessage(ConversionHelpers.EmptyIfNull(Destination), ConversionHelpers.EmptyIfNull(Originator), TimeStamp, out TransactionNumber); }

		
		//EVENT DECLARATIONS

		public event tcpDisconnectedEvent OnTcpDisconnected
		{
			// Delegate.Combine returns a new delegate, so the field is swapped rather than changed
			// in place. Removing a handler that was never added leaves the list as it was, and
			// removing the last one returns the field to null.
			add { FOnTcpDisconnected = Delegate.Combine(FOnTcpDisconnected, value) as tcpDisconnectedEvent; }
			remove { FOnTcpDisconnected = Delegate.Remove(FOnTcpDisconnected, value) as tcpDisconnectedEvent; }
		}
		/// <summary>
		/// The session's sender argument is ignored, and this component is passed instead. If a
		/// handler's target implements ISynchronizeInvoke, BeginInvoke queues the call onto that
		/// object's thread and this method does not wait. Otherwise the cast fails, or a static
		/// handler's null target fails on BeginInvoke, and the catch runs the handler on the
		/// calling thread. The other Emit methods except trace follow the same pattern.
		/// </summary>
		private void EmitOnTcpDisconnectedEvent(object sender, int reason)
		{
			if (FOnTcpDisconnected != null)
			{
				// The field is read a second time here. The ?. and the following null test cover
				// it having become null since the check above, and the array fixes this pass's
				// subscriber list.
				Delegate[] invocationList = ((Delegate)FOnTcpDisconnected)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate d = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)d.Target);
							// BeginInvoke's result is never ended, so an exception thrown by a
							// marshalled handler does not surface here.
							invoker.BeginInvoke(d, new object[] { this, new tcpDisconnectedEventArgs (reason) });
						}
						catch
						{
							// DynamicInvoke wraps a handler exception in
							// TargetInvocationException. Nothing catches it, so it leaves this
							// method and later subscribers in the list are not called.
							d.DynamicInvoke(new object[] { this, new tcpDisconnectedEventArgs (reason) });
						};
					}
			}
		}

		
		public event ucpMessageReceivedEvent OnUcpMessageReceived
		{
			add { FOnUcpMessageReceived = Delegate.Combine(FOnUcpMessageReceived, value) as ucpMessageReceivedEvent;  }
			remove { FOnUcpMessageReceived = Delegate.Remove(FOnUcpMessageReceived, value) as ucpMessageReceivedEvent;  } 
		}
		
		
		
		/// <summary>
		/// This uses the same dispatch as the TCP-disconnected event. The session's DataCoding is
		/// cast to EncodingEnum for the args, for example a coding with numeric value 8 arrives as
		/// the EncodingEnum member with value 8.
		/// </summary>
		private void EmitOnUcpMessageReceivedEvent(object sender, string destination, string originator, string content, DataCoding encoding, string userDataHeader, DateTime timeStamp)
		{
			if (FOnUcpMessageReceived != null)
			{
				Delegate[] invocationList = ((Delegate)FOnUcpMessageReceived)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate dl = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)dl.Target);
							invoker.BeginInvoke(dl, new object[] { this, new ucpMessageReceivedEventArgs(destination, originator, content, (EncodingEnum)encoding, userDataHeader, timeStamp) });
						}
						catch
						{
							dl.DynamicInvoke(new object[] { this, new ucpMessageReceivedEventArgs(destination, originator, content, (EncodingEnum)encoding, userDataHeader, timeStamp) });
						};
					}
			}
		}

		public event ucpSubmitResponseAsyncReceivedEvent OnUcpSubmitResponseAsyncReceived
		{
			add { FOnUcpSubmitResponseAsyncReceived = Delegate.Combine(FOnUcpSubmitResponseAsyncReceived, value) as ucpSubmitResponseAsyncReceivedEvent; }
			remove { FOnUcpSubmitResponseAsyncReceived = Delegate.Remove(FOnUcpSubmitResponseAsyncReceived, value) as ucpSubmitResponseAsyncReceivedEvent; }
		}
		
		/// <summary>
		/// This uses the same per-subscriber dispatch as the TCP-disconnected event, with
		/// transactionNumber, status, systemMessage and timeStamp copied into new args.
		/// </summary>
		private void EmitOnUcpSubmitResponseAsyncReceivedEvent (object sender, uint transactionNumber, int status, string systemMessage, DateTime timeStamp)
		{
			if (FOnUcpSubmitResponseAsyncReceived != null)
			{
				Delegate[] invocationList = ((Delegate)FOnUcpSubmitResponseAsyncReceived)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate d = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)d.Target);
							invoker.BeginInvoke(d, new object[] { this, new ucpSubmitResponseAsyncReceivedEventArgs(transactionNumber, status, systemMessage, timeStamp) });
						}
						catch
						{
							d.DynamicInvoke(new object[] { this, new ucpSubmitResponseAsyncReceivedEventArgs(transactionNumber, status, systemMessage, timeStamp) });
						};
					}
			}
		}
		
		public event ucpStatusReportReceivedEvent OnUcpStatusReportReceived
		{
			add { FOnUcpStatusReportReceived = Delegate.Combine(FOnUcpStatusReportReceived, value) as ucpStatusReportReceivedEvent; }
			remove { FOnUcpStatusReportReceived = Delegate.Remove(FOnUcpStatusReportReceived, value) as ucpStatusReportReceivedEvent; }
		}
		
		/// <summary>
		/// This uses the same per-subscriber dispatch. The seven callback values go into the args
		/// in the same order as the parameters.
		/// </summary>
		private void EmitOnUcpStatusReportReceivedEvent(object sender, DateTime deliveryTimeStamp, string destination, string originator, int deliveryStatus, int reasonCode, string content, DateTime timeStamp) 
		{
			if (FOnUcpStatusReportReceived != null)
			{
				Delegate[] invocationList = ((Delegate)FOnUcpStatusReportReceived)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate d = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)d.Target);
							invoker.BeginInvoke(d, new object[] { this, new ucpStatusReportReceivedEventArgs(deliveryTimeStamp, destination, originator, deliveryStatus, reasonCode, content, timeStamp) });
						}
						catch
						{
							d.DynamicInvoke(new object[] { this, new ucpStatusReportReceivedEventArgs(deliveryTimeStamp, destination, originator, deliveryStatus, reasonCode, content, timeStamp) });
						};
					}
			}
		}
		
		public event ucpQueryResponseReceivedEvent OnUcpQueryResponseReceived
		{
			add { FOnUcpQueryResponseReceived = Delegate.Combine(FOnUcpQueryResponseReceived, value) as ucpQueryResponseReceivedEvent; }
			remove { FOnUcpQueryResponseReceived = Delegate.Remove(FOnUcpQueryResponseReceived, value) as ucpQueryResponseReceivedEvent; }
		}
		
		/// <summary>
		/// This uses the same per-subscriber dispatch, carrying the transaction number, error code
		/// and system message.
		/// </summary>
		private void EmitOnUcpQueryResponseReceivedEvent(object sender, uint transactionNumber, int errorCode, string systemMessage) 
		{
			if (FOnUcpQueryResponseReceived != null)
			{
				Delegate[] invocationList = ((Delegate)FOnUcpQueryResponseReceived)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate d = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)d.Target);
							invoker.BeginInvoke(d, new object[] { this, new ucpQueryResponseReceivedEventArgs(transactionNumber, errorCode, systemMessage) });
						}
						catch
						{
							d.DynamicInvoke(new object[] { this, new ucpQueryResponseReceivedEventArgs(transactionNumber, errorCode, systemMessage) });
						};
					}
			}
		}
		
		public event ucpDeleteResponseReceivedEvent OnUcpDeleteResponseReceived
		{
			add { FOnUcpDeleteResponseReceived = Delegate.Combine(FOnUcpDeleteResponseReceived, value) as ucpDeleteResponseReceivedEvent; }
			remove { FOnUcpDeleteResponseReceived = Delegate.Remove(FOnUcpDeleteResponseReceived, value) as ucpDeleteResponseReceivedEvent; }
		}
		
		/// <summary>
		/// This uses the same per-subscriber dispatch as the query response, with delete-response
		/// args.
		/// </summary>
		private void EmitOnUcpDeleteResponseReceivedEvent(object sender, uint transactionNumber, int errorCode, string systemMessage) 
		{
			if (FOnUcpDeleteResponseReceived != null)
			{
				Delegate[] invocationList = ((Delegate)FOnUcpDeleteResponseReceived)?.GetInvocationList();
				if (invocationList != null)
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate d = invocationList[i];
						try
						{
							ISynchronizeInvoke invoker = ((ISynchronizeInvoke)d.Target);
							invoker.BeginInvoke(d, new object[] { this, new ucpDeleteResponseReceivedEventArgs(transactionNumber, errorCode, systemMessage) });
						}
						catch
						{
							d.DynamicInvoke(new object[] { this, new ucpDeleteResponseReceivedEventArgs(transactionNumber, errorCode, systemMessage) });
						};
					}
			}
		}
		
		public event ucpTraceProtocolCallback OnUcpTraceProtocol
		{
			add { FOnUcpTraceProtocol = Delegate.Combine(FOnUcpTraceProtocol, value) as ucpTraceProtocolCallback; }
			remove { FOnUcpTraceProtocol = Delegate.Remove(FOnUcpTraceProtocol, value) as ucpTraceProtocolCallback; } 
		}
		/// <summary>
		/// Unlike the other Emit methods, this one calls its handlers synchronously on the calling
		/// thread, and all of them share one args object. Each handler therefore sees edits made by
		/// earlier ones, and the values left after the last handler are written back through the
		/// ref parameters. With no subscriber the ref values stay as they were. If a handler
		/// throws, nothing is written back.
		/// </summary>
		private void EmitOnUcpTraceProtocolEvent(object sender, string fromAddress, string toAddress, ref int transactionNumber, ref int operation, ref int operationType, ref string pdu)
		{
			if (FOnUcpTraceProtocol != null)
			{
				ucpTraceProtocolCallbackArgs args = new ucpTraceProtocolCallbackArgs(fromAddress, toAddress, transactionNumber, operation, operationType, pdu);
				FOnUcpTraceProtocol(this, args);
				transactionNumber = args.TransactionNumber;
				operation = args.Operation;
				operationType = args.OperationType;
				pdu = args.PDU;
			}
		}
		
			
		//PUBLIC PROPERTIES
		public bool Connected
		{
			// The public properties only route through the protected Get and Set methods above, so
			// any change of behavior belongs there.
			get { return GetConnected(); }
		}
		public int KeepAliveInterval
		{
			get { return GetKeepAliveInterval(); }
			set { SetKeepAliveInterval(value); }
		}
		public ucpKeepAliveOperationEnum KeepAliveOperation
		{
			get { return GetKeepAliveOperation(); }
			set { SetKeepAliveOperation(value); }
		}
		public int ResponseTimeOut {
			get { return GetResponseTimeOut(); }
			set { SetResponseTimeOut(value); }
		}
		public bool ImmediateResponse {
			get { return GetImmediateResponse(); }
			set { SetImmediateResponse(value); }
		}
		public int ThrottleRate {
			get { return GetThrottleRate(); }
			set { SetThrottleRate(value); }
		}
	}
}
