using System;
using System.Collections.Generic;

/// <summary>
/// Table of pending requests keyed by id. A caller registers an id, then blocks in TakeEntry until
/// SetResponse or ExpireAll notifies that entry, or the wait times out.
/// </summary>
internal sealed class ConnectionPool
{
    private Dictionary<int, Connection> Entries;
    private Object entriesLock;

    public ConnectionPool()
    {
        this.Entries = new Dictionary<int, Connection>();
        this.entriesLock = new Object();
    }

    public void Clear()
    {
        // Waiters are woken before the table is emptied. Their TakeEntry then finds the id gone
        // and reports SessionDestroyed.
        this.ExpireAll();
        lock (this.entriesLock)
        {
            this.Entries.Clear();
        }
    }

    public void AddEntry(int id)
    {
        lock (this.entriesLock)
        {
            // Dictionary.Add throws on a duplicate id, so an id must be taken before it is reused.
            this.Entries.Add(id, new Connection(default(PacketBase), true, false, null));
        } 
    }

    public void SetResponse(int id, PacketBase packet)
    {
        lock (this.entriesLock)
        {
            // A response for an unknown or already taken id is dropped.
            if (this.Entries.ContainsKey(id))
            {
                this.Entries[id].Packet = packet;
                this.Entries[id].Notify();
            }
        } 
    }

    public void ExpireAll()
    {
        lock (this.entriesLock)
        {
            foreach (Connection entry in this.Entries.Values)
            {
                entry.Notify();
            }
        } 
    }

    public OperationResult TakeEntry(int id, int msec, ref Connection taken)
    {
        Connection entry;
        lock (this.entriesLock)
        {
            if (!this.Entries.TryGetValue(id, out entry))
            {
                return OperationResult.SessionDestroyed;
            }
        }
        // The wait runs outside the lock. Holding the lock here would stop SetResponse from
        // notifying the entry until the timeout.
        OperationResult result = entry.Wait(msec);
        lock (this.entriesLock)
        {
            // An id removed during the wait overrides the wait result with SessionDestroyed.
            // Otherwise the entry is handed out, removed and closed, whatever Wait returned, so
            // each id is taken at most once.
            if (this.Entries.ContainsKey(id))
            {
                taken = this.Entries[id];
                this.Entries.Remove(id);
                taken.Close();
            }
            else
            {
                result = OperationResult.SessionDestroyed;
            }
        }
        return result;
    }
}
