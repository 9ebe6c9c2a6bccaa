/*
 * Returns a fixed, compiled-in base address for the activation service.
 */
namespace BravaTor
{
    using Interfaces;

    public class OnlineActivationUrlResolver : IOnlineActivationUrlResolver
    {
        public string Resolve()
        {
            return "http://test.services.example/api";
        }
    }
}
