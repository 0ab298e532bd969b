/// <summary>
/// The four unsigned 32-bit header words, kept in declaration order.
/// </summary>
struct UIntBlock
{
    internal uint CommandLength;
    internal uint CommandId;
    internal uint CommandStatus;
    internal uint SequenceNumber;
}
