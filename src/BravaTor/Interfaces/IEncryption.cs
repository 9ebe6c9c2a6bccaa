/*
 * Contract for turning a plain key packet into encrypted bytes with a cipher key and type.
 */
namespace BravaTor.Interfaces
{
    using System.Collections.Generic;

    public interface IEncryption
    {
        IList<byte> Encrypt(IList<byte> keyBytes, IList<byte> cipherKey, IList<byte> cipherType);
    }
}
