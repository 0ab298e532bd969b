struct PacketHeader
{
    internal int Length;
    internal byte Kind;
    internal byte Flags;
    internal int Marker;
    internal int BodySize;
}
