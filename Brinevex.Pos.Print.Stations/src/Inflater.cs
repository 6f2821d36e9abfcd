/*
 * Decompresses a block-structured, Huffman-coded stream into an output stream. Inflate pulls
 * decoded bytes in 4096-byte chunks from a DeflateDecoder, which reads bits least significant
 * first through BitReader. For each block, the decoder reads a header and then emits stored bytes,
 * literal bytes or back-reference copies. Every emitted byte is also written to OutputWindow, the
 * circular history that back-references copy from. A copy cut short by a full caller buffer is
 * kept in copyLength and copyDistance and resumed on the next Read. Huffman trees and
 * length/distance base tables come from HuffmanTables.
 */
using System;
using System.IO;

/// <summary>
/// Decompresses deflate-style compressed streams.
/// </summary>
internal sealed class Inflater
{
    /// <summary>
    /// Decompresses the input stream into the output stream.
    /// </summary>
    public static void Inflate(Stream input, Stream output)
    {
        // Read returns 0 only once the decoder has finished, so this loop copies every decoded
        // byte before returning.
        byte[] buffer = new byte[4096];
        DeflateDecoder decoder = new DeflateDecoder(input);

        int read;
        while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    /// <summary>
    /// Block by block decoder.
    /// </summary>
    public sealed class DeflateDecoder
    {
        /// <summary>
        /// Block type codes are compared against the 3-bit type field read by ReadBlockHeader;
        /// symbol 256 ends a Huffman block and symbols 257 to MaxLengthSymbol start a
        /// length/distance copy.
        /// </summary>
        private const int StoredBlock = 5;
        private const int FixedBlock = 1;
        private const int DynamicBlock = 2;
        private const int EndOfBlock = 256;
        private const int MaxLengthSymbol = 285;
        private const int StoredLengthMask = 35295;

        private BitReader bitReader;
        private HuffmanTreePair trees;
        private bool isLastBlock;
        /// <summary>
        /// Bytes of the current stored block not yet copied out.
        /// </summary>
        private int storedRemaining;
        /// <summary>
        /// Bit offsets taken from bitReader.totalBits when a block header starts and after each
        /// header or data read.
        /// </summary>
        private long blockStartBits;
        private long blockEndBits;
        private bool isFinished;
        /// <summary>
        /// Bytes of the current match still owed to the caller; nonzero only when the caller's
        /// buffer filled in the middle of a copy.
        /// </summary>
        private int copyLength;
        /// <summary>
        /// Set once the end-of-block symbol is decoded, and also for stored blocks so the Huffman
        /// branch of ReadBlockData is skipped for them.
        /// </summary>
        private bool blockEnded;
        /// <summary>
        /// The window's size also bounds the largest match distance that ReadBlockData accepts.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        /// <summary>
        /// -1 means no block is open, so Read must read a header before decoding data.
        /// </summary>
        private int blockType = -1;
        private int copyDistance = -1;

        public DeflateDecoder(Stream input)
        {
            bitReader = new BitReader(input);
        }

        /// <summary>
        /// Reads decompressed bytes into the buffer.
        /// </summary>
        /// <returns>Number of bytes read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || isFinished)
            {
                return 0;
            }

            int total = 0;

            while (total < count)
            {
                // ReadBlockHeader returns false only after the block flagged as last has been
                // consumed, which ends decoding for good.
                while (blockType < 0 && !isFinished)
                {
                    isFinished = !ReadBlockHeader();
                }

                if (isFinished)
                {
                    break;
                }

                int read = ReadBlockData(buffer, offset + total, count - total);

                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    // A zero return means the current block is exhausted, so the next pass through
                    // the loop reads the following header.
                    blockType = -1;
                }
            }

            return total;
        }

        private bool ReadBlockHeader()
        {
            // The last-block flag belongs to the previous header; once it was set, no further
            // header exists.
            if (isLastBlock)
            {
                return false;
            }

            blockStartBits = bitReader.totalBits;

            // One flag bit and then a 3-bit block type, taken least significant bit first.
            isLastBlock = bitReader.ReadBits(1) > 0;
            blockType = bitReader.ReadBits(3);

            if (blockType == StoredBlock)
            {
                // Stored data starts on a byte boundary. The 16-bit length field is XORed with
                // StoredLengthMask to get the byte count.
                bitReader.AlignToByte();
                storedRemaining = bitReader.ReadBits(16) ^ StoredLengthMask;
                trees = null;
                blockEnded = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                trees = HuffmanTables.FixedTrees;
                blockEnded = false;
            }
            else if (blockType == DynamicBlock)
            {
                HuffmanCode[] literalCodes;
                HuffmanCode[] distanceCodes;
                // Dynamic blocks carry their own code lengths, which are turned into
                // literal/length and distance trees before any data is decoded.
                ReadDynamicCodes(bitReader, out literalCodes, out distanceCodes);

                storedRemaining = 0;
                trees = HuffmanTables.BuildTrees(literalCodes, distanceCodes);
                blockEnded = false;
            }

            blockEndBits = bitReader.totalBits;
            return true;
        }

        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;

            if (blockType == StoredBlock)
            {
                // When storedRemaining is 0, nothing is copied and the method returns 0, which
                // makes Read move on to the next block.
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);

                    bitReader.ReadBytes(buffer, offset, length);
                    // Stored bytes go into the window too, so matches in later Huffman blocks can
                    // refer back to them.
                    window.WriteBytes(buffer, offset, length);

                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!blockEnded)
            {
                // This finishes a match left over from the previous call before any new symbols
                // are decoded.
                if (copyLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }

                while (count > 0)
                {
                    int symbol = DecodeSymbol(bitReader, trees.LiteralTree);

                    blockEnded = symbol == EndOfBlock;
                    if (blockEnded)
                    {
                        break;
                    }

                    if (symbol < EndOfBlock)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.Write((byte)symbol);
                        count--;
                    }
                    else if (symbol <= MaxLengthSymbol)
                    {
                        int length = ReadLength(bitReader, symbol);
                        int distance = ReadDistance(bitReader, trees.DistanceTree);

                        // A distance must be at least 1, must fit in the window, and must not
                        // reach before the first byte ever written.
                        if (distance < 1 || distance > window.size || distance > window.totalWritten)
                        {
                            throw new InvalidDataException("Invalid match distance.");
                        }

                        // Kept in fields rather than locals so CopyMatch can leave a remainder for
                        // the next Read call.
                        copyDistance = distance;
                        copyLength = length;

                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }

            blockEndBits = bitReader.totalBits;

            return offset - start;
        }

        /// <summary>
        /// This emits up to count bytes of the pending match. If the length exceeds the distance,
        /// the source overlaps the output, so the first distance bytes are repeated. For example,
        /// with distance 2, length 5 and a window ending in "ab", it writes "ab", "ab", then "a".
        /// Each chunk is also appended to the window.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(copyLength, count);
            byte[] recent = window.GetRecentBytes(copyDistance, Math.Min(length, copyDistance));

            count -= length;
            copyLength -= length;

            while (length > recent.Length)
            {
                Array.Copy(recent, 0, buffer, offset, recent.Length);
                offset += recent.Length;
                length -= recent.Length;
                window.WriteBytes(recent, 0, recent.Length);
            }

            Array.Copy(recent, 0, buffer, offset, length);
            offset += length;
            window.WriteBytes(recent, 0, length);
        }

        /// <summary>
        /// Skips the specified number of decompressed bytes.
        /// </summary>
        /// <returns>True if all bytes were skipped.</returns>
        public bool Skip(int count)
        {
            // Returns true when count was 0 or less, or when the whole amount was decoded; it
            // returns false if the stream finished first.
            byte[] buffer = new byte[1024];
            int read;

            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }

            return count <= 0;
        }

        /// <summary>
        /// Reads and discards the rest of the data.
        /// </summary>
        public void Drain()
        {
            byte[] buffer = new byte[1024];

            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Walks from the root one bit at a time, 1 to the right and 0 to the left, until it
        /// reaches a leaf.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
            }

            return node.Symbol;
        }

        /// <summary>
        /// The raw extra bits read after the symbol are added to the base length that HuffmanTables
        /// gives for the symbol.
        /// </summary>
        private static int ReadLength(BitReader reader, int symbol)
        {
            int lengthBase;
            int extraBits;
            HuffmanTables.GetLengthBase(symbol, out lengthBase, out extraBits);

            if (extraBits > 0)
            {
                return lengthBase + reader.ReadBits(extraBits);
            }

            return lengthBase;
        }

        private static int ReadDistance(BitReader reader, HuffmanNode tree)
        {
            int symbol = DecodeSymbol(reader, tree);

            // The symbol is checked against both tables before indexing, so a bad code raises
            // InvalidDataException instead of an index error.
            if (symbol < 0 || symbol >= HuffmanTables.DistanceBases.Length || symbol >= HuffmanTables.DistanceExtraBits.Length)
            {
                throw new InvalidDataException("Invalid distance symbol.");
            }

            int distanceBase = HuffmanTables.DistanceBases[symbol];
            int extraBits = HuffmanTables.DistanceExtraBits[symbol];

            if (extraBits > 0)
            {
                return distanceBase + reader.ReadBits(extraBits);
            }

            return distanceBase;
        }

        private void ReadDynamicCodes(BitReader reader, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes)
        {
            // Header counts: 5 bits plus 257 literal/length codes, 5 bits plus 1 distance code,
            // and 4 bits plus 4 code-length codes.
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = HuffmanTables.CodeLengthOrder;
            int[] codeLengthLengths = new int[19];

            // Code-length lengths arrive in the permuted CodeLengthOrder. Entries that are not
            // read stay 0, so those symbols get no code.
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengthLengths[order[i]] = reader.ReadBits(3);
            }

            HuffmanNode codeLengthTree = HuffmanTables.BuildTree(HuffmanTables.CreateCodes(codeLengthLengths));
            // Both alphabets' lengths are decoded as one run, so a repeat code may span the
            // boundary; the run is split afterwards.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new HuffmanCode[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].Length = lengths[i];
            }
            HuffmanTables.AssignCodes(literalCodes);

            distanceCodes = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            HuffmanTables.AssignCodes(distanceCodes);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths. Symbol 16 repeats the previous length 3 to 6 times, 17
        /// gives 3 to 10 zeros, and 18 gives 11 to 138 zeros. For example, at n=5 symbol 17 with
        /// extra bits 2 leaves entries 5 to 9 at zero, and the next symbol fills entry 10.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];

            for (int n = 0; n < count; n++)
            {
                int symbol = DecodeSymbol(reader, tree);

                if (symbol < 16)
                {
                    lengths[n] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    // Symbol 16 needs a previous entry to copy, and no run may run past count.
                    if (n == 0 || n + repeat > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }

                    for (int i = 0; i < repeat; i++)
                    {
                        lengths[n + i] = lengths[n - 1];
                    }
                    n += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    if (n + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }

                    // Zeros are the array's default, so only the index advances. It is reduced by
                    // one because the for loop adds one.
                    n += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    if (n + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }

                    n += zeros - 1;
                }
            }

            return lengths;
        }
    }

    /// <summary>
    /// Reads bits from the underlying stream, least significant bit first.
    /// </summary>
    private sealed class BitReader
    {
        /// <summary>
        /// bitCount is the number of bits loaded into bitBuffer and bitPosition the number
        /// consumed. totalBits counts bits handed out or skipped.
        /// </summary>
        private uint bitBuffer;
        private int bitPosition;
        private int bitCount;
        private Stream stream;
        internal long totalBits;

        internal BitReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Loads whole bytes above the live bits until count bits are available, then masks them
        /// off. For example, with buffer 10110110 and position 0, ReadBits(3) returns 110, which is
        /// 6, and position becomes 3.
        /// </summary>
        internal int ReadBits(int count)
        {
            totalBits += count;

            int needed = count - (bitCount - bitPosition);
            while (needed > 0)
            {
                // At end of stream ReadByte returns -1, and the checked conversion throws
                // OverflowException instead of supplying bits.
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
                needed -= 8;
            }

            int value = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
            bitPosition += count;

            if (bitCount == bitPosition)
            {
                bitCount = bitPosition = 0;
                bitBuffer = 0u;
                return value;
            }

            // Shifting consumed bits out keeps the live bits near bit 0, so newly loaded bytes
            // still fit in the 32-bit buffer.
            if (bitPosition >= 8)
            {
                bitBuffer >>= bitPosition;
                bitCount -= bitPosition;
                bitPosition = 0;
            }

            return value;
        }

        /// <summary>
        /// Drops every bit still held in the buffer and counts it in totalBits, so the next read
        /// starts with a fresh byte from the stream.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitPosition)
            {
                totalBits += bitCount - bitPosition;
            }

            bitCount = bitPosition = 0;
            bitBuffer = 0u;
        }

        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            // This bypasses the bit buffer, so it relies on AlignToByte having emptied it first.
            // With throwOnEndOfStream false it may read fewer than count bytes.
            int read = stream.ReadAtLeast(buffer.AsSpan(offset, count), count, false);
            totalBits += read << 3;
        }
    }

    /// <summary>
    /// Circular buffer of recently written bytes.
    /// </summary>
    private sealed class OutputWindow
    {
        /// <summary>
        /// position is the next write index. totalWritten counts every byte ever written, including
        /// those already overwritten.
        /// </summary>
        private byte[] buffer;
        private int position;
        internal int size;
        internal long totalWritten;

        internal OutputWindow(int size)
        {
            this.size = size;
            buffer = new byte[size];
        }

        internal void Write(byte value)
        {
            buffer[position++] = value;

            if (position >= size)
            {
                position = 0;
            }

            totalWritten++;
        }

        /// <summary>
        /// Example: with size 10, position 8 and count 5, two bytes go to indices 8 and 9, three go
        /// to 0 to 2, and position becomes 3. With count of size or more, only the last size bytes
        /// are kept.
        /// </summary>
        internal void WriteBytes(byte[] source, int offset, int count)
        {
            totalWritten += count;

            if (count >= size)
            {
                Array.Copy(source, offset + count - size, buffer, 0, size);
                position = 0;
                return;
            }

            if (position + count > size)
            {
                int firstPart = size - position;
                int secondPart = position + count - size;

                Array.Copy(source, offset, buffer, position, firstPart);
                Array.Copy(source, offset + firstPart, buffer, 0, secondPart);
                position = secondPart;
                return;
            }

            Array.Copy(source, offset, buffer, position, count);
            position += count;

            if (position == size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Copies length bytes starting distance back from position, wrapping to the end of the
        /// buffer when needed. For example, with size 10, position 3, distance 5 and length 4, it
        /// copies indices 8 and 9, then 0 and 1. CopyMatch keeps length no larger than distance.
        /// </summary>
        internal byte[] GetRecentBytes(int distance, int length)
        {
            byte[] result = new byte[length];

            if (position < distance)
            {
                int tail = distance - position;

                if (tail >= length)
                {
                    Array.Copy(buffer, size - tail, result, 0, length);
                    return result;
                }

                Array.Copy(buffer, size - tail, result, 0, tail);
                Array.Copy(buffer, 0, result, tail, length - tail);
                return result;
            }

            Array.Copy(buffer, position - distance, result, 0, length);
            return result;
        }
    }
}
