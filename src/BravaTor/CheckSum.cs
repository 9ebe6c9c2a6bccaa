/*
 * Computes and checks a one-byte sum over a key packet, skipping byte 1 because that byte holds
 * the sum itself. GenerateChecksum and CheckSumIsMatch share the same loop, and the two roll
 * helpers keep sums and differences within byte range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BravaTor.Interfaces;

namespace BravaTor
{
    public class CheckSum : ICheckSum
    {
        public Byte GenerateChecksum(IList<byte> keyBytes)
        {
            // Adds every byte except index 1, modulo 256. For example, 200 then 100 gives 300,
            // which rolls over to 44.
            var checkSum = 0;
            for (var i = 0; i < keyBytes.Count; i++)
            {
                if (i == 1)
                {
                    // P2  must be 0!!!!
                    continue;
                }
                checkSum = RollOver255(checkSum + keyBytes[i]);
            }

            return Convert.ToByte(checkSum);
        }

        public int RollOver255(int pSum)
        {
            // One subtraction is enough because the callers add a running sum of at most 255 to a
            // single byte, giving at most 510.
            if (pSum > 255) pSum -= 256;
            return pSum; 
        }

        public int RollBack255(int pSum)
        {
            // Maps a difference from -255 to -1 back into the range 1 to 255.
            if (pSum < 0) pSum = 256 + pSum;
            return pSum;
        }

        public bool CheckSumIsMatch(IList<byte> keyBytes)
        {
            var checkSumIsMatch = false;
            var checkSum = 0;
            for (var i = 0; i < keyBytes.Count; i++)
            {
                if (i == 1)
                {
                    // P2  must be 0!!!!
                    continue;
                }

                checkSum = RollOver255(checkSum + keyBytes[i]);
            }
            // The packet matches only when the recomputed sum equals the stored byte 1.
            if (Convert.ToByte(checkSum) == keyBytes[1])
            {
                checkSumIsMatch = true;
            }

            return checkSumIsMatch;
        }

        public byte GetCheckSum(IList<byte> keyBytes)
        {
            // Returns the stored checksum byte instead of computing one, so the list needs at
            // least two bytes.
            if (keyBytes == null  || keyBytes.Count < 2)
            {
                throw new DataException("keyBytes are invalid");
            }
            return keyBytes[1];
        }


      
    }
}
