struct UIntBlock
{
    internal uint Part0;
    internal uint Part1;
    internal uint Part2;
    internal uint Part3;
}
