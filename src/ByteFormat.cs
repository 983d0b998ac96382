/*
 * Converts between hex text and byte or ushort arrays. FromHex turns each pair of hex digits after
 * an optional 0x or 0X prefix into one byte. The ToHex overloads print each byte as two uppercase
 * digits, or each word as four.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraneRio
{
    /// <summary>
    /// ByteFormat用来格式化数组
    /// </summary>
    public static class ByteFormat
    {
        /// <summary>
        /// 将0x01,0x02,0x03类型的字符串数组解析为byte数组
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] FromHex(string hex)
        {
            // Only one leading prefix is skipped, and every following pair of characters becomes
            // one byte, e.g. "0x1A2B" gives {0x1A, 0x2B}.
            int startIndex = 0;
            if (hex.StartsWith("0x") || hex.StartsWith("0X"))
                startIndex = 2;
            // Integer division drops an odd trailing character, so "0x1A2" yields the single byte
            // 0x1A.
            byte[] data = new byte[(hex.Length - startIndex) / 2];
            for (int i = 0; i < data.Length; i++)
            {
                string bs = hex.Substring(startIndex + 2 * i, 2);
                // byte.Parse throws a FormatException when a pair is not two hex digits, such as
                // "1,".
                data[i] = byte.Parse(bs, System.Globalization.NumberStyles.HexNumber);
            }
            return data;
        }

        /// <summary>
        /// 输出byte数组为0x01,0x02的字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHex(byte[] bytes)
        {
            return ToHex(bytes, "0x", "");
        }

        /// <summary>
        /// 格式化byte数组为指定前缀，分隔符的字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="prefix">前缀，例如"0x"</param>
        /// <param name="separator">分隔符，例如","</param>
        /// <returns></returns>
        public static string ToHex(byte[] bytes, string prefix, string separator)
        {
            // A null array gives the text "null" rather than an exception.
            if (bytes == null)
                return "null";

            List<string> hexStrings = new List<string>();
            foreach (byte b in bytes)
                hexStrings.Add(b.ToString("X2"));
            // The prefix is written once, not before each byte, so {0x01, 0xAB} with "0x" and ""
            // becomes "0x01AB".
            return prefix + string.Join(separator, hexStrings.ToArray());
        }

        /// <summary>
        /// Words are written as four uppercase digits with no prefix or separator, e.g. {0x1,
        /// 0xABCD} gives "0001ABCD".
        /// </summary>
        public static string ToHex(ushort[] words)
        {
            StringBuilder sb = new StringBuilder(4 * words.Length);
            foreach (ushort w in words)
                sb.Append(w.ToString("X4"));
            return sb.ToString();
        }
    }
}
