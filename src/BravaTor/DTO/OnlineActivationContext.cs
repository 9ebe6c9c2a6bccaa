/*
 * Input data for an online activation: product key, serial number and IP address.
 */
namespace BravaTor.DTO
{
    public class OnlineActivationContext
    {
        public string ProductKey { get; set; }
        public string SerialNumber { get; set; }
        public string IpAddress { get; set; }
    }
}
