using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

internal class SocketBase
{
    protected internal Socket NetSocket;
    protected internal Stream Stream;
    protected internal bool IsOpen;
    protected internal uint BytesIn;
    protected internal uint BytesOut;
    protected internal AddressFamilyKind Family;
    protected internal ProtocolType Protocol;
    protected internal SocketTypeKind Kind;
    protected internal int LastError;
    protected internal int WriteTimeout;
    protected internal int ReadTimeout;
    protected internal string LocalHost;
    protected internal string LocalPort;
    protected internal string RemoteHost;
    protected internal string RemotePort;

    internal SocketBase()
    {
        this.IsOpen = false;
        this.BytesIn = 0;
        this.BytesOut = 0;
        this.Family = default(AddressFamilyKind);
        this.Protocol = ProtocolType.IP;
        this.NetSocket = default(Socket);
        this.Stream = default(Stream);
        this.Kind = SocketTypeKind.CCSTYPE_TCP;
        this.WriteTimeout = 10;
        this.ReadTimeout = 10;
        this.Family = AddressFamilyKind.INET;
        this.Protocol = ProtocolType.IP;
        this.LocalHost = "";
        this.LocalPort = "";
        this.RemoteHost = "";
        this.RemotePort = "";
    }

    public class TransportKind
    {
        protected internal TransportKind()
        {
        }

        internal readonly static TransportKind Instance = new TransportKind();
    }

    private readonly static AddressFamily[] addressFamilies = new AddressFamily[] { AddressFamily.Unspecified, AddressFamily.Unix
        , AddressFamily.InterNetwork, AddressFamily.ImpLink, AddressFamily.Pup
        , AddressFamily.Chaos, AddressFamily.NS, AddressFamily.NS
        , AddressFamily.Iso, AddressFamily.Iso, AddressFamily.Ecma
        , AddressFamily.DataKit, AddressFamily.Ccitt, AddressFamily.Sna
        , AddressFamily.DecNet, AddressFamily.DataLink, AddressFamily.Lat
        , AddressFamily.HyperChannel, AddressFamily.AppleTalk, AddressFamily.VoiceView
        , AddressFamily.FireFox, AddressFamily.Unspecified, AddressFamily.Banyan, AddressFamily.Max };

    private readonly static SocketType[] socketTypes = new SocketType[] { SocketType.Stream, SocketType.Dgram, SocketType.Raw, SocketType.Rdm, SocketType.Seqpacket };

    protected internal void SetIsOpen(bool e)
    {
        if (e != this.IsOpen)
        {
            if (e)
                this.OpenSocket();
            else
                this.CloseSocket();
        }
    }

    protected internal void SetFamily(AddressFamilyKind e)
    {
        if (e != this.Family)
        {
            this.CloseSocket();
            this.Family = e;
        }
    }

    protected internal void SetProtocol(ProtocolType e)
    {
        if (e != this.Protocol)
        {
            this.CloseSocket();
            this.Protocol = e;
        }
    }

    protected internal void SetKind(SocketTypeKind e)
    {
        if (e != this.Kind)
        {
            this.CloseSocket();
            this.Kind = e;
        }
    }


    protected internal void SetBytesIn(uint e)
    {
        this.BytesIn = e;
    }

    protected internal void SetBytesOut(uint e)
    {
        this.BytesOut = e;
    }

    protected internal void SetLocalHost(string e)
    {
        if (e != this.LocalHost)
        {
            this.CloseSocket();
            this.LocalHost = e;
        }
    }

    protected internal void SetLocalPort(string e)
    {
        if (e != this.LocalPort)
        {
            this.CloseSocket();
            this.LocalPort = e;
        }
    }

    protected internal void SetRemoteHost(string e)
    {
        if (e != this.RemoteHost)
        {
            this.CloseSocket();
            this.RemoteHost = e;
        }
    }

    protected internal void SetRemotePort(string e)
    {
        if (e != this.RemotePort)
        {
            this.CloseSocket();
            this.RemotePort = e;
        }
    }

    protected internal bool BindLocal()
    {
        SocketBase a = this;
        this.LastError = 0;
        bool result = false;
        if (a.IsOpenState())
        {
            EndPoint p = a.ResolveEndPoint(this.LocalHost, this.LocalPort);

            try
            {
                this.NetSocket.Bind(p);
                result = true;
            }
            catch (SocketException ex)
            {
                this.LastError = ex.ErrorCode;
            }
        }

        return result;
    }

    protected internal void CompleteWrite(IAsyncResult e)
    {
        try
        {
            this.Stream.EndWrite(e);
        }
        catch (IOException)
        { }
    }

    protected bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    protected bool IgnoreCertificateErrors(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }

    protected bool AcceptAnyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }

    ~SocketBase()
    {
    }

    internal virtual void OpenSocket()
    {
        if (!this.IsOpen)
        {
            this.NetSocket = new Socket(addressFamilies[(int)Family], socketTypes[(int)this.Kind], Protocol);
            this.IsOpen = this.NetSocket != default(Socket);
            if (this.IsOpen)
            {
                this.BytesIn = 0;
                this.BytesOut = 0;
            }
        }
    }

    internal virtual void CloseSocket()
    {
        if (this.IsOpen)
        {
            this.NetSocket.Close();
            this.IsOpen = false;
        }
    }

    internal EndPoint ResolveEndPoint(string e, string l)
    {
        SocketBase a = this;
        return new IPEndPoint(a.ResolveAddress(e), a.ParsePort(l, ""));
    }

    internal string ResolveHostName(string e)
    {
        string result = null;

        var ior = Dns.GetHostEntry(e);
        if (ior != null)
            result = ior.HostName;

        return result;
    }

    internal IPAddress ResolveAddress(string e)
    {
        string address = null;

        if ("" != e)
        {
            char ch = e[0];

            if (ch == '+' | (ch >= '0' & ch <= '9'))
            {
                address = e;
            }
            else
            {
                var ior = Dns.GetHostEntry(e);
                if (ior != null)
                    address = ior.AddressList[0].ToString();
            }
        }
        else
            address = "0.0.0.0";

        return IPAddress.Parse(address);
    }

    internal ushort ParsePort(string e, string l)
    {
        ushort result = (ushort)0;
        if ("" != e)
            result = (ushort)System.Convert.ToInt32(e);
        return result;
    }

    internal int ReceiveBytes(ref byte[] e, int l, SocketFlags flags)
    {
        this.LastError = 0;
        try
        {
            return this.Stream.Read(e, 0, l);
        }
        catch (SocketException ex)
        {
            this.LastError = ex.ErrorCode;
            return this.GetLastError();
        }
        catch (Exception e2)
        {
            return -1;
        }
    }

    internal int SendBytes(byte[] e, int l, SocketFlags flags)
    {
        SocketBase a = this;
        this.LastError = 0;
        int result = 0;
        try
        {
            this.Stream.BeginWrite(e, 0, l, new AsyncCallback(this.CompleteWrite), this.Stream);
            this.BytesOut += (uint)result;
        }
        catch (SocketException ex)
        {
            this.LastError = ex.ErrorCode;
            result = a.GetLastError();
        }
        catch (IOException ex1)
        {
            if (ex1.InnerException is SocketException)
            {
                this.LastError = ((SocketException)ex1.InnerException).ErrorCode;
                result = a.GetLastError();
            }
            else
            {
                result = -4; // Unknown Error 
            }
        }

        return result;
    }

    public virtual SocketBase.TransportKind GetTransportKind()
    {
        return SocketBase.TransportKind.Instance;
    }

    internal int GetLastError()
    {
        return this.LastError;
    }

    internal int GetWriteTimeout()
    {
        return this.WriteTimeout;
    }

    internal void SetWriteTimeout(int e)
    {
        this.WriteTimeout = e;
    }

    internal int GetReadTimeout()
    {
        return this.ReadTimeout;
    }

    internal void SetReadTimeout(int e)
    {
        this.ReadTimeout = e;
    }

    internal bool IsOpenState()
    {
        return IsOpen;
    }

    internal void AssignOpenState(bool e)
    {
        SocketBase p = this;
        p.SetIsOpen(e);
    }

    internal uint GetBytesIn()
    {
        return this.BytesIn;
    }

    internal uint GetBytesOut()
    {
        return this.BytesOut;
    }


    internal string GetLocalHost()
    {
        return this.LocalHost;
    }

    internal void AssignLocalHost(string e)
    {
        SocketBase p = this;
        p.SetLocalHost(e);
    }

    internal string GetLocalPort()
    {
        return this.LocalPort;
    }

    internal void AssignLocalPort(string e)
    {
        SocketBase p = this;
        p.SetLocalPort(e);
    }
    internal string GetRemoteHost()
    {
        return this.RemoteHost;
    }

    internal void AssignRemoteHost(string e)
    {
        SocketBase p = this;
        p.SetRemoteHost(e);
    }

    internal string GetRemotePort()
    {
        return this.RemotePort;
    }

    internal void AssignRemotePort(string e)
    {
        SocketBase p = this;
        p.SetRemotePort(e);
    }
}

internal class SecureClientSocket : SocketBase
{
    protected internal bool Connected;
    protected internal bool UseSsl;
    protected internal bool ValidateServerCertificate;
    protected internal string TargetHost;
    protected internal SslProtocols EnabledProtocols;

    public SecureClientSocket()
    {
        this.Connected = false;
        this.UseSsl = false;
        this.ValidateServerCertificate = true;
        this.TargetHost = "";
        this.EnabledProtocols = SslProtocols.Default;
    }

    public class SecureClientKind : SocketBase.TransportKind
    {
        protected internal SecureClientKind()
        {
        }

        internal readonly static SecureClientKind Instance2 = new SecureClientKind();
    }

    internal override void OpenSocket()
    {
        SecureClientSocket a = this;
        base.OpenSocket();
        if (a.IsOpenState() & !this.Connected)
        {
            this.LastError = 0;
            if (this.LocalHost != "" | this.LocalPort != "")
            {
                try
                {
                    EndPoint p = a.ResolveEndPoint(this.LocalHost, this.LocalPort);
                    this.NetSocket.Bind(p);
                    this.Connected = true;
                }
                catch (SocketException ex)
                {
                    this.Connected = false;
                    this.LastError = ex.ErrorCode;
                    this.CloseSocket();
                    return;
                }
            }

            if (this.RemoteHost != "" | this.RemotePort != "")
            {
                try
                {
                    EndPoint p = a.ResolveEndPoint(this.RemoteHost, this.RemotePort);
                    this.NetSocket.Connect(p);
                    this.Stream = new NetworkStream(this.NetSocket);
                    if (this.GetUseSsl())
                    {
                        if (this.GetValidateServerCertificate())
                        {
                            this.Stream = new SslStream(this.Stream, false, this.ValidateCertificate);

                            ((SslStream)this.Stream).ReadTimeout = -1;
                            ((SslStream)this.Stream).WriteTimeout = this.WriteTimeout * 1000;
                            ((SslStream)this.Stream).AuthenticateAsClient(this.TargetHost, new X509CertificateCollection(), this.EnabledProtocols, false);
                        }
                        else
                        {
                        // 인증서 회피모드
                            this.Stream = new SslStream(this.Stream, false, this.IgnoreCertificateErrors);

                            ((SslStream)this.Stream).ReadTimeout = -1;
                            ((SslStream)this.Stream).WriteTimeout = this.WriteTimeout * 1000;
                            ((SslStream)this.Stream).AuthenticateAsClient(this.TargetHost, new X509CertificateCollection(), this.EnabledProtocols, false);
                        }
                    }
                    this.Connected = true;
                }
                catch (IOException)
                {
                    this.Connected = false;
                    this.LastError = 20001;
                    this.CloseSocket();
                }
                catch (AuthenticationException)
                {
                    this.Connected = false;
                    this.LastError = 20002;
                    this.CloseSocket();
                }
                catch (SocketException ex)
                {
                    this.Connected = false;
                    this.LastError = ex.ErrorCode;
                    this.CloseSocket();
                }
                catch (ArgumentException)
                {
                    this.Connected = false;
                    this.LastError = 20000;
                    this.CloseSocket();
                }
                catch (Exception e2)
                {
                    this.Connected = false;
                    this.LastError = 20000;
                    this.CloseSocket();
                }
            }
        }
    }

    internal override void CloseSocket()
    {
        if (this.Connected)
        {
            try
            {
                this.NetSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                this.Connected = false;
            }
            catch
            { }
        }

        base.CloseSocket();
    }

    public bool TryConnect()
    {
        OpenSocket();
        return this.Connected;
    }

    public void Disconnect()
    {
        CloseSocket();
    }

    public override SocketBase.TransportKind GetTransportKind()
    {
        return SecureClientSocket.SecureClientKind.Instance2;
    }

    public bool IsConnected()
    {
        return this.Connected;
    }

    public bool GetUseSsl()
    {
        return this.UseSsl;
    }

    public void SetUseSsl(bool e)
    {
        this.UseSsl = e;
    }

    public bool GetValidateServerCertificate()
    {
        return this.ValidateServerCertificate;
    }

    public void SetValidateServerCertificate(bool e)
    {
        this.ValidateServerCertificate = e;
    }

    public string GetTargetHost()
    {
        return this.TargetHost;
    }

    public void SetTargetHost(string e)
    {
        this.TargetHost = e;
    }

    public SslProtocols GetEnabledProtocols()
    {
        return this.EnabledProtocols;
    }

    public void SetEnabledProtocols(SslProtocols e)
    {
        this.EnabledProtocols = e;
    }
}

internal class SecureServerSocket : SocketBase
{
    private bool listening;
    private string certificatePath;
    private string certificatePassword;
    private SslProtocols enabledProtocols;
    private X509Certificate certificate;

    public SecureServerSocket()
    {
        this.listening = false;
        this.certificatePath = "";
        this.certificatePassword = "";
        this.enabledProtocols = SslProtocols.Default;
    }

    protected bool StartListening(int e)
    {
        SecureServerSocket a = this;
        bool result = false;
        if (a.IsOpenState() & !this.listening)
        {
            try
            {
                this.NetSocket.Listen(e);
            }
            catch
            {
                return result;
            }
            this.listening = true;
        }

        return this.listening;
    }

    internal override void OpenSocket()
    {
        SecureServerSocket l = this;
        base.OpenSocket();
        if (l.BindLocal())
        {
            if (l.StartListening(5))
            {
            }
        }
    }

    internal override void CloseSocket()
    {
        this.listening = false;
        base.CloseSocket();
    }

    public bool AcceptClient(out SecureClientSocket p)
    {
        SecureServerSocket l = this;
        p = new SecureClientSocket();
        bool result;
        try
        {
            result = l.AcceptInto(p);
        }
        catch
        {
            throw;
        }

        return result;
    }

    public bool AcceptInto(SecureClientSocket e)
    {
        Socket connected;
        try
        {
            connected = this.NetSocket.Accept();
        }
        catch
        {
            return false;
        }

        Stream remote
            = new NetworkStream(connected);
        if (File.Exists(this.certificatePath))
        {
            this.certificate
                = new X509Certificate2(this.certificatePath, this.certificatePassword);
            remote
                = new SslStream(remote, false, AcceptAnyCertificate);
            try
            {
                ((SslStream)remote).AuthenticateAsServer(this.certificate, false, this.enabledProtocols, false);
            }
            catch
            {
                return false;
            }
        }

        if (this.ReadTimeout != 0)
        {
            remote.ReadTimeout = this.ReadTimeout * 1000;
        }
        else
        {
            remote.ReadTimeout = -1;
        }

        if (this.WriteTimeout != 0)
        {
            remote.WriteTimeout = this.WriteTimeout * 1000;
        }
        else
        {
            remote.WriteTimeout = -1;
        }

        e.AssignOpenState(true);
        e.Connected = true;
        e.NetSocket = connected;
        e.Stream = remote;
        e.Family = this.Family;
        e.Protocol = this.Protocol;
        e.RemoteHost = ((IPEndPoint)connected.RemoteEndPoint).Address.ToString();
        e.RemotePort = ((IPEndPoint)connected.RemoteEndPoint).Port.ToString();
        return true;
    }

    public class SecureServerKind : SocketBase.TransportKind
    {
        protected internal SecureServerKind()
        {
        }

        internal readonly static SecureServerKind Instance3 = new SecureServerKind();
    }

    public override SocketBase.TransportKind GetTransportKind()
    {
        return SecureServerSocket.SecureServerKind.Instance3;
    }

    public bool IsListening()
    {
        return this.listening;
    }

    public string GetCertificatePath()
    {
        return this.certificatePath;
    }

    public void SetCertificatePath(string e)
    {
        this.certificatePath = e;
    }

    public string GetCertificatePassword()
    {
        return this.certificatePassword;
    }

    public void SetCertificatePassword(string e)
    {
        this.certificatePassword = e;
    }

    public SslProtocols GetEnabledProtocols()
    {
        return this.enabledProtocols;
    }

    public void SetEnabledProtocols(SslProtocols e)
    {
        this.enabledProtocols = e;
    }
}

internal sealed class ClientSocket : SecureClientSocket
{
    public ClientSocket()
    {
        
    }

    public sealed class ClientSocketKind : SecureClientSocket.SecureClientKind
    {
        protected internal ClientSocketKind()
        {
        }

        internal readonly static ClientSocketKind Instance4 = new ClientSocketKind();
    }

    public override SocketBase.TransportKind GetTransportKind()
    {
        return ClientSocketKind.Instance4;
    }
}

internal sealed class ServerSocket : SecureServerSocket
{
    public ServerSocket()
    {

    }

    public sealed class ServerSocketKind : SecureServerSocket.SecureServerKind
    {
        protected internal ServerSocketKind()
        {
        }

        internal readonly static ServerSocketKind Instance5 = new ServerSocketKind();
    }

    public override SocketBase.TransportKind GetTransportKind()
    {
        return ServerSocketKind.Instance5;
    }
}
