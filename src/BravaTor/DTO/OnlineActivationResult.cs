/*
 * Outcome of an online activation: a status, the resulting activation key and a message.
 */
namespace BravaTor.DTO
{
    public class OnlineActivationResult
    {
        public ActivationStatus Status { get; set; }
        public string ActivationKey { get; set; }
        public string Message { get; set; }
    }
}
