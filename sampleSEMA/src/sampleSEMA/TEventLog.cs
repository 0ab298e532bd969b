/*
 * Formats connection, initialization, message-submission, message-receipt, status-report and
 * raw-frame notifications as timestamped lines appended to a text box supplied at construction.
 * Each public Add...Event method builds a short message and, where needed, a detail string whose
 * entries are separated by CR. The protected AddEvent core then writes one header line plus one
 * indented line per CR-separated entry. Shorter overloads pass "" or DateTime.MinValue for values
 * they lack, and the full overloads read those as "leave this entry out".
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using meldetec;

namespace EventLog {
	#region TEventLog
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TEventLog
	{
		/// <summary>
		/// Builders append CR after every detail entry, and AddEvent splits on it, so a value that
		/// itself contains CR also becomes several detail lines.
		/// </summary>
		internal const char CR='\r';

		/// <summary>
		/// Set once by the constructor; every event is appended here, so logging needs a
		/// constructed instance.
		/// </summary>
		private TextBox   FLogWindow;

		/// <summary>
		/// Local time as two-digit year, month, day, a dash and 24-hour hours, minutes and seconds,
		/// wrapped in square brackets; it prefixes each header line.
		/// </summary>
		private string  LogTimeStamp()
		{
      return DateTime.Now.ToString("[yyMMdd-HHmmss]");
		}


		/// <summary>
		/// Writes "[stamp] Operation: Msg" and then, when Details is non-empty, one "   + entry"
		/// line per CR-separated part; Details "A\rB" gives two extra lines, "   + A" and "   + B".
		/// </summary>
		protected void   AddEvent(string Operation,string Msg,string Details,TEventDirection Direction)
      {
      string[]   a = null;
      int        c;

      // Separate detais
      if (Details != "")
         a = Details.Split(CR);

      // Add main  string
      FLogWindow.AppendText(LogTimeStamp()+" "+Operation+": "+Msg+Environment.NewLine);

      // Add details string (if present)
      if (a != null)
         {
         // Every part is written, so an empty part between two CRs still yields a bare "   + "
         // line.
         for (c=0;c<=a.Length-1;c++)
             FLogWindow.AppendText("   + "+a[c]+Environment.NewLine);
         }
		}
   //---------------------------------------------------------------------------

		protected void   AddEvent(string Operation,string Msg,string Details)
		{
     // Callers that give no direction are logged as outgoing.
     AddEvent(Operation,Msg,Details,TEventDirection.edOutgoing);
    }
   //---------------------------------------------------------------------------

		protected void   AddEvent(string Operation,string Msg)
		{
     // No details, so only the header line is written.
     AddEvent(Operation,Msg,"",TEventDirection.edOutgoing);
    }
    //---------------------------------------------------------------------------

		public TEventLog(TextBox LogWindow)
        {
        // Keeps a reference to the caller's text box rather than a copy.
        FLogWindow=LogWindow;

        // Calling MELDETEC3.Connected method inside event handler will raise 'illegal cross-thread' exception
        // To avoid this, the following line is mandatory
        Control.CheckForIllegalCrossThreadCalls=false;
       }
	 //..........................................................................

    public void AddConnectedEvent()
       {
       AddEvent("call","Connected");
       }
     //...........................................................................

    public void AddConnectionErrorEvent(int ErrorCode)
       {
       AddEvent("call","Connection Failed. Error: "+ErrorCode.ToString());
       }
     //...........................................................................

    public void AddDisconnectedEvent(int Reason)
       {
       AddEvent("call","Disconnected. Reason: "+Reason.ToString());
       }
     //...........................................................................

    public void AddInitializedEvent()
       {
       AddEvent("call","Initialized");
       }
     //...........................................................................

    public void AddInitializationErrorEvent(int ErrorCode)
       {
       AddEvent("call","Initialization failed. Error: "+ErrorCode.ToString());
       }
     //...........................................................................

    public void AddMessageSubmitedEvent(string MessageID,DateTime TimeStamp,string Label)
       {
       // Collects the optional ID and timestamp entries; "" or MinValue means that entry is
       // skipped.
       string   s="";

       if (MessageID != "")
          {
          // A non-empty Label replaces the caption, so the ID and timestamp entries both carry the
          // same label.
          if (Label != "")
             s+=Label+": "+MessageID+"\r";
          else
             s+="MessageID: "+MessageID+"\r";
          }
       if (TimeStamp != DateTime.MinValue)
          {
          if (Label != "")
             s+=Label+": "+TimeStamp.ToString("yyyyMMddHHmmss")+"\r";
          else
             s+="TimeStamp: "+TimeStamp.ToString("yyyyMMddHHmmss")+"\r";
          }
       // Drops the trailing CR so no empty detail line follows; if both values were absent, s is
       // "" and only the header is logged.
       s=s.TrimEnd();

       AddEvent("call","Message submited",s);
       }
     //..........................................................................

    public void AddMessageSubmitedEvent(string MessageID,string Label)
       {
       // MinValue marks the timestamp as absent, so only the ID entry is logged.
       AddMessageSubmitedEvent(MessageID,DateTime.MinValue,Label);
       }
     //..........................................................................

    public void AddMessageSubmitedEvent(DateTime TimeStamp,string Label)
       {
       // An empty ID is skipped, so only the timestamp entry is logged.
       AddMessageSubmitedEvent("",TimeStamp,Label);
       }
     //..........................................................................

    public void AddMessageSubmissionErrorEvent(int ErrorCode)
       {
       AddEvent("call","Message submit failed. Error: "+ErrorCode.ToString());
       }
     //..........................................................................

    public void AddMessageReceivedEvent(string Destination,string Originator,string Content,
                                        EncodingEnum Encoding,string UserDataHeader,
                                        DateTime TimeStamp,string ExtendedParameters)

       {
       // Destination, Originator, Content and Encoding are always listed; UDH, TimeStamp and
       // ExtendedParameters appear only when given.
       string        s="";

       // Add main  string
       s+="Destination: "+Destination+"\r";
       s+="Originator: "+Originator+"\r";
       s+="Content: "+Content+"\r";
       s+="Encoding: "+Encoding.ToString()+"\r";
       if (UserDataHeader != "")
          s+="UDH: "+UserDataHeader+"\r";
       if (TimeStamp != DateTime.MinValue)
          s+="TimeStamp: "+TimeStamp.ToString("yyyyMMdd-HHmmss")+"\r";
       if (ExtendedParameters != "")
          s+="ExtendedParameters: "+ExtendedParameters+"\r";

       // TrimEnd also strips trailing whitespace from the last value, not only the final CR.
       s=s.TrimEnd();

       // Unlike the submission methods, this event is tagged as incoming.
       AddEvent("event","Message received",s,TEventDirection.edIncoming);
       }
     //..........................................................................

    public void AddMessageReceivedEvent(string Destination,string Originator,
												string Content,
												EncodingEnum Encoding,string UserDataHeader,
												string ExtendedParameters)
       {
       // Passes MinValue so the TimeStamp entry is omitted.
       AddMessageReceivedEvent(Destination,Originator,Content,
											  Encoding,UserDataHeader,
											  DateTime.MinValue,ExtendedParameters);
       }
     //..........................................................................

    public void AddStatusReportReceivedEvent(string MessageID,DateTime MessageTimeStamp,
 											  string Destination,string Originator,
 											  byte SMStatus,int FailureReason,DateTime TimeStamp)
       {
       // Destination, SMStatus and FailureReason are always listed; MessageID, both timestamps and
       // Originator only when present.
       string   s="";

       if (MessageID != "")
          s+="MessageID: "+MessageID+"\r";
       if (MessageTimeStamp != DateTime.MinValue)
          s+="MessageTimeStamp: "+MessageTimeStamp.ToString("yyyyMMdd-HHmmss")+"\r";
       s+="Destination: "+Destination+"\r";
       if (Originator != "")
          s+="Originator: "+Originator+"\r";
       s+="SMStatus: "+SMStatus.ToString()+"\r";
       s+="FailureReason: "+FailureReason.ToString()+"\r";
       if (TimeStamp != DateTime.MinValue)
          s+="TimeStamp: "+TimeStamp.ToString("yyyyMMdd-HHmmss")+"\r";
       s=s.TrimEnd();

       AddEvent("event","Status Report received",s,TEventDirection.edIncoming);
       }
     //..........................................................................

    public void AddStatusReportReceivedEvent(DateTime MessageTimeStamp,string Destination,
												 byte SMStatus,int FailureReason,DateTime TimeStamp)
       {
       // Empty ID and originator drop those entries.
       AddStatusReportReceivedEvent("",MessageTimeStamp,Destination,"",SMStatus,
												FailureReason,TimeStamp);
       }
     //..........................................................................

    public void AddStatusReportReceivedEvent(DateTime MessageTimeStamp,
												 string Destination,string Originator,
												 byte SMStatus,int FailureReason,DateTime TimeStamp)
       {
       // Only the message ID is dropped here.
       AddStatusReportReceivedEvent("",MessageTimeStamp,Destination,Originator,SMStatus,
												FailureReason,TimeStamp);
       }
     //..........................................................................

    public void AddStatusReportReceivedEvent(string MessageID,string Destination,string Originator,
												 byte SMStatus,int FailureReason)
       {
       // Both timestamps are MinValue, so neither timestamp entry is written.
       AddStatusReportReceivedEvent(MessageID,DateTime.MinValue,Destination,Originator,SMStatus,
												FailureReason,DateTime.MinValue);
       }
     //...........................................................................

    public void AddRAWReceivedEvent(UInt32 SequenceNumber,int CommandID,int CommandStatus,
																 string Payload)
       {
       // All four fields are always listed, in the fixed order below.
       string        s="";

			 s+="SequenceNumber: "+SequenceNumber.ToString()+"\r";
			 s+="CommandID: "+CommandID.ToString()+"\r";
			 s+="CommandStatus: "+CommandStatus.ToString()+"\r";
			 s+=	"Payload: "+Payload+"\r";

       // Removes the final CR so the last detail line is the payload.
       s=s.TrimEnd();

       AddEvent("event","RAW received",s,TEventDirection.edIncoming);
       }

   }

  //...........................................................................
   #endregion
 //===========================================================================.
}
