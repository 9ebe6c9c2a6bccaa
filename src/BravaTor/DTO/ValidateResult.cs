/*
 * Validate's verdict: IsValid plus a status naming the first check that failed.
 */
namespace BravaTor.DTO
{
    public class ValidateResult
    {
        public bool IsValid { get; set; }
        public ValidateStatus Status { get; set; }
    }
}
