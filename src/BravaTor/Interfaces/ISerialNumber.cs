/*
 * Contract for building a serial number from a product key and for decrypting one.
 */
namespace BravaTor.Interfaces
{
    using DTO;

    public interface ISerialNumber
    {
        SerialNumber GenerateSerialNumber(string productKey);
        SerialNumber DecryptSerialNumber(SerialNumber context);
    }
}
