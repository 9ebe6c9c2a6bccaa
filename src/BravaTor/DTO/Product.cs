/*
 * Product identifiers as single-bit long flags, so several products can be combined into one value
 * with bitwise OR.
 */
namespace BravaTor.DTO
{
    using System;

    [Flags]
    public enum Product: long
    {
        /// <summary>
        /// Unknown is 0x01, not zero, so it is a flag bit like the others.
        /// </summary>
        Unknown = 0x01,
        Qvr5 = 0x02,
        Qvr40 = 0x04,
        Qvr100 = 0x08,
        Qvr250 = 0x10,
        Qvr500 = 0x20,
        Qvr1000 = 0x40,

        Collab5 = 0x80,
        Collab40 = 0x100,
        Collab100 = 0x200,
        Collab250 = 0x400,
        Collab500 = 0x800,
        Collab1000 = 0x1000,

        Content = 0x2000,
        Qtopia = 0x4000,
        Wizteach = 0x8000


    }
}
