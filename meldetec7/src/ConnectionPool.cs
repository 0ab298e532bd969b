using System;
using System.Collections.Generic;

internal sealed class ConnectionPool
{
    private Dictionary<int, Connection> Conns;
    private Object csLock;

    public ConnectionPool()
    {
        this.Conns = new Dictionary<int, Connection>();
        this.csLock = new Object();
    }

    public void Clear()
    {
        this.ExpireAll();
        lock (this.csLock)
        {
            this.Conns.Clear();
        }
    }

    public void AddEntry(int id)
    {
        lock (this.csLock)
        {
            this.Conns.Add(id, new Connection(default(PacketBase), true, false, null));
        } 
    }

    public void SetHandler(int id, PacketBase p)
    {
        lock (this.csLock)
        {
            if (this.Conns.ContainsKey(id))
            {
                this.Conns[id].Packet = p;
                this.Conns[id].Notify();
            }
        } 
    }

    public void ExpireAll()
    {
        lock (this.csLock)
        {
            foreach (Connection p in this.Conns.Values)
            {
                p.Notify();
            }
        } 
    }

    public OperationResult TakeEntry(int id, int msec, ref Connection rConn)
    {
        Connection lConn;
        lock (this.csLock)
        {
            if (!this.Conns.TryGetValue(id, out lConn))
            {
                return OperationResult.SessionDestroyed;
            }
        }
        OperationResult lResult = lConn.Wait(msec);
        lock (this.csLock)
        {
            if (this.Conns.ContainsKey(id))
            {
                rConn = this.Conns[id];
                this.Conns.Remove(id);
            }
            else
            {
                lResult = OperationResult.SessionDestroyed;
            }
        }
        return lResult;
    }
}
