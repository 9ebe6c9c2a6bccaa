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
            if (context == null)
            {
                throw new NullReferenceException("context");
            }

            var cipher = _cipherResolver.GetRandomCipherForProductKeyGeneration();

            var partnerCode = context.PartnerCode;
            var volume = context.Unique;

            var rand = Convert.ToByte(Random.Next(0, 255));
            byte checkSum = 0;

            var unique = volume.ToString("X8");

            var byte4 = Convert.ToByte(int.Parse(unique.Substring(0, 2), NumberStyles.HexNumber));
            var byte5 = Convert.ToByte(int.Parse(unique.Substring(2, 2), NumberStyles.HexNumber));
            var byte6 = Convert.ToByte(int.Parse(unique.Substring(4, 2), NumberStyles.HexNumber));
            var byte7 = Convert.ToByte(int.Parse(unique.Substring(6, 2), NumberStyles.HexNumber));

            var file = new List<byte> { cipher.Cipher, checkSum, partnerCode, byte4, byte5, byte6, byte7, rand };

            checkSum = _checkSum.GenerateChecksum(file);

            file[1] = checkSum;

            var hex = _encryption.Encrypt(file, cipher.CipherKey, cipher.CipherType);

            return _productKeyFormatter.ConvertToString(hex);
        }

        public DTO.ProductKey DecryptProductKey(string productKey)
        {
            var output = new DTO.ProductKey {EncryptedKey = productKey};

            var bytes = _productKeyFormatter.ConvertToBytes(productKey);

            if (bytes.Count > 0)
            {
                var cypherId = bytes[0];

                var cipherResult = _cipherResolver.GetCipherForProductKeyGeneration(cypherId);

                var parallelBytes = new List<byte>();

                for (int i = 0; i < 8; i++)
                {
                    parallelBytes.Add(0x00);
                }

                for (int i = 0; i < 8; i++)
                {
                    parallelBytes[cipherResult.CipherType[i] - 0x01] = bytes[i];
                }

                for (int i = 0; i < 8; i++)
                {
                    parallelBytes[i] = Convert.ToByte(_checkSum.RollBack255(parallelBytes[i] - cipherResult.CipherKey[i]));
                }

                output.DecryptedKey = _productKeyFormatter.ConvertToString(parallelBytes);

                var checkSumIsMatch = _checkSum.CheckSumIsMatch(parallelBytes);

                if (!checkSumIsMatch)
                {
                    throw new InvalidDataException("Checksum does not match");
                }

                output.PartnerCode = parallelBytes[2];

                var byte2 = parallelBytes[3];
                var byte3 = parallelBytes[4];
                var byte4 = parallelBytes[5];
                var byte5 = parallelBytes[6];

                output.NotUsed = parallelBytes[7];

                var hex9 = byte2.ToString("X2");
                var hex8 = byte3.ToString("X2");
                var hex7 = byte4.ToString("X2");
                var hex6 = byte5.ToString("X2");

                var uniqueString = hex9 + hex8 + hex7 + hex6;

                output.Unique = Convert.ToInt64(int.Parse(uniqueString, NumberStyles.HexNumber));
            }

            return output;

        }
    }
}
