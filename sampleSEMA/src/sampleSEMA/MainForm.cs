using System;
using System.Net;
using System.Windows.Forms;

using meldetec;
using meldetec.SEMA;
using EventLog;

namespace sampleSEMA {
	/// <summary>
	/// The sample's main window: drives SMSCclientSEMA and logs each call and event through TEventLog.
	/// </summary>
	internal class MainForm : Form
	{
		private readonly SMSCclientSEMA FSema = new SMSCclientSEMA();
		private readonly TEventLog FLog;
		private readonly FlowLayoutPanel FPanel = new FlowLayoutPanel();

		internal readonly TextBox Host, Port, Originator, TON, NPI, Destination, Content, Log;
		internal readonly CheckBox StatusReport = new CheckBox();
		internal readonly Button ConnectButton, InitializeButton, SubmitButton, SubmitAsyncButton, DisconnectButton;

		public MainForm()
		{
			Text = "sampleSEMA";
			Width = 820;
			Height = 600;
			FPanel.Dock = DockStyle.Top;
			FPanel.Height = 120;
			Host = AddField("Host", IPAddress.Loopback.ToString());
			Port = AddField("Port", "7000");
			Originator = AddField("Originator", "1000");
			TON = AddField("TON", "1");
			NPI = AddField("NPI", "1");
			Destination = AddField("Destination", "");
			Content = AddField("Content", "Hello from sampleSEMA");
			StatusReport.Text = "Status report";
			FPanel.Controls.Add(StatusReport);
			ConnectButton = AddButton("Connect", OnConnect);
			InitializeButton = AddButton("Initialize", OnInitialize);
			SubmitButton = AddButton("Submit", OnSubmit);
			SubmitAsyncButton = AddButton("Submit async", OnSubmitAsync);
			DisconnectButton = AddButton("Disconnect", OnDisconnect);
			Log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
			Controls.Add(Log);
			// Added after Log so it is docked first. WinForms docks controls in reverse order of
			// addition, so the panel takes the top and Log fills what remains.
			Controls.Add(FPanel);
			FLog = new TEventLog(Log);

			FSema.OnTcpDisconnected += (sender, e) => FLog.AddDisconnectedEvent(e.Reason);
			FSema.OnSemaMessageReceived += (sender, e) =>
				FLog.AddMessageReceivedEvent(e.Destination, e.Originator, e.Content, e.Encoding, e.UserDataHeader, e.TimeStamp, "");
			FSema.OnSemaStatusReportReceived += (sender, e) =>
				FLog.AddStatusReportReceivedEvent(e.MessageID, e.MessageTimeStamp, e.Destination, e.Originator, (byte)e.MessageStatus, e.DeliveryFailureReason, e.TimeStamp);
			// Completes a submission made with Submit async. Status 0 means accepted; any other
			// status is logged as the error code.
			FSema.OnSemaSubmitResponseAsyncReceived += (sender, e) =>
			{
				if (e.Status == 0)
					FLog.AddMessageSubmitedEvent(e.MessageID, e.TimeStamp, "");
				else
					FLog.AddMessageSubmissionErrorEvent(e.Status);
			};
		}

		private TextBox AddField(string label, string value)
		{
			FPanel.Controls.Add(new Label { Text = label, AutoSize = true });
			// TON and NPI hold short numbers, so their boxes are narrower.
			TextBox box = new TextBox { Text = value, Width = label == "TON" || label == "NPI" ? 30 : 110 };
			FPanel.Controls.Add(box);
			return box;
		}

		private Button AddButton(string text, EventHandler handler)
		{
			Button button = new Button { Text = text, AutoSize = true };
			button.Click += handler;
			FPanel.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Passed as the submission options: the status report flag when checked, otherwise 0.
		/// </summary>
		private int Options => StatusReport.Checked ? (int)SubmitOptionEnum.soRequestStatusReport : 0;

		private void OnConnect(object sender, EventArgs e)
		{
			int result = FSema.tcpConnect(Host.Text, int.Parse(Port.Text));
			if (result == 0)
				FLog.AddConnectedEvent();
			else
				FLog.AddConnectionErrorEvent(result);
		}

		private void OnInitialize(object sender, EventArgs e)
		{
			int result = FSema.semaInitializeSession(Originator.Text, int.Parse(TON.Text), int.Parse(NPI.Text));
			if (result == 0)
				FLog.AddInitializedEvent();
			else
				FLog.AddInitializationErrorEvent(result);
		}

		private void OnSubmit(object sender, EventArgs e)
		{
			int result = FSema.semaSubmitMessage(Destination.Text, Originator.Text, int.Parse(TON.Text), int.Parse(NPI.Text),
				Content.Text, EncodingEnum.et7BitText, "", Options, out string messageId, out DateTime timeStamp);
			if (result == 0)
				FLog.AddMessageSubmitedEvent(messageId, timeStamp, "");
			else
				FLog.AddMessageSubmissionErrorEvent(result);
		}

		private void OnSubmitAsync(object sender, EventArgs e)
		{
			int result = FSema.semaSubmitMessageAsync(Destination.Text, Originator.Text, int.Parse(TON.Text), int.Parse(NPI.Text),
				Content.Text, EncodingEnum.et7BitText, "", Options, out uint reference);
			if (result == 0)
				FLog.AddMessageSubmitedEvent(reference.ToString(), "OperationReference");
			else
				FLog.AddMessageSubmissionErrorEvent(result);
		}

		private void OnDisconnect(object sender, EventArgs e)
		{
			FSema.tcpDisconnect();
			// Logged with reason 0 because this disconnect was requested here rather than by the
			// peer.
			FLog.AddDisconnectedEvent(0);
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
