/*
 * Converts key bytes to and from hex text. ConvertToString writes two upper-case hex digits per
 * byte with a space after every second byte, and ConvertToBytes strips dashes and spaces through
 * CleanKey and parses consecutive digit pairs. AddSpacesToKey regroups spaceless text into blocks
 * of four characters, the same layout ConvertToString produces.
 */
namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Interfaces;

    public class ProductKeyFormatter : IProductKeyFormatter
    {
        public string AddSpacesToKey(string productKey)
        {
            // Text that already has spaces is rejected instead of being regrouped.
            if (productKey.Contains(" "))
            {
                throw new InvalidDataException("productKey contains one or more spaces");
            }

            var tempProductKey = string.Empty;
            byte count = 0x00;

            for (int i = 0; i < productKey.Length; i++)
            {
                tempProductKey += productKey[i];
                count++;

                // A space follows every fourth character, so ABCDEFGH1 becomes ABCD EFGH 1; Trim
                // drops the trailing space when the length is a multiple of four.
                if (count > 3)
                {
                    count = 0x00;
                    tempProductKey += " ";
                }
            }

            tempProductKey = tempProductKey.Trim();

            return tempProductKey;
        }

        public string ConvertToString(IList<byte> keyBytes)
        {
            var tempProductKey = string.Empty;
            byte count = 0x00;

            for (int i = 0; i < keyBytes.Count; i++)
            {
                tempProductKey += keyBytes[i].ToString("X2");
                count++;

                // A space follows every second byte, so 0x01, 0xAB, 0xFF give 01AB FF.
                if (count > 1)
                {
                    count = 0x00;
                    tempProductKey += " ";
                }
            }

            tempProductKey = tempProductKey.Trim();
            return tempProductKey;
        }

        public IList<byte> ConvertToBytes(string productKey)
        {
            var output = new List<byte>();

            productKey = CleanKey(productKey);

            // Integer division drops a final odd digit, so ABC yields the single byte 0xAB.
            for (int i = 0; i < productKey.Length/2; i++)
            {
                var s = productKey.Substring(i*2, 2);
                
                // Any non-hex pair throws a FormatException from int.Parse.
                output.Add(Convert.ToByte(int.Parse(s, NumberStyles.HexNumber)));
            }

            return output;
        }

        public string CleanKey(string productKey)
        {
            // Trim throws for null before this test; blank text gets the explicit
            // NullReferenceException.
            if (string.IsNullOrEmpty(productKey.Trim()))
            {
                throw new NullReferenceException("productKey is empty or null");
            }

            // Upper-cases and removes every dash and space; other whitespace inside the text is
            // kept.
            return productKey.ToUpper().Replace("-", "").Replace(" ", "").Replace("  ", "").Trim();
        }
    }
}
