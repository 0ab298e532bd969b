struct StringPair
{
    internal string Key;
    internal string Value;
}

sealed class PairTable
{
    internal StringPair[] Items;

    public PairTable(int e)
    {
        Items = new StringPair[e - 1 + 1];
    }
}
