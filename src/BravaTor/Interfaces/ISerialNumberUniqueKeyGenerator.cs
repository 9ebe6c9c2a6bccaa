/*
 * Contract for supplying the unique hex string packed into each generated serial number.
 */
namespace BravaTor.Interfaces
{
    public interface ISerialNumberUniqueKeyGenerator
    {
        string GetUniqueKey();
    }
}
