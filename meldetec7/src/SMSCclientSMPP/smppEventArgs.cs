/*
 * Holds the data objects raised with SMPP events: received messages, query responses and cancel
 * responses. Each object takes all its values in the constructor and exposes them to COM through
 * the dual interface it implements, with no class interface generated. CommandStatus on a received
 * message is the only value that can still change after construction.
 */
using System;
using System.Runtime.InteropServices;
using meldetec;

namespace meldetec.SMPP
{
/// <summary>
/// Keeps one received SMPP message, including each address's DTON/DNPI and OTON/ONPI values as
/// plain integers.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("22011F72-C9BA-4811-94A8-BBF9C21AFD87")]
[ComVisible(true)]
public class smppMessageReceivedEventArgs : System.EventArgs, ISmppMessageReceivedEventArgs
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
	private string serviceType;
	private string extendedParameters;
	private int commandStatus;


	/// <summary>
	/// Every value is stored exactly as passed, with no null check or range check.
	/// </summary>
	public smppMessageReceivedEventArgs(string aDestination, int aDTON, int aDNPI, string aOriginator, int aOTON, int aONPI, string aContent, meldetec.EncodingEnum aEncoding, string aUserDataHeader, string aServiceType, string aExtendedParameters, int aCommandStatus) : base()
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
		serviceType =  aServiceType;
		extendedParameters =  aExtendedParameters;
		commandStatus =  aCommandStatus;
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

	public string ServiceType{
		get {
		return this.serviceType ; }}

	public string ExtendedParameters{
		get {
		return this.extendedParameters ; }}

	/// <summary>
	/// The only setter in these classes, so an event handler can overwrite the status that was
	/// passed to the constructor.
	/// </summary>
	public int CommandStatus{
		get { return this.commandStatus; }
		set {this.commandStatus = value; }}
} // end smppMessageReceivedEventArgs


/// <summary>
/// Keeps the result of a query for one message, with the request's SequenceNumber so the response
/// can be matched to it.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("9A3DC572-5584-4813-97FB-AA04DC59D490")]
[ComVisible(true)]
public class smppQueryResponseReceivedEventArgs : System.EventArgs, ISmppQueryResponseReceivedEventArgs
{

	private uint sequenceNumber;
	private string messageID;
	private System.DateTime finalDate;
	private int messageState;
	private int networkErrorCode;


	/// <summary>
	/// Stores the values as given; FinalDate is a plain DateTime with no separate marker for a
	/// missing date.
	/// </summary>
	public smppQueryResponseReceivedEventArgs(uint aSequenceNumber, string aMessageID, System.DateTime aFinalDate, int aMessageState, int aNetworkErrorCode) : base()
	{
		sequenceNumber =  aSequenceNumber;
		messageID =  aMessageID;
		finalDate =  aFinalDate;
		messageState =  aMessageState;
		networkErrorCode =  aNetworkErrorCode;
	}

	public uint SequenceNumber{
		get {
		return this.sequenceNumber ; }}

	public string MessageID{
		get {
		return this.messageID ; }}

	public System.DateTime FinalDate{
		get {
		return this.finalDate ; }}

	public int MessageState{
		get {
		return this.messageState ; }}

	public int NetworkErrorCode{
		get {
		return this.networkErrorCode ; }}
} // end smppQueryResponseReceivedEventArgs


/// <summary>
/// Pairs a cancel request's SequenceNumber with the integer status returned for it.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[Guid("D4C44856-1C75-41b4-9818-946B2766705C")]
public class smppCancelResponseReceivedEventArgs : System.EventArgs, ISmppCancelResponseReceivedEventArgs
{

	private uint sequenceNumber;
	private int status;


	public smppCancelResponseReceivedEventArgs(uint aSequenceNumber, int aStatus) : base()
	{
		sequenceNumber =  aSequenceNumber;
		status =  aStatus;
	}

	public uint SequenceNumber{
		get {
		return this.sequenceNumber ; }}

	public int Status{
		get {
		return this.status ; }}
} // end smppCancelResponseReceivedEventArgs

} // end namespace
