/*
 * Exception type for malformed packets, providing the standard four constructors; the
 * parameterless one supplies a fixed default message.
 */
using System;
using System.Runtime.Serialization;

namespace GarreRia
{
    public class PacketFormatException : Exception
    {
        public PacketFormatException() : base("Packet IsNot Format.") { }

        public PacketFormatException(string message) : base(message) { }

        public PacketFormatException(string message, Exception inner) : base(message, inner) { }

        protected PacketFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
