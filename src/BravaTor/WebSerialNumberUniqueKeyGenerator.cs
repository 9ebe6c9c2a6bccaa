/*
 * Supplies a fixed unique key, so every serial number made with it carries the same six unique
 * bytes.
 */
namespace BravaTor
{
    using Interfaces;

    public class WebSerialNumberUniqueKeyGenerator : ISerialNumberUniqueKeyGenerator
    {
        public string GetUniqueKey()
        {
            return "000011110000";
        }
    }
}
