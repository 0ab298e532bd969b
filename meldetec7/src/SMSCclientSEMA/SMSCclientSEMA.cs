using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using meldetec;

namespace meldetec.SEMA
{
#region Event Arguments

/// <summary>
/// Interface to semaMessageReceivedEventArgs Class
/// </summary>
[Guid("C39EA869-8393-42b4-BE91-3689032C0140")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ISemaMessageReceivedEventArgs {

	/// <summary>
	/// Destination
	/// </summary>
	string Destination{ get;}

	/// <summary>
	/// DTON
	/// </summary>
	int DTON{ get;}

	/// <summary>
	/// DNPI
	/// </summary>
	int DNPI{ get;}

	/// <summary>
	/// Originator
	/// </summary>
	string Originator{ get;}

	/// <summary>
	/// OTON
	/// </summary>
	int OTON{ get;}

	/// <summary>
	/// ONPI
	/// </summary>
	int ONPI{ get;}

	/// <summary>
	/// Content
	/// </summary>
	string Content{ get;}

	/// <summary>
	/// Encoding
	/// </summary>
	EncodingEnum Encoding{ get;}

	/// <summary>
	/// UserDataHeader
	/// </summary>
	string UserDataHeader{ get;}

	/// <summary>
	/// TimeStamp
	/// </summary>
	DateTime TimeStamp{ get;}
}

[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("C05F6D16-6056-4ae5-84A7-E04D254FCC40")]
public class semaMessageReceivedEventArgs : System.EventArgs, ISemaMessageReceivedEventArgs
{

	private string destination;
	private int dton;
	private int dnpi;
	private string originator;
	private int oton;
	private int onpi;
	private string content;
	private meldetec.EncodingEnum encoding;
	private string userDataHeader;
	private System.DateTime timeStamp;


	public semaMessageReceivedEventArgs(string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, string aContent, meldetec.EncodingEnum aEncoding, string aUserDataHeader, System.DateTime aTimeStamp) : base()
	{
		destination =  aDestination;
		dton =  aDTON;
		dnpi =  aDNPI;
		originator =  aOriginator;
		oton =  aOTON;
		onpi =  aONPI;
		content =  aContent;
		encoding =  aEncoding;
		userDataHeader =  aUserDataHeader;
		timeStamp =  aTimeStamp;
	}

	public string Destination{
		get {
		return this.destination ; }}

	public int DTON{
		get {
		return this.dton ; }}

	public int DNPI{
		get {
		return this.dnpi ; }}

	public string Originator{
		get {
		return this.originator ; }}

	public int OTON{
		get {
		return this.oton ; }}

	public int ONPI{
		get {
		return this.onpi ; }}

	public string Content{
		get {
		return this.content ; }}

	public meldetec.EncodingEnum Encoding{
		get {
		return this.encoding ; }}

	public string UserDataHeader{
		get {
		return this.userDataHeader ; }}

	public System.DateTime TimeStamp{
		get {
		return this.timeStamp ; }}
} // end semaMessageReceivedEventArgs

/// <summary>
/// Interface to semaStatusReportReceivedEventArgs Class
/// </summary>
[Guid("27011B60-9968-4d4e-8312-D17783B0E881")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ISemaStatusReportReceivedEventArgs {

	/// <summary>
	/// MessageID
	/// </summary>
	string MessageID{ get;}

	/// <summary>
	/// MessageTimeStamp
	/// </summary>
	DateTime MessageTimeStamp{ get;}

	/// <summary>
	/// Destination
	/// </summary>
	string Destination{ get;}

	/// <summary>
	/// DTON
	/// </summary>
	int DTON{ get;}

	/// <summary>
	/// DNPI
	/// </summary>
	int DNPI{ get;}

	/// <summary>
	/// Originator
	/// </summary>
	string Originator{ get;}

	/// <summary>
	/// OTON
	/// </summary>
	int OTON{ get;}

	/// <summary>
	/// ONPI
	/// </summary>
	int ONPI{ get;}

	/// <summary>
	/// MessageStatus
	/// </summary>
	int MessageStatus{ get;}

	/// <summary>
	/// DeliveryFailureReason
	/// </summary>
	int DeliveryFailureReason{ get;}

	/// <summary>
	/// SMSC Report Timestamp
	/// </summary>
	DateTime TimeStamp{ get;}
}

[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("97F45C62-D7AB-44e6-B765-92F6C885F363")]
public class semaStatusReportReceivedEventArgs : System.EventArgs, ISemaStatusReportReceivedEventArgs
{

	private string messageID;
	private System.DateTime messageTimeStamp;
	private string destination;
	private int dton;
	private int dnpi;
	private string originator;
	private int oton;
	private int onpi;
	private int messageStatus;
	private int deliveryFailureReason;
	private System.DateTime timeStamp;


	public semaStatusReportReceivedEventArgs(string aMessageID, System.DateTime aMessageTimeStamp, string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, int aMessageStatus, int aDeliveryFailureReason, System.DateTime aTimeStamp) : base()
	{
		messageID =  aMessageID;
		messageTimeStamp =  aMessageTimeStamp;
		destination =  aDestination;
		dton =  aDTON;
		dnpi =  aDNPI;
		originator =  aOriginator;
		oton =  aOTON;
		onpi =  aONPI;
		messageStatus =  aMessageStatus;
		deliveryFailureReason =  aDeliveryFailureReason;
		timeStamp =  aTimeStamp;
	}

	public string MessageID{
		get {
		return this.messageID ; }}

	public System.DateTime MessageTimeStamp{
		get {
		return this.messageTimeStamp ; }}

	public string Destination{
		get {
		return this.destination ; }}

	public int DTON{
		get {
		return this.dton ; }}

	public int DNPI{
		get {
		return this.dnpi ; }}

	public string Originator{
		get {
		return this.originator ; }}

	public int OTON{
		get {
		return this.oton ; }}

	public int ONPI{
		get {
		return this.onpi ; }}

	public int MessageStatus{
		get {
		return this.messageStatus ; }}

	public int DeliveryFailureReason{
		get {
		return this.deliveryFailureReason ; }}

	public System.DateTime TimeStamp{
		get {
		return this.timeStamp ; }}
} // end semaStatusReportReceivedEventArgs


/// <summary>
/// Interface to semaSubmitResponseAsyncReceivedEventArgs Class
/// </summary>
[Guid("C10F2811-B53C-406f-A93B-38CDA31EDF13")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ISemaSubmitResponseAsyncReceivedEventArgs {

	/// <summary>
	/// OperationReference
	/// </summary>
	uint OperationReference{ get;}

	/// <summary>
	/// Status
	/// </summary>
	int Status{ get;}

	/// <summary>
	/// MessageID
	/// </summary>
	string MessageID{ get;}

	/// <summary>
	/// TimeStamp
	/// </summary>
	DateTime TimeStamp{ get;}
}

[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("63C9E43D-47C7-4d7c-AA46-85CBA3781225")]
public class semaSubmitResponseAsyncReceivedEventArgs : System.EventArgs, ISemaSubmitResponseAsyncReceivedEventArgs
{

	private uint operationReference;
	private int status;
	private string messageID;
	private System.DateTime timeStamp;


	public semaSubmitResponseAsyncReceivedEventArgs(uint aOperationReference, int aStatus, string aMessageID, System.DateTime aTimeStamp) : base()
	{
		operationReference =  aOperationReference;
		status =  aStatus;
		messageID =  aMessageID;
		timeStamp =  aTimeStamp;
	}

	public uint OperationReference{
		get {
		return this.operationReference ; }}

	public int Status{
		get {
		return this.status ; }}

	public string MessageID{
		get {
		return this.messageID ; }}

	public System.DateTime TimeStamp{
		get {
		return this.timeStamp ; }}
} // end semaSubmitResponseAsyncReceivedEventArgs



#endregion Event Arguments

#region .NET Component

// component class
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[System.Drawing.ToolboxBitmap(typeof(SMSCclientSEMA), "SMSCclientSEMA")]
[ComSourceInterfaces(typeof(ISMSCclientSEMAEventsDisp),typeof(ISMSCclientSEMAEvents))]
[Guid("DD6BE12E-16B2-4e2c-A899-C91D69B9EAEB")]
[ToolboxItem(true)]
[DesignTimeVisible(true)]
public class SMSCclientSEMA : System.ComponentModel.Component, ISMSCclientSEMA
{

	private SemaClient client;

	/// <summary>
	/// Connection of TCP has been closed.
	/// </summary>
	public event tcpDisconnectedEvent OnTcpDisconnected;

	/// <summary>
	/// An SMS has been received.
	/// </summary>
	public event semaMessageReceivedEvent OnSemaMessageReceived;

	/// <summary>
	/// The server has sent an asynchronous response to SubmitMessage.
	/// </summary>
	public event semaSubmitResponseAsyncReceivedEvent OnSemaSubmitResponseAsyncReceived;

	/// <summary>
	/// A delivery confirmation/failure has been received.
	/// </summary>
	public event semaStatusReportReceivedEvent OnSemaStatusReportReceived;

	public SMSCclientSEMA() : base()
	{
		client = new SemaClient();
		client.SetMessageReceivedCallback(new Cimd2MessageHandler(this.HandleMessageReceived));
		client.SetSubmitResponseAsyncCallback(new StatusReportHandler(this.HandleSubmitResponseAsync));
		client.SetStatusReportCallback(new DeliveryReportHandler(this.HandleStatusReportReceived));
		client.SetTcpDisconnectedCallback(new IntegerEventHandler(this.HandleTcpDisconnected));
	}

	private void HandleTcpDisconnected(object sender, int reason)
	{
		if(OnTcpDisconnected != null)
		{
			System.Delegate [] invocationList = OnTcpDisconnected?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new tcpDisconnectedEventArgs(reason)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new tcpDisconnectedEventArgs(reason)});
					}
				}
			}
		}
	}

	private void HandleMessageReceived(object sender, string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, string aContent, DataCoding aEncoding, string aUserDataHeader, System.DateTime aTimeStamp)
	{
		if(OnSemaMessageReceived != null)
		{
			System.Delegate [] invocationList = OnSemaMessageReceived?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new semaMessageReceivedEventArgs(aDestination, aDTON, aDNPI, aOriginator, aOTON, aONPI, aContent, (meldetec.EncodingEnum)aEncoding, aUserDataHeader, aTimeStamp)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new semaMessageReceivedEventArgs(aDestination, aDTON, aDNPI, aOriginator, aOTON, aONPI, aContent, (meldetec.EncodingEnum)aEncoding, aUserDataHeader, aTimeStamp)});
					}
				}
			}
		}
	}

	private void HandleSubmitResponseAsync(object sender, uint aOperationReference, int aStatus, string aMessageID, System.DateTime aTimeStamp)
	{
		if(OnSemaSubmitResponseAsyncReceived != null)
		{
			System.Delegate [] invocationList = OnSemaSubmitResponseAsyncReceived?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new semaSubmitResponseAsyncReceivedEventArgs(aOperationReference, aStatus, aMessageID, aTimeStamp)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new semaSubmitResponseAsyncReceivedEventArgs(aOperationReference, aStatus, aMessageID, aTimeStamp)});
					}
				}
			}
		}
	}

	private void HandleStatusReportReceived(object sender, string aMessageID, System.DateTime aMessageTimeStamp, string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, int aMessageStatus, int aDeliveryFailureReason, System.DateTime aTimeStamp)
	{
		if(OnSemaStatusReportReceived != null)
		{
			System.Delegate [] invocationList = OnSemaStatusReportReceived?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new semaStatusReportReceivedEventArgs(aMessageID, aMessageTimeStamp, aDestination, aDTON, aDNPI, aOriginator, aOTON, aONPI, aMessageStatus, aDeliveryFailureReason, aTimeStamp)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new semaStatusReportReceivedEventArgs(aMessageID, aMessageTimeStamp, aDestination, aDTON, aDNPI, aOriginator, aOTON, aONPI, aMessageStatus, aDeliveryFailureReason, aTimeStamp)});
					}
				}
			}
		}
	}

	protected bool GetConnected()
	{
		return client.Connected();
	}

	protected int GetKeepAliveInterval()
	{
		return client.KeepAliveInterval();
	}

	protected void SetKeepAliveInterval(int Value)
	{
		client.SetKeepAliveInterval(Value);
	}

	protected int GetResponseTimeOut()
	{
		return client.ResponseTimeOut();
	}

	protected void SetResponseTimeOut(int Value)
	{
		client.SetResponseTimeOut(Value);
	}

	protected bool GetImmediateResponse()
	{
		return client.ImmediateResponse();
	}

	protected void SetImmediateResponse(bool Value)
	{
		client.SetImmediateResponse(Value);
	}

	public int tcpConnect(string RemoteHost, int RemotePort)
	{
		return client.tcpConnect(ConversionHelpers.EmptyIfNull(RemoteHost),RemotePort,"");
	}

	public void tcpDisconnect()
	{
		client.tcpDisconnect();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			tcpDisconnect();
		base.Dispose(disposing);
	}

	public int semaInitializeSession(string Originator, int TON, int NPI)
	{
		return client.semaInitializeSession(ConversionHelpers.EmptyIfNull(Originator),TON,NPI);
	}

	public int semaSubmitMessage(string Destination, string Originator, int OTON, int ONPI, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, out string MessageID, out System.DateTime TimeStamp)
	{
		return client.semaSubmitMessage(ConversionHelpers.EmptyIfNull(Destination),ConversionHelpers.EmptyIfNull(Originator),OTON,ONPI,ConversionHelpers.EmptyIfNull(Content),(DataCoding)Encoding,ConversionHelpers.EmptyIfNull(UserDataHeader),Options,out MessageID,out TimeStamp);
	}

	public int semaSubmitMessageAsync(string Destination, string Originator, int OTON, int ONPI, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, out uint OperationReference)
	{
		return client.semaSubmitMessageAsync(ConversionHelpers.EmptyIfNull(Destination),ConversionHelpers.EmptyIfNull(Originator),OTON,ONPI,ConversionHelpers.EmptyIfNull(Content),(DataCoding)Encoding,ConversionHelpers.EmptyIfNull(UserDataHeader),Options,out OperationReference);
	}

	/// <summary>
	/// Currently connection status
	/// </summary>
	public bool Connected{
		get {
			return GetConnected();
	}
	}

	///<summary>
	/// KeepAliveInterval property
	///</summary>
	public int KeepAliveInterval{
		get {
			return GetKeepAliveInterval();
	}
	set {
		SetKeepAliveInterval(value);
	}
	}

	///<summary>
	/// ResponseTimeOut property
	///</summary>
	public int ResponseTimeOut{
		get {
			return GetResponseTimeOut();
	}
	set {
		SetResponseTimeOut(value);
	}
	}

	///<summary>
	/// ImmediateResponse property
	///</summary>
	public bool ImmediateResponse{
		get {
			return GetImmediateResponse();
	}
	set {
		SetImmediateResponse(value);
	}
	}
} // end SMSCclientSEMA

#endregion .NET Component

} // end namespace
