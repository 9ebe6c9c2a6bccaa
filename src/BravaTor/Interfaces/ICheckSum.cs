/*
 * Contract for computing and checking the checksum byte of a key packet, plus RollOver255 and
 * RollBack255 adjustments.
 */
namespace BravaTor.Interfaces
{
    using System.Collections.Generic;

    public interface ICheckSum
    {
        byte GenerateChecksum(IList<byte> keyBytes);
        int RollOver255(int pSum);
        int RollBack255(int pSum);
        bool CheckSumIsMatch(IList<byte> keyBytes);
        byte GetCheckSum(IList<byte> keyBytes);
    }
}
