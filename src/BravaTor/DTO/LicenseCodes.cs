/*
 * The activation code text and the serial number text, as a fetcher returns them.
 */
namespace BravaTor.DTO
{
    public class LicenseCodes
    {
        public string ActivationCode { get; set; }
        public string SerialNumber { get; set; }
    }
}
