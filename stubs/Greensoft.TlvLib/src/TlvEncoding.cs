// Stand-in for Greensoft.TlvLib's TlvEncoding: writes tag-length-value entries, as the KSA
// e-invoice QR code is made of.
using System.IO;

namespace Greensoft.TlvLib
{
    public static class TlvEncoding
    {
        /// <summary>
        /// Writes the tag, the value's length and the value: tag 1 with "abc" gives 01 03 61 62 63.
        /// A tag takes its big-endian bytes, one byte up to 255. A length below 128 takes one byte;
        /// a longer one takes 0x80 plus its byte count, then its big-endian bytes, so 200 gives
        /// 81 C8.
        /// </summary>
        public static void WriteTlv(Stream stream, uint tag, byte[] value)
        {
            WriteBigEndian(stream, tag);

            if (value.Length < 0x80)
            {
                stream.WriteByte((byte)value.Length);
            }
            else
            {
                stream.WriteByte((byte)(0x80 | ByteCount((uint)value.Length)));
                WriteBigEndian(stream, (uint)value.Length);
            }

            stream.Write(value, 0, value.Length);
        }

        private static int ByteCount(uint number)
        {
            var count = 1;

            while ((number >>= 8) != 0)
            {
                count++;
            }

            return count;
        }

        private static void WriteBigEndian(Stream stream, uint number)
        {
            for (var shift = (ByteCount(number) - 1) * 8; shift >= 0; shift -= 8)
            {
                stream.WriteByte((byte)(number >> shift));
            }
        }
    }
}
