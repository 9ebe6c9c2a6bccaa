/*
 * Builds and reads 16-byte serial numbers that carry a product key. Generation joins the cleaned
 * product key and the unique key from the injected generator, parses them as hex, prefixes a
 * random cipher id and a checksum byte, then encrypts and formats the result. Decryption undoes
 * the byte reordering and key subtraction, verifies the checksum, then splits out eight product
 * key bytes and six unique key bytes and passes the product key to IProductKey for its own
 * decryption. The 16-byte length required when decrypting holds only when the product key gives 8
 * bytes and the unique key 6.
 */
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
            // A null productKey throws from Trim before this check; only blank text reaches the
            // explicit throw.
            if (string.IsNullOrEmpty(productKey.Trim()))
            {
                throw new NullReferenceException("productKey");
            }

            // The returned DTO keeps the product key exactly as passed in, spaces included.
            var output = new DTO.SerialNumber {ProductKey = new DTO.ProductKey {EncryptedKey = productKey}};

            var serialNumberUniqueKey = _serialNumberUniqueKeyGenerator.GetUniqueKey();

            // Cleaning leaves hex-only text; e.g. 000011110000 from the web generator gives bytes
            // 00 00 11 11 00 00.
            serialNumberUniqueKey = _productKeyFormatter.CleanKey(serialNumberUniqueKey);

            productKey = _productKeyFormatter.CleanKey(productKey);

            // ConvertToBytes strips the joining space again, so the bytes are the product key's
            // followed by the unique key's.
            var keyInput = string.Format("{0} {1}", productKey, serialNumberUniqueKey);

            var bytes = _productKeyFormatter.ConvertToBytes(keyInput);

            var cipher = _cipherResolver.GetRandomCipherForSerialNumberGeneration();

            // After both inserts: 0 cipher id, 1 checksum, then product key bytes, then unique key
            // bytes.
            bytes.Insert(0, cipher.Cipher);
            // The checksum slot holds 0 while the checksum is computed, then is overwritten.
            bytes.Insert(1, 0x00);

            var checkSum = _checkSum.GenerateChecksum(bytes);

            bytes[1] = checkSum;

            var encryptedBytes = _encryption.Encrypt(bytes, cipher.CipherKey, cipher.CipherType);

            output.SerialNumberKey = _productKeyFormatter.ConvertToString(encryptedBytes);
            // Returns the cleaned unique key, not the generator's raw text.
            output.SerialNumberUniqueKey = serialNumberUniqueKey;

            return output;
        }

        public DTO.SerialNumber DecryptSerialNumber(DTO.SerialNumber context)
        {
            // Only SerialNumberKey is taken from context; every other field is rebuilt.
            var output = new DTO.SerialNumber
                             {
                                 SerialNumberKey = context.SerialNumberKey
                             };

            //Clean the serial number key
            output.SerialNumberKey = _productKeyFormatter.CleanKey(output.SerialNumberKey);

            // ConvertToBytes cleans its own input, so dashes or spaces in the stored key are
            // accepted.
            var serialNumberKeyBytes = _productKeyFormatter.ConvertToBytes(context.SerialNumberKey);

            // Exactly 16 bytes, 32 hex digits after cleaning: cipher id, checksum, 8 product key
            // bytes and 6 unique key bytes.
            if (serialNumberKeyBytes.Count != 16)
            {
                throw new NotSupportedException("Serial number is not supported or invalid");
            }

            // As in ProductKey, the cipher id is read from the first encrypted byte.
            var cypherId = serialNumberKeyBytes[0];
            var cypher = _cipherResolver.GetCipherForSerialNumberGeneration(cypherId);

            var decryptedKeyPacket = new List<byte>();

            for (int i = 0; i < 16; i++)
            {
                decryptedKeyPacket.Add(0x00);
            }

            for (int i = 0; i < 16; i++)
            {
                // 1-based slots as in ProductKey: a CipherType entry of 16 sends that byte to
                // index 15.
                decryptedKeyPacket[cypher.CipherType[i] - 0x01] = serialNumberKeyBytes[i];
            }

            for (int i = 0; i < 16; i++)
            {
                // Subtracts the key byte and maps the difference back with RollBack255;
                // Convert.ToByte throws if it is still outside 0 to 255.
                decryptedKeyPacket[i] = Convert.ToByte(_checkSum.RollBack255(decryptedKeyPacket[i] - cypher.CipherKey[i]));
            }

            // Set before the checksum test, but a mismatch throws below, so the caller never sees
            // it.
            output.DecryptedSerialNumberKey = _productKeyFormatter.ConvertToString(decryptedKeyPacket);

            var checkSumIsMatch = _checkSum.CheckSumIsMatch(decryptedKeyPacket);

            if (!checkSumIsMatch)
            {
                throw new InvalidDataException("Checksum is invalid");
            }

            // Bytes 2-9 are the product key's eight encrypted bytes, re-encoded below as 16 hex
            // digits for DecryptProductKey.
            var productKeyByte1 = decryptedKeyPacket[2];
            var productKeyByte2 = decryptedKeyPacket[3];
            var productKeyByte3 = decryptedKeyPacket[4];
            var productKeyByte4 = decryptedKeyPacket[5];

            var productKeyByte5 = decryptedKeyPacket[6];
            var productKeyByte6 = decryptedKeyPacket[7];
            var productKeyByte7 = decryptedKeyPacket[8];
            var productKeyByte8 = decryptedKeyPacket[9];

            var productKeyString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", productKeyByte1.ToString("X2"), productKeyByte2.ToString("X2"), productKeyByte3.ToString("X2"), productKeyByte4.ToString("X2"), productKeyByte5.ToString("X2"), productKeyByte6.ToString("X2"), productKeyByte7.ToString("X2"), productKeyByte8.ToString("X2"));

            // Bytes 10-15 are the unique key, returned as 12 hex digits without spaces.
            output.SerialNumberUniqueKey = string.Format("{0}{1}{2}{3}{4}{5}", decryptedKeyPacket[10].ToString("X2"), decryptedKeyPacket[11].ToString("X2"), decryptedKeyPacket[12].ToString("X2"), decryptedKeyPacket[13].ToString("X2"), decryptedKeyPacket[14].ToString("X2"), decryptedKeyPacket[15].ToString("X2"));
            // Decrypting the embedded product key throws InvalidDataException if its own checksum
            // fails.
            output.ProductKey = _productKey.DecryptProductKey(productKeyString);
            // EncryptedKey is the spaceless 16-digit string built above, so it becomes four
            // blocks, e.g. 0123456789ABCDEF gives 0123 4567 89AB CDEF.
            output.ProductKey.EncryptedKey = _productKeyFormatter.AddSpacesToKey(output.ProductKey.EncryptedKey);

            // GetCheckSum receives the still-encrypted bytes parsed from the input, not the
            // decrypted packet.
            var values = _productKeyFormatter.ConvertToBytes(context.SerialNumberKey);
            output.CheckSum = _checkSum.GetCheckSum(values);

            return output;
        }
    }
}
