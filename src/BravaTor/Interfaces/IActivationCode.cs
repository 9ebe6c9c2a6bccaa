/*
 * Contract for creating, decrypting, and re-checksumming then re-encrypting activation codes held
 * in an ActivationCode object.
 */
namespace BravaTor.Interfaces
{
    using DTO;

    public interface IActivationCode
    {
        string GenerateActivationCode(ActivationCode context);
        ActivationCode DecryptActivationCode(ActivationCode activationCode);
        string RecalculateChecksumAndEncryptActivationCode(ActivationCode decryptedActivationCode);

    }
}
