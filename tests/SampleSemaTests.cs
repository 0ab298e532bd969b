using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class SampleSemaTests
{
    /// <summary>
    /// Runs the form's message loop between checks, so the log can change while this thread waits;
    /// gives up after 100 rounds of 50 ms.
    /// </summary>
    static void PumpUntil(MainFormProbe probe, params string[] parts)
    {
        for (int i = 0; i < 100 && !Array.TrueForAll(parts, probe.Log.Contains); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.All(parts, part => Assert.Contains(part, probe.Log));
    }

    sealed class MainFormProbe
    {
        public readonly sampleSEMA.MainForm Form = new sampleSEMA.MainForm();
        public string Log => Form.Log.Text;
    }

    [Fact]
    public void ButtonsDriveTheSemaClientAndTheLogShowsEverything()
    {
        using (var smsc = new Smsc("sema"))
        {
            var probe = new MainFormProbe();
            var form = probe.Form;
            form.Show();
            form.Port.Text = smsc.Port.ToString();
            form.ConnectButton.PerformClick();
            form.InitializeButton.PerformClick();
            form.Destination.Text = "2000";
            form.StatusReport.Checked = true;
            form.SubmitButton.PerformClick();
            form.SubmitAsyncButton.PerformClick();
            PumpUntil(probe, "call: Connected", "call: Initialized", "call: Message submited", "+ OperationReference: ",
                "event: Message received", "+ Originator: 2000", "event: Status Report received");
            // An empty destination makes the submit fail with error 3, the same code the client
            // returns directly.
            form.Destination.Text = "";
            form.SubmitButton.PerformClick();
            PumpUntil(probe, "Message submit failed. Error: 3");
            smsc.Dispose();
            PumpUntil(probe, "Disconnected. Reason:");
            form.Close();
        }
    }
}
