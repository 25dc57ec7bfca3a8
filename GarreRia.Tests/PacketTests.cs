using System.Linq;
using Xunit;

namespace GarreRia.Tests
{
    /// <summary>
    /// SendPacket and ReturnPacket both read Communicator's static Header, Checksum and DeviceId,
    /// so every test touching them lives in this one class and runs in sequence.
    /// </summary>
    public class PacketTests
    {
        public PacketTests()
        {
            Communicator.Header = 0x3F;
            Communicator.Checksum = 0x21;
            Communicator.DeviceId = 0xBC;
        }

        [Fact]
        public void SentPacketReadsBackAsTheSameData()
        {
            var source = Enumerable.Range(0, 400).Select(i => (byte)(i * 7)).ToArray();
            var packet = new SendPacket(Command.SendBinary, source, 50, 300).Packet;

            var reply = new ReturnPacket(Command.SendBinary);
            for (var i = 0; i < packet.Length - 1; i++)
                Assert.True(reply.Add(packet[i]));
            Assert.False(reply.Add(packet[packet.Length - 1]));

            Assert.Equal(source.Skip(50).Take(300).ToArray(), reply.Data);
        }

        [Theory]
        [InlineData(0)] // header
        [InlineData(2)] // device id
        [InlineData(3)] // command
        [InlineData(1)] // checksum
        public void MalformedReplyThrows(int index)
        {
            var packet = new SendPacket(Command.AskPacketSize, new byte[] { 0x00, 0x01 }).Packet;
            packet[index] ^= 0x01;

            var reply = new ReturnPacket(Command.AskPacketSize);
            Assert.Throws<PacketFormatException>(() =>
            {
                foreach (var b in packet)
                    reply.Add(b);
            });
        }
    }
}
