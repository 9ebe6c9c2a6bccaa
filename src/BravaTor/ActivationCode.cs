/*
 * Builds and reads 16-byte activation packets. GenerateActivationCode fills these slots: the
 * cipher id, a checksum slot, the serial checksum, tools, topics, the packed expiry date and a
 * random byte. It then fills in the checksum, encrypts the packet with the resolved cipher and
 * formats it as a string. DecryptActivationCode reverses this: it undoes the position shuffle and
 * the byte offsets, verifies the checksum and unpacks the fields into the DTO.
 * RecalculateChecksumAndEncryptActivationCode takes the decrypted key that DecryptActivationCode
 * writes out, refreshes byte 1 and encrypts it again with the cipher named in byte 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using BravaTor.DTO;
using BravaTor.Interfaces;

namespace BravaTor
{
    public class ActivationCode : IActivationCode
    {
        /// <summary>
        /// These are the multipliers for the packed expiry date. The month part plus the day is at
        /// most 12*35+31 = 451, which is below 3001, and the day is always below 35. Floor division
        /// in ConvertFromDateSerialToDate therefore recovers the year, month and day exactly.
        /// </summary>
        private const int CipherMonth = 35;
        private const int CipherYear = 3001;

        private readonly ICipherResolver _cipherResolver;
        private readonly IProductKeyFormatter _productKeyFormatter;
        private readonly ICheckSum _checkSum;
        private readonly IEncryption _encryption;
        /// <summary>
        /// Each instance has its own Random, used only for the filler byte P16.
        /// </summary>
        private readonly Random _random;

        public ActivationCode(ICipherResolver cipherResolver, IProductKeyFormatter productKeyFormatter, ICheckSum checkSum, IEncryption encryption)
        {
            _cipherResolver = cipherResolver;
            _productKeyFormatter = productKeyFormatter;
            _checkSum = checkSum;
            _encryption = encryption;
            _random = new Random();
        }
        
        public string GenerateActivationCode(DTO.ActivationCode context)
        {
            // Rejects a missing or blank serial number before any packet work starts.
            if (context == null || context.SerialNumber == null || string.IsNullOrEmpty(context.SerialNumber.SerialNumberKey.Trim()))
            {
                throw new NullReferenceException("Serial number is missing.");
            }

            var activationCodePacket = new List<byte>();

            // The cipher byte stored in P1 lets the later methods look up the same cipher settings
            // again.
            var cipherResolverResult = _cipherResolver.GetRandomCipherForActivationKeyGeneration();
            activationCodePacket.Add(cipherResolverResult.Cipher);

            // P2: 0 for later check sum
            activationCodePacket.Add(0);

            // P3: SerialNumber Checksum
            var packedSerialNumberKey = _productKeyFormatter.ConvertToBytes(context.SerialNumber.SerialNumberKey);
            // GetCheckSum returns byte 1 of the packed serial key, which is taken as that key's
            // stored checksum.
            var serialNumberCheckSum = _checkSum.GetCheckSum(packedSerialNumberKey);
            activationCodePacket.Add(serialNumberCheckSum);

            // P4-P7: Tools
            var toolsKey = context.Tools.ToString("X8");
            // X8 zero-pads Tools to eight hex digits. DecryptActivationCode rebuilds the value by
            // reading bytes 3 to 6 as two hex digits each.
            var packedToolsKeyPortion = _productKeyFormatter.ConvertToBytes(toolsKey);

            for (var i = 0; i < 4; i++)
            {
                activationCodePacket.Add(packedToolsKeyPortion[i]);
            }

            // P8-P12: Topics
            var topicsKey = context.Topics.ToString("X10");
            // Topics works the same way with ten hex digits and five bytes, which are read back
            // from bytes 7 to 11.
            var packedTopicsKeyPortion = _productKeyFormatter.ConvertToBytes(topicsKey);

            for (var i = 0; i < 5; i++)
            {
                activationCodePacket.Add(packedTopicsKeyPortion[i]);
            }

            // P13-P15: expired date
            var hexDateSerial = ConvertToDateSerialHex(context.ExpireDate);
            // The six hex digits are split into three pairs, most significant first, for P13 to
            // P15. Six digits hold serials up to 0xFFFFFF, which is enough for years up to 5590.
            var dateSerialKey1 = hexDateSerial.Substring(0, 2);
            var dateSerialKey2 = hexDateSerial.Substring(2, 2);
            var dateSerialKey3 = hexDateSerial.Substring(4, 2);

            activationCodePacket.Add(Convert.ToByte(Int32.Parse(dateSerialKey1, NumberStyles.HexNumber)));
            activationCodePacket.Add(Convert.ToByte(Int32.Parse(dateSerialKey2, NumberStyles.HexNumber)));
            activationCodePacket.Add(Convert.ToByte(Int32.Parse(dateSerialKey3, NumberStyles.HexNumber)));

            // P16: unused, filled with a random byte
            activationCodePacket.Add(Convert.ToByte(_random.Next(256)));

            // P2: actual check sum again
            var checkSumWritten = _checkSum.GenerateChecksum(activationCodePacket);
            activationCodePacket[1] = checkSumWritten;

            // The checksum is computed on the plain packet, before encryption.
            var encryptedPacket = _encryption.Encrypt(activationCodePacket, cipherResolverResult.CipherKey, cipherResolverResult.CipherType);

            return _productKeyFormatter.ConvertToString(encryptedPacket);
        }

        public string RecalculateChecksumAndEncryptActivationCode(DTO.ActivationCode decryptedActivationCode)
        {
            // The trim is used only for the blank check. The untrimmed string is what gets
            // converted below.
            if (decryptedActivationCode == null || string.IsNullOrEmpty(decryptedActivationCode.DecryptedActivationCodeKey.Trim()))
            {
                throw new NullReferenceException("Decrypted activation code is missing.");
            }

            var decryptedKeyPacket = _productKeyFormatter.ConvertToBytes(decryptedActivationCode.DecryptedActivationCodeKey);

            // The packet must be exactly 16 bytes, the layout that GenerateActivationCode
            // produces.
            if (decryptedKeyPacket.Count != 16)
            {
                throw new DataException("Decrypted activation key is invalid.");
            }

            // Recomputes byte 1 so that a decrypted packet whose other bytes were edited still
            // passes CheckSumIsMatch after it is encrypted again.
            var checkSum = _checkSum.GenerateChecksum(decryptedKeyPacket);
            decryptedKeyPacket[1] = checkSum;

            // In a decrypted packet, byte 0 is the cipher id that GenerateActivationCode wrote at
            // P1.
            var cipher = decryptedKeyPacket[0];

            var cipherResolverResult = _cipherResolver.GetCipherForActivationKeyGeneration(cipher);

            var encryptedKeyPacket = _encryption.Encrypt(decryptedKeyPacket, cipherResolverResult.CipherKey, cipherResolverResult.CipherType);

            return _productKeyFormatter.ConvertToString(encryptedKeyPacket);
        }

        public DTO.ActivationCode DecryptActivationCode(DTO.ActivationCode activationCode)
        {
            // The encrypted key must also pack to exactly 16 bytes.
            var packedActivationCodeKey = _productKeyFormatter.ConvertToBytes(activationCode.ActivationCodeKey);
            if (packedActivationCodeKey.Count != 16)
            {
                throw new DataException("Activation key is invalid.");
            }

            // Here the cipher is read from byte 0 of the packet that is still encrypted.
            var cipher = packedActivationCodeKey[0];

            var cipherSettings = _cipherResolver.GetCipherForActivationKeyGeneration(cipher);

            // Pre-fills 16 zeros so that the shuffled writes below can index any slot.
            var decryptedKeyPacket = new List<byte>();
            for (var i = 0; i < 16; i++)
            {
                decryptedKeyPacket.Add(0);
            }

            for (var i = 0; i < 16; i++)
            {
                // CipherType is a 1-based position table: the encrypted byte at position i moves
                // to slot CipherType[i]-1.
                decryptedKeyPacket[cipherSettings.CipherType[i] - 1] = packedActivationCodeKey[i];
            }

            for (var i = 0; i < 16; i++)
            {
                // Subtracts the key byte at each position and wraps the result into byte range.
                // For example, a stored 10 with key 30 gives -20, which RollBack255 turns into
                // 236.
                decryptedKeyPacket[i] = Convert.ToByte(_checkSum.RollBack255(decryptedKeyPacket[i] - cipherSettings.CipherKey[i]));
            }

            // This is set before the checksum test, so the decrypted key is on the DTO even when
            // the exception below is thrown.
            activationCode.DecryptedActivationCodeKey = _productKeyFormatter.ConvertToString(decryptedKeyPacket);

            var checkSumIsMatch = _checkSum.CheckSumIsMatch(decryptedKeyPacket);

            if (!checkSumIsMatch)
            {
                throw new DataException("Checksum not valid");
            }

            // P3
            activationCode.SerialNumberChecksum = decryptedKeyPacket[2];

            // P4-P7
            var toolsHexStr = string.Format("{0}{1}{2}{3}", decryptedKeyPacket[3].ToString("X2"), decryptedKeyPacket[4].ToString("X2"), decryptedKeyPacket[5].ToString("X2"), decryptedKeyPacket[6].ToString("X2"));
            // Four bytes give at most 0xFFFFFFFF, which fits in Int64 as a positive value.
            activationCode.Tools = Int64.Parse(toolsHexStr, NumberStyles.HexNumber);

            // P8-12
            var topicsHexStr = string.Format("{0}{1}{2}{3}{4}", decryptedKeyPacket[7].ToString("X2"), decryptedKeyPacket[8].ToString("X2"), decryptedKeyPacket[9].ToString("X2"), decryptedKeyPacket[10].ToString("X2"), decryptedKeyPacket[11].ToString("X2"));
            // Five bytes give at most 0xFFFFFFFFFF, which also fits in Int64.
            activationCode.Topics = Int64.Parse(topicsHexStr, NumberStyles.HexNumber);

            // P13
            activationCode.ExpireDate = ConvertFromDateSerialToDate(decryptedKeyPacket[12], decryptedKeyPacket[13], decryptedKeyPacket[14]);

            // P16
            activationCode.Unused = decryptedKeyPacket[15];

            return activationCode;
        }

        /// <summary>
        /// Packs a date as year*3001 + month*35 + day in six uppercase hex digits. For example,
        /// month 12 adds 420 and day 31 adds 31.
        /// </summary>
        private static string ConvertToDateSerialHex(DateTime pDate)
        {
            var day = pDate.Day;
            var month = pDate.Month * CipherMonth;
            var year = pDate.Year * CipherYear;
            
            var dateSerial = year + month + day;

            return dateSerial.ToString("X6");
        }

        private static DateTime ConvertFromDateSerialToDate(byte pSerial1, byte pSerial2, byte pSerial3)
        {
            var serial1Hex = pSerial1.ToString("X2");
            var serial2Hex = pSerial2.ToString("X2");
            var serial3Hex = pSerial3.ToString("X2");
            var dateSerialStr = serial1Hex + serial2Hex + serial3Hex;

            // Three bytes give at most 0xFFFFFF, which is well within int range.
            var dateSerial = Convert.ToInt64(int.Parse(dateSerialStr, NumberStyles.HexNumber));

            // Floor division by 3001 strips off the year first. The remainder divided by 35 gives
            // the month, and what is left is the day.
            var yearPart = dateSerial / Convert.ToDouble(CipherYear);

            var year = Convert.ToInt32(Math.Floor(yearPart));
            
            var monthPart = (dateSerial - year * CipherYear) / Convert.ToDouble(CipherMonth);
            
            var month = Convert.ToInt32(Math.Floor(monthPart));

            var dayPart = dateSerial - year * CipherYear - month * CipherMonth;

            var day = Convert.ToInt32(dayPart);

            // A month outside 1 to 12 leaves the month name empty before the date is parsed.
            var monthString = "";
            switch (month)
            {
                case 1:
                    monthString = "Jan";
                    break;
                case 2:
                    monthString = "Feb";
                    break;
                case 3:
                    monthString = "Mar";
                    break;
                case 4:
                    monthString = "Apr";
                    break;
                case 5:
                    monthString = "May";
                    break;
                case 6:
                    monthString = "Jun";
                    break;
                case 7:
                    monthString = "Jul";
                    break;
                case 8:
                    monthString = "Aug";
                    break;
                case 9:
                    monthString = "Sep";
                    break;
                case 10:
                    monthString = "Oct";
                    break;
                case 11:
                    monthString = "Nov";
                    break;
                case 12:
                    monthString = "Dec";
                    break;

            }

            // Builds a "day Mon year" string and parses it with the invariant culture, so the
            // English month abbreviations match whatever the current culture is.
            var date = string.Format("{0} {1} {2}", day.ToString(CultureInfo.InvariantCulture), monthString, year);

            return Convert.ToDateTime(date, CultureInfo.InvariantCulture);
        }
    }
}
