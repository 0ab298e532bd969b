/// <summary>
/// Value type: assigning or passing it copies all five fields at once.
/// </summary>
struct PacketHeader
{
    internal int Sequence;
    internal byte Kind;
    internal byte Command;
    internal int Marker;
    internal int BodySize;
}
