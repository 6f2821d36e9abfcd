/// <summary>
/// Literal/length and distance decoding trees of a block.
/// </summary>
internal sealed class HuffmanTreePair
{
    /// <summary>
    /// A stored block sets the decoder's pair to null, so these trees are read only in fixed and
    /// dynamic blocks.
    /// </summary>
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;
}
