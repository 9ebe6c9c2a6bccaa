/*
 * Contract for converting key bytes to and from hex text, normalising keys, and grouping their
 * characters with spaces.
 */
namespace BravaTor.Interfaces
{
    using System.Collections.Generic;

    public interface IProductKeyFormatter
    {
        string ConvertToString(IList<byte> keyBytes);
        IList<byte> ConvertToBytes(string productKey);
        string CleanKey(string productKey);
        string AddSpacesToKey(string productKey);
    }
}
