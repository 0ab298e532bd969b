/*
 * Wraps a Cimd2Client in a COM-visible component that can be placed on a designer toolbox, and
 * turns the client's callbacks into .NET events that carry read-only event-args objects. The
 * constructor creates the client and registers three handlers on it. Each handler loops over the
 * event's subscribers and posts the call through ISynchronizeInvoke.BeginInvoke when the
 * subscriber's target supports it, or else calls it directly on the client's calling thread.
 * Connect, session, submit and property calls pass straight through to the same client, with most
 * string arguments turned from null into empty strings first.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using meldetec;


namespace meldetec.CIMD2
{
/// <summary>
/// Interface to CIMD2MessageReceivedEventArgs Class
/// </summary>
[Guid("9116682D-B94C-4f07-9940-F42A66FC3924")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ICimd2MessageReceivedEventArgs {

	/// <summary>
	/// Destination
	/// </summary>
	string Destination{ get;}

	/// <summary>
	/// Originator
	/// </summary>
	string Originator{ get;}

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
	/// CIMD2 message server timestamp
	/// </summary>
	DateTime TimeStamp{ get;}

	/// <summary>
	/// Extended Parameters
	/// </summary>
	string ExtendedParameters{ get;}
}

/// <summary>
/// Snapshot of one received message, filled only by the constructor and read through the dual
/// interface; with ClassInterfaceType.None, COM clients see only ICimd2MessageReceivedEventArgs
/// members.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("31548FA8-B4E3-4085-AB8B-0C0530A58E16")]
public class cimd2MessageReceivedEventArgs : System.EventArgs, ICimd2MessageReceivedEventArgs
{

	private string destination;
	private string originator;
	private string content;
	private meldetec.EncodingEnum encoding;
	private string userDataHeader;
	private System.DateTime timeStamp;
	private string extendedParameters; // ExtendedParameters


	/// <summary>
	/// Stores every argument exactly as given, without null checks or copying;
	/// HandleMessageReceived builds a separate instance for each subscriber.
	/// </summary>
	public cimd2MessageReceivedEventArgs(string aDestination, string aOriginator, string aContent, meldetec.EncodingEnum aEncoding, string aUserDataHeader, System.DateTime aTimeStamp, string aExtendedParameters) : base()
	{
		destination =  aDestination;
		originator =  aOriginator;
		content =  aContent;
		encoding =  aEncoding;
		userDataHeader =  aUserDataHeader;
		timeStamp =  aTimeStamp;
		extendedParameters =  aExtendedParameters;
	}

	public string Destination{
		get {
		return this.destination ; }}

	public string Originator{
		get {
		return this.originator ; }}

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

	public string ExtendedParameters{
		get {
		return this.extendedParameters ; }}
} // end CIMD2MessageReceivedEventArgs

/// <summary>
/// Interface to CIMD2StatusReportReceivedEventArgs Class
/// </summary>
[Guid("D00CBD1D-83B2-4b05-A7AD-4DDBFFE4633F")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface ICimd2StatusReportReceivedEventArgs {

	/// <summary>
	/// MessageTimeStamp
	/// </summary>
	DateTime MessageTimeStamp{ get;}

	/// <summary>
	/// Destination
	/// </summary>
	string Destination{ get;}

	/// <summary>
	/// StatusCode
	/// </summary>
	int StatusCode{ get;}

	/// <summary>
	/// StatusErrorCode
	/// </summary>
	int StatusErrorCode{ get;}
	/// <summary>
	/// CIMD2 message server timestamp
	/// </summary>
	DateTime TimeStamp{ get;}
}

/// <summary>
/// Snapshot of one delivery status report, exposed to COM only through
/// ICimd2StatusReportReceivedEventArgs.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("F271C15C-F669-4876-8B61-EB27A0C5B727")]
public class cimd2StatusReportReceivedEventArgs : System.EventArgs, ICimd2StatusReportReceivedEventArgs
{

	private System.DateTime messageTimeStamp;
	private string destination;
	private int statusCode;
	private int statusErrorCode;
	private System.DateTime timeStamp;


	public cimd2StatusReportReceivedEventArgs(System.DateTime aMessageTimeStamp, string aDestination, int aStatusCode, int aStatusErrorCode, System.DateTime aTimeStamp) : base()
	{
		messageTimeStamp =  aMessageTimeStamp;
		destination =  aDestination;
		statusCode =  aStatusCode;
		statusErrorCode =  aStatusErrorCode;
		timeStamp =  aTimeStamp;
	}

	public System.DateTime MessageTimeStamp{
		get {
		return this.messageTimeStamp ; }}

	public string Destination{
		get {
		return this.destination ; }}

	public int StatusCode{
		get {
		return this.statusCode ; }}

	public int StatusErrorCode{
		get {
		return this.statusErrorCode ; }}

	public System.DateTime TimeStamp{
		get {
		return this.timeStamp ; }}
} // end CIMD2StatusReportReceivedEventArgs

// component class
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[System.Drawing.ToolboxBitmap(typeof(SMSCclientCIMD2), "SMSCclientCIMD2")]
[ComSourceInterfaces(typeof(ISMSCclientCIMD2EventsDisp),typeof(ISMSCclientCIMD2Events))]
[Guid("1CD3CC9A-F4F5-4b26-9375-36016351922F")]
[ToolboxItem(true)]
[DesignTimeVisible(true)]
public class SMSCclientCIMD2 : System.ComponentModel.Component, ISMSCclientCIMD2
{

	/// <summary>
	/// Created once in the constructor and never replaced, so every property, command and callback
	/// on this component works on the same connection.
	/// </summary>
	private Cimd2Client client;

	/// <summary>
	/// Connection of TCP has been closed.
	/// </summary>
	public event tcpDisconnectedEvent OnTcpDisconnected;

	/// <summary>
	/// An SMS has been received.
	/// </summary>
	public event cimd2MessageReceivedEvent OnCimd2MessageReceived;

	/// <summary>
	/// A delivery confirmation/failure has been received.
	/// </summary>
	public event cimd2StatusReportReceivedEvent OnCimd2StatusReportReceived;

	/// <summary>
	/// The callbacks are registered immediately after the client is created, so nothing the client
	/// raises can arrive before a handler is set.
	/// </summary>
	public SMSCclientCIMD2() : base()
	{
		client = new Cimd2Client();
		client.SetMessageReceivedCallback(new MessageReceivedHandler(this.HandleMessageReceived));
		client.SetStatusReportCallback(new SubmitResponseHandler(this.HandleStatusReportReceived));
		client.SetTcpDisconnectedCallback(new IntegerEventHandler(this.HandleTcpDisconnected));
	}

	/// <summary>
	/// Relays the client's disconnect notice as OnTcpDisconnected, with the integer reason wrapped
	/// in tcpDisconnectedEventArgs.
	/// </summary>
	private void HandleTcpDisconnected(object sender, int reason)
	{
		if(OnTcpDisconnected != null)
		{
			// Works on a copy of the invocation list, so subscribers added or removed during the
			// loop do not change this pass.
			System.Delegate [] invocationList = OnTcpDisconnected?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						// A handler whose target does not implement ISynchronizeInvoke fails this
						// cast with InvalidCastException. A static handler has a null target, so
						// the cast succeeds but BeginInvoke then throws a NullReferenceException.
						// Both exceptions land in the catch block below.
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						// BeginInvoke only queues the call on the target's thread and returns at
						// once, so the handler's own exceptions do not reach this try.
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new tcpDisconnectedEventArgs(reason)});
					}
					catch
					{
						// Runs the handler synchronously on the client's thread. DynamicInvoke
						// wraps a handler exception in TargetInvocationException, which leaves
						// this method, and later subscribers in the list are then not called.
						d.DynamicInvoke(new object[]{this,new tcpDisconnectedEventArgs(reason)});
					}
				}
			}
		}
	}

	/// <summary>
	/// Relays an incoming SMS as OnCimd2MessageReceived, using the same per-subscriber dispatch as
	/// HandleTcpDisconnected.
	/// </summary>
	private void HandleMessageReceived(object sender, string aDestination, string aOriginator, string aContent, DataCoding aEncoding, string aUserDataHeader, System.DateTime aTimeStamp, string aExtendedParameters)
	{
		if(OnCimd2MessageReceived != null)
		{
			System.Delegate [] invocationList = OnCimd2MessageReceived?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						// The DataCoding value is cast to EncodingEnum by its number, so a value
						// with no matching EncodingEnum member arrives unchanged as a bare number.
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new cimd2MessageReceivedEventArgs(aDestination, aOriginator, aContent, (meldetec.EncodingEnum)aEncoding, aUserDataHeader, aTimeStamp, aExtendedParameters)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new cimd2MessageReceivedEventArgs(aDestination, aOriginator, aContent, (meldetec.EncodingEnum)aEncoding, aUserDataHeader, aTimeStamp, aExtendedParameters)});
					}
				}
			}
		}
	}

	/// <summary>
	/// Relays a delivery report as OnCimd2StatusReportReceived. It uses the same marshal-or-direct
	/// dispatch, and every subscriber gets its own args object.
	/// </summary>
	private void HandleStatusReportReceived(object sender, System.DateTime aMessageTimeStamp, string aDestination, int aStatusCode, int aStatusErrorCode, System.DateTime aTimeStamp)
	{
		if(OnCimd2StatusReportReceived != null)
		{
			System.Delegate [] invocationList = OnCimd2StatusReportReceived?.GetInvocationList();
			if(invocationList != null)
			{
				for(int i = 0; i < invocationList.Length; i++)
				{
					System.Delegate d = invocationList[i];
					try
					{
						System.ComponentModel.ISynchronizeInvoke asynchronousInvoker = (System.ComponentModel.ISynchronizeInvoke)d.Target;
						asynchronousInvoker.BeginInvoke(d,new object[]{this,new cimd2StatusReportReceivedEventArgs(aMessageTimeStamp, aDestination, aStatusCode, aStatusErrorCode, aTimeStamp)});
					}
					catch
					{
						d.DynamicInvoke(new object[]{this,new cimd2StatusReportReceivedEventArgs(aMessageTimeStamp, aDestination, aStatusCode, aStatusErrorCode, aTimeStamp)});
					}
				}
			}
		}
	}

	/// <summary>
	/// The protected getters and setters only forward to the client and keep no state of their own,
	/// so each property read returns the client's current value.
	/// </summary>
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

	/// <summary>
	/// A null host becomes an empty string, the client gets an empty third argument, and its
	/// integer result is returned unchanged.
	/// </summary>
	public int tcpConnect(string RemoteHost, int RemotePort)
	{
		return client.tcpConnect(ConversionHelpers.EmptyIfNull(RemoteHost),RemotePort,"");
	}

	public void tcpDisconnect()
	{
		client.tcpDisconnect();
	}

	/// <summary>
	/// Disconnects only on an explicit Dispose (disposing true), not from a finalizer, and does so
	/// before the base component is released.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
			tcpDisconnect();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Null user ID or password is sent as an empty string; the client's integer result is passed
	/// back as is.
	/// </summary>
	public int cimd2InitializeSession(string UserID, string Password)
	{
		return client.cimd2InitializeSession(ConversionHelpers.EmptyIfNull(UserID),ConversionHelpers.EmptyIfNull(Password));
	}

	/// <summary>
	/// EncodingEnum is cast to DataCoding by its number, the reverse of the cast in
	/// HandleMessageReceived, so the two enums must keep the same numbering. ExtendedParameters is
	/// handed over as given, and TimeStamp is whatever the client writes to its out parameter.
	/// </summary>
	public int cimd2SubmitMessage(string Destination, string Originator, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, string ExtendedParameters, out System.DateTime TimeStamp)
	{
		return client.cimd2SubmitMessage(ConversionHelpers.EmptyIfNull(Destination),ConversionHelpers.EmptyIfNull(Originator),ConversionHelpers.EmptyIfNull(Content),(DataCoding)Encoding,ConversionHelpers.EmptyIfNull(UserDataHeader),Options,ExtendedParameters,out TimeStamp);
	}

	/// <summary>
	/// Calls the client's longer cimd2SubmitMessage overload, which also takes TariffClass and
	/// ServiceDescription, and turns nulls in every string argument into empty strings.
	/// </summary>
	public int cimd2SubmitMessageEx(string Destination, string Originator, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, string TariffClass, string ServiceDescription, string ExtendedParameters, out System.DateTime TimeStamp)
	{
		return client.cimd2SubmitMessage(ConversionHelpers.EmptyIfNull(Destination),ConversionHelpers.EmptyIfNull(Originator),ConversionHelpers.EmptyIfNull(Content),(DataCoding)Encoding,ConversionHelpers.EmptyIfNull(UserDataHeader),Options,ConversionHelpers.EmptyIfNull(TariffClass),ConversionHelpers.EmptyIfNull(ServiceDescription),ConversionHelpers.EmptyIfNull(ExtendedParameters),out TimeStamp);
	}

	/// <summary>
	/// Currently connection status
	/// </summary>
	public bool Connected{
		// Queried from the client on every read, never cached, so it can change between two reads
		// without any event.
		get {
			return GetConnected();
	}
	}

	///<summary>
	/// KeepAliveInterval property
	///</summary>
	public int KeepAliveInterval{
		// The value is read from and written to the client directly; no range check is done here.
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
		// Like KeepAliveInterval, any value is passed to the client unchecked.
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
		// Stored only in the client; this component keeps no copy.
		get {
			return GetImmediateResponse();
	}
	set {
		SetImmediateResponse(value);
	}
	}
} // end SMSCclientCIMD2

} // end namespace
