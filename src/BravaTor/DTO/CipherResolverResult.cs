/*
 * One cipher entry: its id, key bytes and position order, all used together.
 */
namespace BravaTor.DTO
{
    using System.Collections.Generic;

    public class CipherResolverResult
    {
        public byte Cipher { get; set; }
        public IList<byte> CipherKey { get; set; }
        public IList<byte> CipherType { get; set; }
    }
}
