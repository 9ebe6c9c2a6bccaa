/*
 * Used both ways. To generate, set SerialNumber, Tools, Topics and ExpireDate. To decrypt or
 * re-encrypt, set ActivationCodeKey or DecryptedActivationCodeKey, and the other fields are filled
 * in.
 */
namespace BravaTor.DTO
{
    using System;

    public class ActivationCode
    {
        public SerialNumber SerialNumber { get; set; }

        public string ActivationCodeKey { get; set; }

        public string DecryptedActivationCodeKey { get; set; }

        public byte SerialNumberChecksum { get; set; }

        public long Tools { get; set; }

        public long Topics { get; set; }

        public DateTime ExpireDate { get; set; }

        public byte Unused { get; set; }
    }
}
