/*
 * Keeps a fixed table of ciphers for each kind of code: 8-position ones for product keys and
 * 16-position ones for serial numbers and activation codes. Generation takes a random entry from
 * the matching table. Decryption looks an entry up by the id found in the key, and an id not in
 * that table stops decryption with InvalidDataException. The three tables are static and never
 * change, so every resolver instance agrees on ids.
 */
namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DTO;
    using Interfaces;

    public class CipherResolver : ICipherResolver
    {
        // CipherType is the 1-based order of the key's positions; position 1 stays first and CipherKey[0] is 0,
        // so the first byte of an encrypted key is the cipher's id.
        private static readonly IList<CipherResolverResult> ProductKeyCiphers = new List<CipherResolverResult>
        {
            new CipherResolverResult { Cipher = 0x11, CipherKey = new byte[] { 18, 0x2A, 0xF0, 0x37, 0x9A, 0x44, 0xAC, 0x7D }, CipherType = new byte[] { 1, 5, 3, 8, 2, 7, 4, 6 } },
            new CipherResolverResult { Cipher = 0x2A, CipherKey = new byte[] { 84, 0x9A, 0x62, 0x0C, 0xD8, 0x41, 0x24, 0xB2 }, CipherType = new byte[] { 1, 7, 2, 6, 4, 8, 3, 5 } }
        };

        private static readonly IList<CipherResolverResult> SerialNumberCiphers = new List<CipherResolverResult>
        {
            new CipherResolverResult { Cipher = 0x07, CipherKey = new byte[] { 16, 0x05, 0x9E, 0x00, 0xFD, 0x58, 0x60, 0x94, 0x71, 0xC0, 0x05, 0xC0, 0x58, 0xBD, 0x5F, 0xAC }, CipherType = new byte[] { 1, 9, 4, 14, 2, 11, 16, 6, 13, 3, 8, 15, 5, 12, 7, 10 } },
            new CipherResolverResult { Cipher = 0x63, CipherKey = new byte[] { 33, 0xC5, 0x4B, 0x49, 0x69, 0xDD, 0x0E, 0xE8, 0xEA, 0x43, 0x31, 0xE7, 0x05, 0xDE, 0x52, 0xA7 }, CipherType = new byte[] { 1, 12, 6, 3, 15, 9, 2, 13, 5, 16, 10, 4, 8, 14, 11, 7 } }
        };

        private static readonly IList<CipherResolverResult> ActivationKeyCiphers = new List<CipherResolverResult>
        {
            new CipherResolverResult { Cipher = 0x3E, CipherKey = new byte[] { 93, 0xF4, 0x26, 0xF7, 0x66, 0xD0, 0x5E, 0x53, 0xE7, 0x30, 0xE7, 0x4B, 0xAD, 0x16, 0xC1, 0x03 }, CipherType = new byte[] { 1, 6, 11, 2, 16, 8, 13, 4, 10, 15, 3, 7, 14, 9, 5, 12 } },
            new CipherResolverResult { Cipher = 0x81, CipherKey = new byte[] { 34, 0x26, 0xA5, 0x75, 0xCE, 0x32, 0xF5, 0x4E, 0x58, 0xE9, 0x08, 0xB7, 0x43, 0xB4, 0x05, 0xE8 }, CipherType = new byte[] { 1, 14, 8, 5, 11, 2, 16, 10, 7, 13, 4, 9, 15, 3, 12, 6 } }
        };

        /// <summary>
        /// Seeded once per resolver instance, so successive random picks from one instance vary.
        /// </summary>
        private readonly Random _random = new Random();

        public CipherResolverResult GetRandomCipherForProductKeyGeneration()
        {
            return GetRandomCipher(ProductKeyCiphers);
        }

        public CipherResolverResult GetCipherForProductKeyGeneration(byte cypherId)
        {
            return GetCipher(ProductKeyCiphers, cypherId);
        }

        public CipherResolverResult GetRandomCipherForSerialNumberGeneration()
        {
            return GetRandomCipher(SerialNumberCiphers);
        }

        public CipherResolverResult GetCipherForSerialNumberGeneration(byte cypherId)
        {
            return GetCipher(SerialNumberCiphers, cypherId);
        }

        public CipherResolverResult GetRandomCipherForActivationKeyGeneration()
        {
            return GetRandomCipher(ActivationKeyCiphers);
        }

        public CipherResolverResult GetCipherForActivationKeyGeneration(byte cypherId)
        {
            return GetCipher(ActivationKeyCiphers, cypherId);
        }

        private CipherResolverResult GetRandomCipher(IList<CipherResolverResult> ciphers)
        {
            // Next(Count) returns 0 to Count − 1. With two entries per table, each call returns
            // index 0 or 1.
            return ciphers[_random.Next(ciphers.Count)];
        }

        private static CipherResolverResult GetCipher(IEnumerable<CipherResolverResult> ciphers, byte cypherId)
        {
            // Matching is on the Cipher id only, so a product key id looked up in the serial
            // number table is not found. An unknown id such as 0 gives the message "Cipher 0 is
            // unknown".
            var cipher = ciphers.FirstOrDefault(c => c.Cipher == cypherId);
            if (cipher == null)
            {
                throw new InvalidDataException(string.Format("Cipher {0} is unknown", cypherId));
            }

            return cipher;
        }
    }
}
