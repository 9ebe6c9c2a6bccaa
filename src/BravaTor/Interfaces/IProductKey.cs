/*
 * Contract for generating an encrypted product key string and decrypting one back.
 */
namespace BravaTor.Interfaces
{
    using DTO;

    public interface IProductKey
    {
        string GenerateProductKey(ProductKey context);
        ProductKey DecryptProductKey( string productKey);
    }
}
