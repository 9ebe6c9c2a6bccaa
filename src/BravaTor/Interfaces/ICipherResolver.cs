/*
 * Contract for choosing ciphers for product keys, serial numbers and activation keys. Generation
 * picks one at random; decryption looks one up by the id byte read back from a key. Each result
 * carries the id byte, a cipher key and a byte-order table.
 */
namespace BravaTor.Interfaces
{
    using DTO;

    public interface ICipherResolver
    {
        CipherResolverResult GetRandomCipherForProductKeyGeneration();
        CipherResolverResult GetCipherForProductKeyGeneration(byte cypherId);
        CipherResolverResult GetRandomCipherForSerialNumberGeneration();
        CipherResolverResult GetCipherForSerialNumberGeneration(byte cypherId);
        CipherResolverResult GetRandomCipherForActivationKeyGeneration();
        CipherResolverResult GetCipherForActivationKeyGeneration(byte cypherId);
    }
}
