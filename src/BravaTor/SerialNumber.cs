namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using DTO;
    using Interfaces;

    public class SerialNumber : ISerialNumber
    {
        private readonly ISerialNumberUniqueKeyGenerator _serialNumberUniqueKeyGenerator;
        private readonly IProductKeyFormatter _productKeyFormatter;
        private readonly ICipherResolver _cipherResolver;
        private readonly ICheckSum _checkSum;
        private readonly IEncryption _encryption;
        private readonly IProductKey _productKey;

        public SerialNumber(ISerialNumberUniqueKeyGenerator serialNumberUniqueKeyGenerator, IProductKeyFormatter productKeyFormatter, ICipherResolver cipherResolver, ICheckSum checkSum, IEncryption encryption, IProductKey productKey)
        {
            _serialNumberUniqueKeyGenerator = serialNumberUniqueKeyGenerator;
            _productKeyFormatter = productKeyFormatter;
            _cipherResolver = cipherResolver;
            _checkSum = checkSum;
            _encryption = encryption;
            _productKey = productKey;
        }

        public DTO.SerialNumber GenerateSerialNumber(string productKey)
        {
            if (string.IsNullOrEmpty(productKey.Trim()))
            {
                throw new NullReferenceException("productKey");
            }

            var output = new DTO.SerialNumber {ProductKey = new DTO.ProductKey {EncryptedKey = productKey}};

            var serialNumberUniqueKey = _serialNumberUniqueKeyGenerator.GetUniqueKey();

            serialNumberUniqueKey = _productKeyFormatter.CleanKey(serialNumberUniqueKey);

            productKey = _productKeyFormatter.CleanKey(productKey);

            var keyInput = string.Format("{0} {1}", productKey, serialNumberUniqueKey);

            var bytes = _productKeyFormatter.ConvertToBytes(keyInput);

            var cipher = _cipherResolver.GetRandomCipherForSerialNumberGeneration();

            bytes.Insert(0, cipher.Cipher);
            bytes.Insert(1, 0x00);

            var checkSum = _checkSum.GenerateChecksum(bytes);

            bytes[1] = checkSum;

            var encryptedBytes = _encryption.Encrypt(bytes, cipher.CipherKey, cipher.CipherType);

            output.SerialNumberKey = _productKeyFormatter.ConvertToString(encryptedBytes);
            output.SerialNumberUniqueKey = serialNumberUniqueKey;

            return output;
        }

        public DTO.SerialNumber DecryptSerialNumber(DTO.SerialNumber context)
        {
            var output = new DTO.SerialNumber
                             {
                                 SerialNumberKey = context.SerialNumberKey
                             };

            //Clean the serial number key
            output.SerialNumberKey = _productKeyFormatter.CleanKey(output.SerialNumberKey);

            var serialNumberkeyBytes = _productKeyFormatter.ConvertToBytes(context.SerialNumberKey);

            if (serialNumberkeyBytes.Count != 16)
            {
                throw new NotSupportedException("Serial number is not supported or invalid");
            }

            var cypherId = serialNumberkeyBytes[0];
            var cypher = _cipherResolver.GetCipherForSerialNumberGeneration(cypherId);

            var parallelBytes = new List<byte>();

            for (int i = 0; i < 16; i++)
            {
                parallelBytes.Add(0x00);
            }

            for (int i = 0; i < 16; i++)
            {
                parallelBytes[cypher.CipherType[i] - 0x01] = serialNumberkeyBytes[i];
            }

            for (int i = 0; i < 16; i++)
            {
                parallelBytes[i] = Convert.ToByte(_checkSum.RollBack255(parallelBytes[i] - cypher.CipherKey[i]));
            }

            output.DecryptedSerialNumberKey = _productKeyFormatter.ConvertToString(parallelBytes);

            var checkSumIsMatch = _checkSum.CheckSumIsMatch(parallelBytes);

            if (!checkSumIsMatch)
            {
                throw new InvalidDataException("Checksum is invalid");
            }

            var hex1 = parallelBytes[2];
            var hex2 = parallelBytes[3];
            var hex3 = parallelBytes[4];
            var hex4 = parallelBytes[5];

            var hex5 = parallelBytes[6];
            var hex6 = parallelBytes[7];
            var hex7 = parallelBytes[8];
            var hex8 = parallelBytes[9];

            var productKeyString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", hex1.ToString("X2"), hex2.ToString("X2"), hex3.ToString("X2"), hex4.ToString("X2"), hex5.ToString("X2"), hex6.ToString("X2"), hex7.ToString("X2"), hex8.ToString("X2"));

            output.SerialNumberUniqueKey = string.Format("{0}{1}{2}{3}{4}{5}", parallelBytes[10].ToString("X2"), parallelBytes[11].ToString("X2"), parallelBytes[12].ToString("X2"), parallelBytes[13].ToString("X2"), parallelBytes[14].ToString("X2"), parallelBytes[15].ToString("X2"));
            output.ProductKey = _productKey.DecryptProductKey(productKeyString);
            output.ProductKey.EncryptedKey = _productKeyFormatter.AddSpacesToKey(output.ProductKey.EncryptedKey);

            var values = _productKeyFormatter.ConvertToBytes(context.SerialNumberKey);
            output.CheckSum = _checkSum.GetCheckSum(values);

            return output;
        }
    }
}
