/*
 * Outcomes of validating a key, each naming which check failed.
 */
namespace BravaTor.DTO
{
    public enum ValidateStatus
    {
        Unknown = 0x00,
        Valid = 0x01,
        SerialNumberCheckSumNoMatch = 0x02,
        ProductKeyNoMatch = 0x03,
        MissingData = 0x04
    }
}
