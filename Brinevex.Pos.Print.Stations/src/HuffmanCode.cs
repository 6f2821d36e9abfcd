/// <summary>
/// Huffman code entry.
/// </summary>
internal struct HuffmanCode
{
    /// <summary>
    /// Length is filled from the decoded code lengths. Entries covered by a zero run keep 0.
    /// </summary>
    public int Symbol;
    public int Length;
}
