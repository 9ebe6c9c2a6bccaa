/*
 * Contract for supplying the base URL of the online activation service.
 */
namespace BravaTor.Interfaces
{
    public interface IOnlineActivationUrlResolver
    {
        string Resolve();
    }
}
