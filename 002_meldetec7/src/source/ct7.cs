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
