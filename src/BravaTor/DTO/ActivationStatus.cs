/*
 * Status codes an activation returns, from success to exceeded, invalid or expired.
 */
namespace BravaTor.DTO
{
    public enum ActivationStatus
    {
        Success = 1,
        Failure = 2,
        ExceededMax = 3,
        NotValid = 4,
        Expired = 5
    }
}
