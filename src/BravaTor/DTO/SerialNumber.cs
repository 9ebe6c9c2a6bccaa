/*
 * Raw and decrypted serial number data; Validate compares its CheckSum against the activation
 * code's checksum.
 */
namespace BravaTor.DTO
{
    public class SerialNumber
    {
        public ProductKey ProductKey { get; set; }

        public string SerialNumberKey { get; set; }

        public string DecryptedSerialNumberKey { get; set; }

        public string SerialNumberUniqueKey { get; set; }

        public byte CheckSum { get; set; }
    }
}
