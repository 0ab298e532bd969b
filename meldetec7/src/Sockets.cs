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

/// <summary>
/// This wraps a Socket and the Stream used for all reads and writes. Setters for family, protocol,
/// kind and endpoints close an open socket when the value changes, so the next open uses the new
/// settings.
/// </summary>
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
        // Timeouts are in seconds and are multiplied by 1000 where applied to a stream.
        this.WriteTimeout = 10;
        this.ReadTimeout = 10;
        this.Family = AddressFamilyKind.INET;
        this.Protocol = ProtocolType.IP;
        this.LocalHost = "";
        this.LocalPort = "";
        this.RemoteHost = "";
        this.RemotePort = "";
    }

    /// <summary>
    /// Each socket class returns its own singleton kind, so kinds can be compared by reference.
    /// </summary>
    public class TransportKind
    {
        protected internal TransportKind()
        {
        }

        internal readonly static TransportKind Instance = new TransportKind();
    }

    /// <summary>
    /// This array is indexed by (int)Family in OpenSocket and ResolveAddress, so its order must
    /// follow AddressFamilyKind.
    /// </summary>
    private readonly static AddressFamily[] addressFamilies = new AddressFamily[] { AddressFamily.Unspecified, AddressFamily.Unix
        , AddressFamily.InterNetwork, AddressFamily.ImpLink, AddressFamily.Pup
        , AddressFamily.Chaos, AddressFamily.NS, AddressFamily.NS
        , AddressFamily.Iso, AddressFamily.Iso, AddressFamily.Ecma
        , AddressFamily.DataKit, AddressFamily.Ccitt, AddressFamily.Sna
        , AddressFamily.DecNet, AddressFamily.DataLink, AddressFamily.Lat
        , AddressFamily.HyperChannel, AddressFamily.AppleTalk, AddressFamily.VoiceView
        , AddressFamily.FireFox, AddressFamily.Unspecified, AddressFamily.Banyan, AddressFamily.Max };

    /// <summary>
    /// This array is indexed by (int)Kind, so its order must follow SocketTypeKind.
    /// </summary>
    private readonly static SocketType[] socketTypes = new SocketType[] { SocketType.Stream, SocketType.Dgram, SocketType.Raw, SocketType.Rdm, SocketType.Seqpacket };

    protected internal void SetIsOpen(bool open)
    {
        if (open != this.IsOpen)
        {
            if (open)
                this.OpenSocket();
            else
                this.CloseSocket();
        }
    }

    protected internal void SetFamily(AddressFamilyKind family)
    {
        if (family != this.Family)
        {
            this.CloseSocket();
            this.Family = family;
        }
    }

    protected internal void SetProtocol(ProtocolType protocol)
    {
        if (protocol != this.Protocol)
        {
            this.CloseSocket();
            this.Protocol = protocol;
        }
    }

    protected internal void SetKind(SocketTypeKind kind)
    {
        if (kind != this.Kind)
        {
            this.CloseSocket();
            this.Kind = kind;
        }
    }


    protected internal void SetBytesIn(uint value)
    {
        this.BytesIn = value;
    }

    protected internal void SetBytesOut(uint value)
    {
        this.BytesOut = value;
    }

    protected internal void SetLocalHost(string host)
    {
        if (host != this.LocalHost)
        {
            this.CloseSocket();
            this.LocalHost = host;
        }
    }

    protected internal void SetLocalPort(string port)
    {
        if (port != this.LocalPort)
        {
            this.CloseSocket();
            this.LocalPort = port;
        }
    }

    protected internal void SetRemoteHost(string host)
    {
        if (host != this.RemoteHost)
        {
            this.CloseSocket();
            this.RemoteHost = host;
        }
    }

    protected internal void SetRemotePort(string port)
    {
        if (port != this.RemotePort)
        {
            this.CloseSocket();
            this.RemotePort = port;
        }
    }

    /// <summary>
    /// This only binds an open socket and returns false otherwise. A bind failure stores the socket
    /// error code in LastError.
    /// </summary>
    protected internal bool BindLocal()
    {
        this.LastError = 0;
        bool result = false;
        if (IsOpenState())
        {
            EndPoint endPoint = ResolveEndPoint(this.LocalHost, this.LocalPort);

            try
            {
                this.NetSocket.Bind(endPoint);
                result = true;
            }
            catch (SocketException ex)
            {
                this.LastError = ex.ErrorCode;
            }
        }

        return result;
    }

    /// <summary>
    /// This is the BeginWrite callback for SendBytes. An IOException from the finished write stops
    /// here, after SendBytes has already returned.
    /// </summary>
    protected internal void CompleteWrite(IAsyncResult result)
    {
        try
        {
            this.Stream.EndWrite(result);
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
                // The byte counters restart with each new socket.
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

    internal EndPoint ResolveEndPoint(string host, string port)
    {
        // An empty port becomes 0.
        return new IPEndPoint(ResolveAddress(host), ParsePort(port, ""));
    }

    internal string ResolveHostName(string address)
    {
        string result = null;

        var entry = Dns.GetHostEntry(address);
        if (entry != null)
            result = entry.HostName;

        return result;
    }

    internal IPAddress ResolveAddress(string host)
    {
        string address = null;

        // An empty host means any address, 0.0.0.0. Text starting with a digit or '+' is parsed as
        // a literal address. Anything else goes through DNS and takes the first address of the
        // configured family.
        if ("" != host)
        {
            char ch = host[0];

            if (ch == '+' | (ch >= '0' & ch <= '9'))
            {
                address = host;
            }
            else
            {
                var entry = Dns.GetHostEntry(host);
                if (entry != null)
                    address = Array.Find(entry.AddressList, a => a.AddressFamily == addressFamilies[(int)Family]).ToString();
            }
        }
        else
            address = "0.0.0.0";

        return IPAddress.Parse(address);
    }

    internal ushort ParsePort(string port, string service)
    {
        ushort result = (ushort)0;
        // An empty port gives 0. Otherwise the text must be numeric, or Convert throws.
        if ("" != port)
            result = (ushort)System.Convert.ToInt32(port);
        return result;
    }

    /// <summary>
    /// This returns the bytes read, 0 at end of stream, or -1 on any failure. Only a
    /// SocketException sets LastError.
    /// </summary>
    internal int ReceiveBytes(ref byte[] buffer, int count, SocketFlags flags)
    {
        this.LastError = 0;
        try
        {
            return this.Stream.Read(buffer, 0, count);
        }
        catch (SocketException ex)
        {
            this.LastError = ex.ErrorCode;
            return -1;
        }
        catch (Exception e2)
        {
            return -1;
        }
    }

    /// <summary>
    /// This starts an asynchronous write and returns 0 without waiting. BytesOut counts the bytes
    /// handed to the stream. A socket error returns its code, and other IO errors return -4.
    /// </summary>
    internal int SendBytes(byte[] buffer, int count, SocketFlags flags)
    {
        this.LastError = 0;
        int result = 0;
        try
        {
            this.Stream.BeginWrite(buffer, 0, count, new AsyncCallback(this.CompleteWrite), this.Stream);
            this.BytesOut += (uint)count;
        }
        catch (SocketException ex)
        {
            this.LastError = ex.ErrorCode;
            result = GetLastError();
        }
        catch (IOException ex1)
        {
            if (ex1.InnerException is SocketException)
            {
                this.LastError = ((SocketException)ex1.InnerException).ErrorCode;
                result = GetLastError();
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

    internal void SetWriteTimeout(int seconds)
    {
        this.WriteTimeout = seconds;
    }

    internal int GetReadTimeout()
    {
        return this.ReadTimeout;
    }

    internal void SetReadTimeout(int seconds)
    {
        this.ReadTimeout = seconds;
    }

    internal bool IsOpenState()
    {
        return IsOpen;
    }

    internal void AssignOpenState(bool open)
    {
        SetIsOpen(open);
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

    internal void AssignLocalHost(string host)
    {
        SetLocalHost(host);
    }

    internal string GetLocalPort()
    {
        return this.LocalPort;
    }

    internal void AssignLocalPort(string port)
    {
        SetLocalPort(port);
    }
    internal string GetRemoteHost()
    {
        return this.RemoteHost;
    }

    internal void AssignRemoteHost(string host)
    {
        SetRemoteHost(host);
    }

    internal string GetRemotePort()
    {
        return this.RemotePort;
    }

    internal void AssignRemotePort(string port)
    {
        SetRemotePort(port);
    }
}

/// <summary>
/// This adds connect and optional TLS to SocketBase. Connected tracks a completed bind or connect,
/// separately from IsOpen.
/// </summary>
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

    /// <summary>
    /// This binds locally only when a local host or port is set, then connects only when a remote
    /// one is set. Any failure closes the socket and leaves a code in LastError. The codes are
    /// 20001 for IO, 20002 for TLS authentication, 20000 for argument or other errors, and the
    /// socket error code otherwise.
    /// </summary>
    internal override void OpenSocket()
    {
        base.OpenSocket();
        if (IsOpenState() & !this.Connected)
        {
            this.LastError = 0;
            if (this.LocalHost != "" | this.LocalPort != "")
            {
                try
                {
                    EndPoint endPoint = ResolveEndPoint(this.LocalHost, this.LocalPort);
                    this.NetSocket.Bind(endPoint);
                    // A bind alone counts as connected when no remote endpoint is set.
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
                    EndPoint endPoint = ResolveEndPoint(this.RemoteHost, this.RemotePort);
                    this.NetSocket.Connect(endPoint);
                    // When TLS is on, this plain stream is wrapped by the SslStream, so later
                    // reads and writes go through TLS.
                    this.Stream = new NetworkStream(this.NetSocket);
                    if (this.GetUseSsl())
                    {
                        if (this.GetValidateServerCertificate())
                        {
                            // A read timeout of -1 means no limit. The write timeout turns seconds
                            // into milliseconds, e.g. 10 gives 10000.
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
        // The shutdown is attempted only after a connect. Its failures are ignored so the base
        // close still runs.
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

    /// <summary>
    /// This returns Connected. When it is false, the reason is in LastError.
    /// </summary>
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

    public void SetUseSsl(bool value)
    {
        this.UseSsl = value;
    }

    public bool GetValidateServerCertificate()
    {
        return this.ValidateServerCertificate;
    }

    public void SetValidateServerCertificate(bool value)
    {
        this.ValidateServerCertificate = value;
    }

    public string GetTargetHost()
    {
        return this.TargetHost;
    }

    public void SetTargetHost(string host)
    {
        this.TargetHost = host;
    }

    public SslProtocols GetEnabledProtocols()
    {
        return this.EnabledProtocols;
    }

    public void SetEnabledProtocols(SslProtocols protocols)
    {
        this.EnabledProtocols = protocols;
    }
}

/// <summary>
/// This is a listening socket. TLS is applied to each accepted client only when the certificate
/// file exists.
/// </summary>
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

    protected bool StartListening(int backlog)
    {
        bool result = false;
        // Listen is called once, and repeated calls return the current state. A failing Listen
        // returns false and leaves listening false.
        if (IsOpenState() & !this.listening)
        {
            try
            {
                this.NetSocket.Listen(backlog);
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
        base.OpenSocket();
        // Listening starts only after a successful bind, with a backlog of 5.
        if (BindLocal())
        {
            if (StartListening(5))
            {
            }
        }
    }

    internal override void CloseSocket()
    {
        // This resets listening so a reopened socket listens again.
        this.listening = false;
        base.CloseSocket();
    }

    public bool AcceptClient(out SecureClientSocket client)
    {
        // A new client object is always handed out, even when the accept fails.
        client = new SecureClientSocket();
        bool result;
        try
        {
            result = AcceptInto(client);
        }
        catch
        {
            throw;
        }

        return result;
    }

    public bool AcceptInto(SecureClientSocket client)
    {
        Socket connected;
        try
        {
            // This blocks until a connection arrives. Any failure, including a closed listener,
            // returns false.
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
            // The certificate is loaded from disk again for every accepted client.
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
                // A failed handshake closes the accepted socket.
                connected.Close();
                return false;
            }
        }

        // Zero seconds means no timeout (-1). Otherwise seconds become milliseconds, e.g. 10 gives
        // 10000.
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

        // The client is marked open and connected directly, without its OpenSocket, and takes its
        // family and protocol from the listener.
        client.IsOpen = true;
        client.Connected = true;
        client.NetSocket = connected;
        client.Stream = remote;
        client.Family = this.Family;
        client.Protocol = this.Protocol;
        client.RemoteHost = ((IPEndPoint)connected.RemoteEndPoint).Address.ToString();
        client.RemotePort = ((IPEndPoint)connected.RemoteEndPoint).Port.ToString();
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

    public void SetCertificatePath(string path)
    {
        this.certificatePath = path;
    }

    public string GetCertificatePassword()
    {
        return this.certificatePassword;
    }

    public void SetCertificatePassword(string password)
    {
        this.certificatePassword = password;
    }

    public SslProtocols GetEnabledProtocols()
    {
        return this.enabledProtocols;
    }

    public void SetEnabledProtocols(SslProtocols protocols)
    {
        this.enabledProtocols = protocols;
    }
}

/// <summary>
/// This differs from SecureClientSocket only in the kind object it reports.
/// </summary>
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

/// <summary>
/// This differs from SecureServerSocket only in the kind object it reports.
/// </summary>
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
