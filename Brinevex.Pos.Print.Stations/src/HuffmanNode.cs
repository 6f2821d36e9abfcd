/// <summary>
/// Node of a Huffman decoding tree.
/// </summary>
internal sealed class HuffmanNode
{
    /// <summary>
    /// Symbol is read only at a leaf. An inner node branches on one bit: 1 goes Right, 0 goes Left.
    /// </summary>
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
}
