namespace meldetec.SMPP {

using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true), Guid("874c09cb-1edf-4285-8b77-1a51b0ef3d8f"), ClassInterface(ClassInterfaceType.None)]
public class smppRAWReceivedEventArgs : EventArgs, ISmppRAWReceivedEventArgs
{
	private int FSequenceNumber;
	private int FCommandID;
	private int FCommandStatus;
	private string FPayload;
	
	public smppRAWReceivedEventArgs(uint aSequenceNumber, int aCommandID, int aCommandStatus, string aPayload)
	{
		FSequenceNumber = (int)aSequenceNumber;
		FCommandID = aCommandID;
		FCommandStatus = aCommandStatus;
		FPayload = aPayload;
	}
	
	public uint SequenceNumber
	{
		get { return (uint)FSequenceNumber; }
	}
	
	public int CommandID
	{
		get { return FCommandID; }
	}
	
	public int CommandStatus
	{
		get { return FCommandStatus; }
	}
	
	public string Payload
	{
		get { return FPayload; }
	}
	
}

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true), Guid("F9DF992B-AC01-4b16-AA5C-DE6202EF8D2F"), ClassInterface(ClassInterfaceType.None)]
public class smppStatusReportReceivedEventArgs : EventArgs, ISmppStatusReportReceivedEventArgs
{
	private string FMessageID;
	private string FDestination;
	private int FDTON;
	private int FDNPI;
	private string FOriginator;
	private int FOTON;
	private int FONPI;
	private int FMessageState;
	private int FNetworkErrorCode;
	private string FContent;
	private string FExtendedParameters;
	private int FCommandStatus;
	
	public smppStatusReportReceivedEventArgs(string aMessageID, string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, int aMessageState, int aNetworkErrorCode, string aContent, string aExtendedParameters, int aCommandStatus)
	{
		FMessageID = aMessageID;
		FDestination = aDestination;
		FDTON = aDTON;
		FDNPI = aDNPI;
		FOriginator = aOriginator;
		FOTON = aOTON;
		FONPI = aONPI;
		FMessageState = aMessageState;
		FNetworkErrorCode = aNetworkErrorCode;
		FContent = aContent;
		FExtendedParameters = aExtendedParameters;
		FCommandStatus = aCommandStatus;
	}
	
	public string MessageID
	{
		get { return FMessageID; }
	}
	
	public string Destination
	{
		get { return FDestination; }
	}
	
	public int DTON
	{
		get { return FDTON; }
	}
	
	public int DNPI
	{
		get { return FDNPI; }
	}
	
	public string Originator
	{
		get { return FOriginator; }
	}
	
	public int OTON
	{
		get { return FOTON; }
	}
	
	public int ONPI
	{
		get { return FONPI; }
	}
	
	public int MessageState
	{
		get { return FMessageState; }
	}
	
	public int NetworkErrorCode
	{
		get { return FNetworkErrorCode; }
	}
	
	public string Content
	{
		get { return FContent; }
	}
	
	public string ExtendedParameters
	{
		get { return FExtendedParameters; }
	}
	
	public int CommandStatus
	{
		get { return FCommandStatus; }
		set { FCommandStatus = value; }
	}
	
}

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true), Guid("B4B16F53-2397-4bce-BC6D-C09F5A1FB7A3"), ClassInterface(ClassInterfaceType.None)]
public class smppSubmitResponseAsyncReceivedEventArgs : EventArgs, ISmppSubmitResponseAsyncReceivedEventArgs
{
	private uint FSequenceNumber;
	private int FStatus;
	private string FMessageID;
	
	public smppSubmitResponseAsyncReceivedEventArgs(uint aSequenceNumber, int aStatus, string aMessageID)
	{
		FSequenceNumber = aSequenceNumber;
		FStatus = aStatus;
		FMessageID = aMessageID;
	}
	
	public uint SequenceNumber
	{
		get { return FSequenceNumber; }
	}
	
	public int Status
	{
		get { return FStatus; }
	}
	
	public string MessageID
	{
		get { return FMessageID; }
	}
	
}

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true), Guid("571129ED-7B3A-4d37-A32C-07AD13C5FD7E"), ClassInterface(ClassInterfaceType.None)]
public class smppTraceProtocolCallbackArgs : EventArgs, ISmppTraceProtocolCallbackArgs
{
	private string FFromAddress;
	private string FToAddress;
	private uint FCommandID;
	private uint FSequenceNumber;
	private string FPDU;
	
	public smppTraceProtocolCallbackArgs(string aFromAddress, string aToAddress, uint aCommandID, uint aSequenceNumber, string aPDU)
	{
		FFromAddress = aFromAddress;
		FToAddress = aToAddress;
		FCommandID = aCommandID;
		FSequenceNumber = aSequenceNumber;
		FPDU = aPDU;
	}
	
	public string FromAddress
	{
		get { return FFromAddress; }
	}
	
	public string ToAddress
	{
		get { return FToAddress; }
	}
	
	public uint CommandID
	{
		get { return FCommandID; }
		set { FCommandID = value; }
	}
	
	public uint SequenceNumber
	{
		get { return FSequenceNumber; }
		set { FSequenceNumber = value; }
	}
	
	public string PDU
	{
		get { return FPDU; }
		set { FPDU = value; }
	}
	
}

[ComSourceInterfaces(typeof(ISMSCclientSMPPEventsDisp), typeof(ISMSCclientSMPPEvents)), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
[System.ComponentModel.DesignTimeVisible(true)]
[System.ComponentModel.ToolboxItem(true)]
[ToolboxBitmap(typeof(SMSCclientSMPP), "SMSCclientSMPP")]
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), Guid("42F3AEFF-6D9A-43db-A78E-0AB590E3E34C")]
public class SMSCclientSMPP : Component, ISMSCclientSMPP
{
	private SmppClient FClient;
	private tcpDisconnectedEvent FTcpDisconnectedEvent;
	private smppRAWReceivedEvent FRAWReceivedEvent;
	private smppMessageReceivedEvent FMessageReceivedEvent;
	private smppSubmitResponseAsyncReceivedEvent FSubmitResponseAsyncReceivedEvent;
	private smppStatusReportReceivedEvent FStatusReportReceivedEvent;
	private smppQueryResponseReceivedEvent FQueryResponseReceivedEvent;
	private smppCancelResponseReceivedEvent FCancelResponseReceivedEvent;
	private smppTraceProtocolCallback FTraceProtocolCallback;
	
	public SMSCclientSMPP() : base()
	{
		FClient = new SmppClient(this);
		FClient.SetTcpDisconnectedCallback(new IntegerEventHandler(HandleTcpDisconnected));
		FClient.AddRawReceived(new SessionAckHandler(HandleRawReceived));
		FClient.AddSubmitResponded(new ResponseHandler(HandleSubmitResponseAsync));
		FClient.AddMessageReceived(new SubmitMessageHandler(HandleMessageReceived));
		FClient.AddStatusReported(new SubmitMessageExHandler(HandleStatusReportReceived));
		FClient.AddQueryResponded(new ReportHandler(HandleQueryResponseReceived));
		FClient.AddCancelResponded(new AckHandler(HandleCancelResponseReceived));
		FClient.AddTraceProtocol(new AddressLookupHandler(HandleTraceProtocol));
	}
	
	private void HandleTcpDisconnected(object sender, int reason)
	{
		if (FTcpDisconnectedEvent == null)
			return;
		
		foreach (tcpDisconnectedEvent del in FTcpDisconnectedEvent?.GetInvocationList() ?? new Delegate[0])
		{
			try
			{
				((System.ComponentModel.ISynchronizeInvoke)del.Target).BeginInvoke(del, new object[]{this, new tcpDisconnectedEventArgs(reason)});
			}
			catch
			{
				del.DynamicInvoke(new object[]{this, new tcpDisconnectedEventArgs(reason)});
			}
		}
	}
	
	private void HandleRawReceived(object sender, uint sequenceNumber, int commandID, int commandStatus, string payload)
	{
		if (FRAWReceivedEvent == null)
			return;
		
		foreach (smppRAWReceivedEvent del in FRAWReceivedEvent?.GetInvocationList() ?? new Delegate[0])
		{
			try
			{
				((System.ComponentModel.ISynchronizeInvoke)del.Target).BeginInvoke(del, new object[]{this, new smppRAWReceivedEventArgs(sequenceNumber, commandID, commandStatus, payload)});
			}
			catch
			{
				del.DynamicInvoke(new object[]{this, new smppRAWReceivedEventArgs(sequenceNumber, commandID, commandStatus, payload)});
			}
		}
	}
	
	private void HandleMessageReceived(object sender, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, string content, DataCoding encoding, string userDataHeader, string serviceType, string extendedParameters, ref int commandStatus)
	{
		smppMessageReceivedEventArgs args = new smppMessageReceivedEventArgs(destination, destinationTon, destinationNpi, originator, originatorTon, originatorNpi, content, (EncodingEnum)encoding, userDataHeader, serviceType, extendedParameters, commandStatus);
		if (FMessageReceivedEvent != null)
		{
			foreach (smppMessageReceivedEvent del in FMessageReceivedEvent?.GetInvocationList() ?? new Delegate[0])
			{
				bool invoked = false;
				try
				{
					System.ComponentModel.ISynchronizeInvoke invoker = (System.ComponentModel.ISynchronizeInvoke)del.Target;
					IAsyncResult invokeResult = invoker.BeginInvoke(del, new object[]{this, args});
					invoked = true;
					invoker.EndInvoke(invokeResult);
				}
				catch when (!invoked)
				{
					del.DynamicInvoke(new object[]{this, args});
				}
			}
		}
		commandStatus = args.CommandStatus;
	}
	
	private void HandleSubmitResponseAsync(object sender, uint sequenceNumber, int status, string messageID)
	{
		if (FSubmitResponseAsyncReceivedEvent == null)
			return;
		
		foreach (smppSubmitResponseAsyncReceivedEvent del in FSubmitResponseAsyncReceivedEvent?.GetInvocationList() ?? new Delegate[0])
		{
			try
			{
				((System.ComponentModel.ISynchronizeInvoke)del.Target).BeginInvoke(del, new object[]{this, new smppSubmitResponseAsyncReceivedEventArgs(sequenceNumber, status, messageID)});
			}
			catch
			{
				del.DynamicInvoke(new object[]{this, new smppSubmitResponseAsyncReceivedEventArgs(sequenceNumber, status, messageID)});
			}
		}
	}
	
	private void HandleStatusReportReceived(object sender, string messageID, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, int messageState, int networkErrorCode, string content, string extendedParameters, ref int commandStatus)
	{
		smppStatusReportReceivedEventArgs args = new smppStatusReportReceivedEventArgs(messageID, destination, destinationTon, destinationNpi, originator, originatorTon, originatorNpi, messageState, networkErrorCode, content, extendedParameters, commandStatus);
		if (FStatusReportReceivedEvent != null)
		{
			foreach (smppStatusReportReceivedEvent del in FStatusReportReceivedEvent?.GetInvocationList() ?? new Delegate[0])
			{
				bool invoked = false;
				try
				{
					System.ComponentModel.ISynchronizeInvoke invoker = (System.ComponentModel.ISynchronizeInvoke)del.Target;
					IAsyncResult invokeResult = invoker.BeginInvoke(del, new object[]{this, args});
					invoked = true;
					invoker.EndInvoke(invokeResult);
				}
				catch when (!invoked)
				{
					del.DynamicInvoke(new object[]{this, args});
				}
			}
		}
		commandStatus = args.CommandStatus;
	}
	
	private void HandleQueryResponseReceived(object sender, uint sequenceNumber, string messageID, DateTime finalDate, int messageState, int errorCode)
	{
		if (FQueryResponseReceivedEvent == null)
			return;
		
		foreach (smppQueryResponseReceivedEvent del in FQueryResponseReceivedEvent?.GetInvocationList() ?? new Delegate[0])
		{
			try
			{
				((System.ComponentModel.ISynchronizeInvoke)del.Target).BeginInvoke(del, new object[]{this, new smppQueryResponseReceivedEventArgs(sequenceNumber, messageID, finalDate, messageState, errorCode)});
			}
			catch
			{
				del.DynamicInvoke(new object[]{this, new smppQueryResponseReceivedEventArgs(sequenceNumber, messageID, finalDate, messageState, errorCode)});
			}
		}
	}
	
	private void HandleCancelResponseReceived(object sender, uint sequenceNumber, int status)
	{
		if (FCancelResponseReceivedEvent == null)
			return;
		
		foreach (smppCancelResponseReceivedEvent del in FCancelResponseReceivedEvent?.GetInvocationList() ?? new Delegate[0])
		{
			try
			{
				((System.ComponentModel.ISynchronizeInvoke)del.Target).BeginInvoke(del, new object[]{this, new smppCancelResponseReceivedEventArgs(sequenceNumber, status)});
			}
			catch
			{
				del.DynamicInvoke(new object[]{this, new smppCancelResponseReceivedEventArgs(sequenceNumber, status)});
			}
		}
	}
	
	private void HandleTraceProtocol(object sender, string fromAddress, string toAddress, ref uint commandID, ref uint sequenceNumber, ref string pdu)
	{
		if (FTraceProtocolCallback == null)
			return;
		
		smppTraceProtocolCallbackArgs args = new smppTraceProtocolCallbackArgs(fromAddress, toAddress, commandID, sequenceNumber, pdu);
		FTraceProtocolCallback(this, args);
		commandID = args.CommandID;
		sequenceNumber = args.SequenceNumber;
		pdu = args.PDU;
	}
	
	protected bool GetConnected()
	{
		return FClient.Connected();
	}
	
	protected int GetKeepAliveInterval()
	{
		return FClient.KeepAliveInterval();
	}
	
	protected void SetKeepAliveInterval(int Value)
	{
		FClient.SetKeepAliveInterval(Value);
	}
	
	protected int GetResponseTimeOut()
	{
		return FClient.ResponseTimeOut();
	}
	
	protected void SetResponseTimeOut(int Value)
	{
		FClient.SetResponseTimeOut(Value);
	}
	
	protected bool GetImmediateResponse()
	{
		return FClient.ImmediateResponse();
	}
	
	protected void SetImmediateResponse(bool Value)
	{
		FClient.SetImmediateResponse(Value);
	}
	
	protected int GetThrottleRate()
	{
		return FClient.ThrottleRate();
	}
	
	protected void SetThrottleRate(int Value)
	{
		FClient.SetThrottleRate(Value);
	}
	
	public int tcpConnect(string RemoteHost, int RemotePort, [DefaultParameterValueAttribute("")] string ExtendedParameters)
	{
		return FClient.tcpConnect(ConversionHelpers.EmptyIfNull(RemoteHost), RemotePort, ConversionHelpers.EmptyIfNull(ExtendedParameters));
	}
	
	public void tcpDisconnect()
	{
		FClient.tcpDisconnect();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			tcpDisconnect();
		base.Dispose(disposing);
	}
	
	public int smppSendRAW(int CommandID, int CommandStatus, string Payload, ref uint SequenceNumber)
	{
		return FClient.SendRaw(CommandID, CommandStatus, ConversionHelpers.EmptyIfNull(Payload), ref SequenceNumber);
	}
	
	public int smppInitializeSession(string SystemID, string Password, int TON, int NPI, string SystemType)
	{
		return FClient.InitializeSession(ConversionHelpers.EmptyIfNull(SystemID), ConversionHelpers.EmptyIfNull(Password), TON, NPI, ConversionHelpers.EmptyIfNull(SystemType));
	}
	
	public int smppInitializeSessionEx(string SystemID, string Password, int TON, int NPI, string SystemType, smppBindModeEnum BindMode, int ProtocolVersion, string ExtendedParameters)
	{
		return FClient.InitializeSessionEx(ConversionHelpers.EmptyIfNull(SystemID), ConversionHelpers.EmptyIfNull(Password), TON, NPI, ConversionHelpers.EmptyIfNull(SystemType), (BindKind)BindMode, ProtocolVersion, ConversionHelpers.EmptyIfNull(ExtendedParameters));
	}
	
	public int smppFinalizeSession()
	{
		return FClient.FinalizeSession();
	}
	
	public int smppSubmitMessage(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, out string MessageID)
	{
		MessageID = string.Empty;
		return FClient.SubmitMessage(ConversionHelpers.EmptyIfNull(Destination), DTON, DNPI, ConversionHelpers.EmptyIfNull(Originator), OTON, ONPI, ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, ref MessageID);
	}
	
	public int smppSubmitMessageEx(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ServiceType, int ProtocolID, string ExtendedParameters, out string MessageID)
	{
		MessageID = string.Empty;
		return FClient.SubmitMessageEx(ConversionHelpers.EmptyIfNull(Destination), DTON, DNPI, ConversionHelpers.EmptyIfNull(Originator), OTON, ONPI, ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, DeliveryTime, ValidityPeriod, ConversionHelpers.EmptyIfNull(ServiceType), ProtocolID, ConversionHelpers.EmptyIfNull(ExtendedParameters), ref MessageID);
	}
	
	public int smppSubmitMessageAsync(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ServiceType, int ProtocolID, string ExtendedParameters, out uint SequenceNumber)
	{
		SequenceNumber = 0;
		return FClient.SubmitMessageAsync(ConversionHelpers.EmptyIfNull(Destination), DTON, DNPI, ConversionHelpers.EmptyIfNull(Originator), OTON, ONPI, ConversionHelpers.EmptyIfNull(Content), (DataCoding)Encoding, ConversionHelpers.EmptyIfNull(UserDataHeader), Options, DeliveryTime, ValidityPeriod, ConversionHelpers.EmptyIfNull(ServiceType), ProtocolID, ConversionHelpers.EmptyIfNull(ExtendedParameters), ref SequenceNumber);
	}
	
	public int smppSubmitData(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Data, int Options, string ServiceType, string ExtendedParameters, out string MessageID)
	{
		MessageID = string.Empty;
		return FClient.SubmitData(ConversionHelpers.EmptyIfNull(Destination), DTON, DNPI, ConversionHelpers.EmptyIfNull(Originator), OTON, ONPI, ConversionHelpers.EmptyIfNull(Data), Options, ConversionHelpers.EmptyIfNull(ServiceType), ConversionHelpers.EmptyIfNull(ExtendedParameters), ref MessageID);
	}
	
	public int smppQueryMessage(string MessageID, out uint SequenceNumber)
	{
		SequenceNumber = 0;
		return FClient.QueryMessage(ConversionHelpers.EmptyIfNull(MessageID), ref SequenceNumber);
	}
	
	public int smppCancelMessage(string MessageID, out uint SequenceNumber)
	{
		SequenceNumber = 0;
		return FClient.CancelMessage(ConversionHelpers.EmptyIfNull(MessageID), ref SequenceNumber);
	}
	
	public event tcpDisconnectedEvent OnTcpDisconnected
	{
		add { FTcpDisconnectedEvent = (Delegate.Combine(FTcpDisconnectedEvent, value) as tcpDisconnectedEvent); }
		remove { FTcpDisconnectedEvent = (Delegate.Remove(FTcpDisconnectedEvent, value) as tcpDisconnectedEvent); }
	}
	
	public event smppRAWReceivedEvent OnSmppRAWReceived
	{
		add { FRAWReceivedEvent = (Delegate.Combine(FRAWReceivedEvent, value) as smppRAWReceivedEvent); }
		remove { FRAWReceivedEvent = (Delegate.Remove(FRAWReceivedEvent, value) as smppRAWReceivedEvent); }
	}
	
	public event smppMessageReceivedEvent OnSmppMessageReceived
	{
		add { FMessageReceivedEvent = (Delegate.Combine(FMessageReceivedEvent, value) as smppMessageReceivedEvent); }
		remove { FMessageReceivedEvent = (Delegate.Remove(FMessageReceivedEvent, value) as smppMessageReceivedEvent); }
	}
	
	public event smppSubmitResponseAsyncReceivedEvent OnSmppSubmitResponseAsyncReceived
	{
		add { FSubmitResponseAsyncReceivedEvent = (Delegate.Combine(FSubmitResponseAsyncReceivedEvent, value) as smppSubmitResponseAsyncReceivedEvent); }
		remove { FSubmitResponseAsyncReceivedEvent = (Delegate.Remove(FSubmitResponseAsyncReceivedEvent, value) as smppSubmitResponseAsyncReceivedEvent); }
	}
	
	public event smppStatusReportReceivedEvent OnSmppStatusReportReceived
	{
		add { FStatusReportReceivedEvent = (Delegate.Combine(FStatusReportReceivedEvent, value) as smppStatusReportReceivedEvent); }
		remove { FStatusReportReceivedEvent = (Delegate.Remove(FStatusReportReceivedEvent, value) as smppStatusReportReceivedEvent); }
	}
	
	public event smppQueryResponseReceivedEvent OnSmppQueryResponseReceived
	{
		add { FQueryResponseReceivedEvent = (Delegate.Combine(FQueryResponseReceivedEvent, value) as smppQueryResponseReceivedEvent); }
		remove { FQueryResponseReceivedEvent = (Delegate.Remove(FQueryResponseReceivedEvent, value) as smppQueryResponseReceivedEvent); }
	}
	
	public event smppCancelResponseReceivedEvent OnSmppCancelResponseReceived
	{
		add { FCancelResponseReceivedEvent = (Delegate.Combine(FCancelResponseReceivedEvent, value) as smppCancelResponseReceivedEvent); }
		remove { FCancelResponseReceivedEvent = (Delegate.Remove(FCancelResponseReceivedEvent, value) as smppCancelResponseReceivedEvent); }
	}
	
	public event smppTraceProtocolCallback OnSmppTraceProtocol
	{
		add { FTraceProtocolCallback = (Delegate.Combine(FTraceProtocolCallback, value) as smppTraceProtocolCallback); }
		remove { FTraceProtocolCallback = (Delegate.Remove(FTraceProtocolCallback, value) as smppTraceProtocolCallback); }
	}
	
	public bool Connected
	{
		get
		{
			return this.GetConnected();
		}
	}
	
	public int KeepAliveInterval
	{
		get
		{
			return this.GetKeepAliveInterval();
		}
		set
		{
			this.SetKeepAliveInterval(value);
		}
	}
	
	public int ResponseTimeOut
	{
		get
		{
			return this.GetResponseTimeOut();
		}
		set
		{
			this.SetResponseTimeOut(value);
		}
	}
	
	public bool ImmediateResponse
	{
		get
		{
			return this.GetImmediateResponse();
		}
		set
		{
			this.SetImmediateResponse(value);
		}
	}
	
	public int ThrottleRate
	{
		get
		{
			return this.GetThrottleRate();
		}
		set
		{
			this.SetThrottleRate(value);
		}
	}
	
}
}
