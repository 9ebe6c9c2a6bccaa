/*
 * Builds and reads 8-byte product keys. Generation packs a random cipher id, a checksum slot, the
 * partner code, the four bytes of Unique and a random byte, fills in the checksum, encrypts the
 * packet and formats it as hex. Decryption reads the cipher id from the first encrypted byte,
 * moves each byte back to its slot, subtracts the cipher key, verifies the checksum and reads the
 * fields out. Both directions depend on the cipher resolver giving the same key and byte order for
 * a given id.
 */
namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using DTO;
    using Interfaces;

    public class ProductKey : IProductKey
    {
        private readonly ICipherResolver _cipherResolver;
        private readonly IProductKeyFormatter _productKeyFormatter;
        private readonly ICheckSum _checkSum;
        private readonly IEncryption _encryption;

        /// <summary>
        /// One Random shared by every instance, created once in the static constructor.
        /// </summary>
        private static readonly Random Random;

        public ProductKey(ICipherResolver cipherResolver, IProductKeyFormatter productKeyFormatter, ICheckSum checkSum, IEncryption encryption)
        {
            _cipherResolver = cipherResolver;
            _productKeyFormatter = productKeyFormatter;
            _checkSum = checkSum;
            _encryption = encryption;
        }

        static ProductKey()
        {
            Random = new Random();       
        }

        public string GenerateProductKey(DTO.ProductKey context)
        {
            // A null context fails at once with a NullReferenceException naming the parameter.
            if (context == null)
            {
                throw new NullReferenceException("context");
            }

            var cipher = _cipherResolver.GetRandomCipherForProductKeyGeneration();

            var partnerCode = context.PartnerCode;
            var unique = context.Unique;

            // Next(0, 255) excludes its upper bound, so the padding byte is 0 to 254.
            var rand = Convert.ToByte(Random.Next(0, 255));
            // The packet is checksummed while this slot holds 0, then the result replaces it at
            // index 1.
            byte checkSum = 0;

            // X8 gives upper-case hex digits, most significant first, and bytes 4-7 come from the
            // first eight; e.g. 305419896 becomes 12345678, giving 0x12, 0x34, 0x56, 0x78.
            var uniqueHex = unique.ToString("X8");

            var byte4 = Convert.ToByte(int.Parse(uniqueHex.Substring(0, 2), NumberStyles.HexNumber));
            var byte5 = Convert.ToByte(int.Parse(uniqueHex.Substring(2, 2), NumberStyles.HexNumber));
            var byte6 = Convert.ToByte(int.Parse(uniqueHex.Substring(4, 2), NumberStyles.HexNumber));
            var byte7 = Convert.ToByte(int.Parse(uniqueHex.Substring(6, 2), NumberStyles.HexNumber));

            // Layout: 0 cipher id, 1 checksum, 2 partner code, 3-6 Unique big-endian, 7 random
            // byte.
            var keyPacket = new List<byte> { cipher.Cipher, checkSum, partnerCode, byte4, byte5, byte6, byte7, rand };

            checkSum = _checkSum.GenerateChecksum(keyPacket);

            keyPacket[1] = checkSum;

            // Uses the cipher that DecryptProductKey later finds again from the first byte.
            var encryptedKeyPacket = _encryption.Encrypt(keyPacket, cipher.CipherKey, cipher.CipherType);

            return _productKeyFormatter.ConvertToString(encryptedKeyPacket);
        }

        public DTO.ProductKey DecryptProductKey(string productKey)
        {
            // EncryptedKey keeps the input exactly as given; it is all that is returned when no
            // bytes parse.
            var output = new DTO.ProductKey {EncryptedKey = productKey};

            // Throws on null or blank text and on non-hex characters; one leftover digit, as in
            // "A", yields an empty list.
            var bytes = _productKeyFormatter.ConvertToBytes(productKey);

            if (bytes.Count > 0)
            {
                var cypherId = bytes[0];

                var cipherResult = _cipherResolver.GetCipherForProductKeyGeneration(cypherId);

                var decryptedKeyPacket = new List<byte>();

                // Pre-sized to eight so bytes can be written into any slot; a key shorter than
                // eight bytes throws in the loop below, and extra bytes are ignored.
                for (int i = 0; i < 8; i++)
                {
                    decryptedKeyPacket.Add(0x00);
                }

                for (int i = 0; i < 8; i++)
                {
                    // CipherType[i] is a 1-based target slot: encrypted byte i goes to index
                    // CipherType[i]-1, so a value of 3 puts it at index 2.
                    decryptedKeyPacket[cipherResult.CipherType[i] - 0x01] = bytes[i];
                }

                for (int i = 0; i < 8; i++)
                {
                    // Subtracts the key byte, passes the possibly negative difference through
                    // RollBack255, and Convert.ToByte throws if the result is still outside 0 to
                    // 255.
                    decryptedKeyPacket[i] = Convert.ToByte(_checkSum.RollBack255(decryptedKeyPacket[i] - cipherResult.CipherKey[i]));
                }

                // Set before the checksum test, but the exception below means the caller never
                // sees it on a mismatch.
                output.DecryptedKey = _productKeyFormatter.ConvertToString(decryptedKeyPacket);

                var checkSumIsMatch = _checkSum.CheckSumIsMatch(decryptedKeyPacket);

                if (!checkSumIsMatch)
                {
                    // A wrong key or cipher id ends here with an exception rather than a bad
                    // return value.
                    throw new InvalidDataException("Checksum does not match");
                }

                output.PartnerCode = decryptedKeyPacket[2];

                var byte4 = decryptedKeyPacket[3];
                var byte5 = decryptedKeyPacket[4];
                var byte6 = decryptedKeyPacket[5];
                var byte7 = decryptedKeyPacket[6];

                // Byte 7 is the random padding from generation, stored as NotUsed.
                output.NotUsed = decryptedKeyPacket[7];

                var hex4 = byte4.ToString("X2");
                var hex5 = byte5.ToString("X2");
                var hex6 = byte6.ToString("X2");
                var hex7 = byte7.ToString("X2");

                // Rebuilds the eight-digit hex form, e.g. bytes 12 34 56 78 give 12345678.
                var uniqueString = hex4 + hex5 + hex6 + hex7;

                // int.Parse reads the hex as a 32-bit signed value, so a first byte of 0x80 or
                // more gives a negative Unique; e.g. FFFFFFFF gives -1.
                output.Unique = Convert.ToInt64(int.Parse(uniqueString, NumberStyles.HexNumber));
            }

            return output;

        }
    }
}
