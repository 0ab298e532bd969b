struct StringPair
{
    internal string Key;
    internal string Value;
}

sealed class PairTable
{
    internal StringPair[] Items;

    public PairTable(int count)
    {
        // count - 1 + 1 is just count slots; 0 gives an empty array.
        Items = new StringPair[count - 1 + 1];
    }
}
