using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>Runs one SMSC stand-in from stubs/ on a free port of this machine and keeps what it prints.</summary>
public sealed class Smsc : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    public int Port { get; }

    public Smsc(string protocol, params string[] arguments)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the output folder until a folder with stubs/ is found.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root);
        var info = new ProcessStartInfo("node", $"\"{Path.Combine(root, "stubs", protocol + ".js")}\" --port 0 {string.Join(" ", arguments)}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        process = Process.Start(info);
        // The first line is read before the reader thread starts, so the thread cannot take it.
        string first = process.StandardOutput.ReadLine();
        Port = int.Parse(first.Split(' ')[1]);
        new Thread(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
                lock (lines) lines.Add(line);
        }) { IsBackground = true }.Start();
    }

    /// <summary>Waits until the stand-in has printed a line that contains all the given parts.</summary>
    public string WaitFor(params string[] parts)
    {
        // 100 rounds of 50 ms, about five seconds; any line printed since start counts, even one
        // before this call.
        for (int i = 0; i < 100; i++)
        {
            lock (lines)
            {
                string found = lines.FirstOrDefault(l => parts.All(l.Contains));
                if (found != null)
                    return found;
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException("the stand-in printed no line with " + string.Join(", ", parts));
    }

    public int Count(params string[] parts)
    {
        lock (lines) return lines.Count(l => parts.All(l.Contains));
    }

    public void Pause() => Signal("STOP");

    /// <summary>
    /// Uses the system kill command with a signal name, such as STOP or CONT.
    /// </summary>
    void Signal(string name) => Process.Start("kill", $"-{name} {process.Id}").WaitForExit();

    public void Dispose()
    {
        if (!process.HasExited)
        {
            Signal("CONT");
            process.Kill();
        }
        process.WaitForExit();
    }
}

static class Wait
{
    /// <summary>Waits up to five seconds for a condition, such as an event having come.</summary>
    public static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        // Checked once more after the loop, so a change during the last sleep still counts.
        if (!condition())
            throw new TimeoutException("the condition was not met in time");
    }
}
