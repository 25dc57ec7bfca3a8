using System;

namespace GarreRia
{
    public class SendPacket
    {
        /// <summary> 자동생성을 위한 Initial Header와 Checksum and ID </summary>
        private readonly byte _header, _checksum, _deviceId;

        private byte[] packet;

        public byte[] Packet => packet;

        /// <summary>
        /// Wraps an already built packet as is. No header is added and no checksum is computed.
        /// </summary>
        public SendPacket(byte[] packet)
        {
            this.packet = packet;
        }

        /// <summary>
        /// 패킷을 새로 작성하도록 한다.
        /// 이 생성자내부에서 새로운 패킷을 기본 생성자를 기반으로 호출하므로 꼭 한문장만 사용하도록 한다.
        /// </summary>
        /// <param name="command">작성하고 싶은 Command</param>
        /// <param name="data">Data값</param>
        public SendPacket(Command command, byte[] data) : this(command, data, 0, data.Length) { }

        /// <summary>
        /// Layout: header, checksum, device id, command, then length as low byte and high byte,
        /// then count data bytes. For example, count 300 gives 44 and 1. Calling this() first loads
        /// the header, checksum seed and device id.
        /// </summary>
        public SendPacket(Command command, byte[] data, int offset, int count)
            : this()
        {
            packet = new byte[count + 6]; // Start, CkSum, DevId, Cmd, Len0, Len1, + count

            packet[0] = _header;                // 시작
            packet[1] = _checksum;              // CheckSum, 계산 후, 변경
            packet[2] = _deviceId;              // Device ID
            packet[3] = (byte)command;          // 명령
            // Only lengths up to 65535 are representable in the two length bytes.
            packet[4] = (byte)(count % 256);    // LenL
            packet[5] = (byte)(count / 256);    // LenH

            // 배열 복사
            Array.Copy(data, offset, packet, 6, count);
            // CheckSum 계산
            CalChkSum(packet);
        }

        /// <summary>
        /// Default 생성자로서 Header, CheckSum, Id등 의 초기화를 수행한다.
        /// </summary>
        public SendPacket()
        {
            _header = Communicator.Header;
            _checksum = Communicator.Checksum;
            _deviceId = Communicator.DeviceId;
        }

        /// <summary>
        /// CheckSum을 계산
        /// </summary>
        /// <param name="packet">Check Sum을 적용할 패킷</param>
        private static void CalChkSum(byte[] packet)
        {
            // XORs every byte from the device id onward into the seed at index 1. The header is
            // excluded. This must run after the data copy, or the data would not be covered.
            for (int i = 2; i < packet.Length; ++i) packet[1] ^= packet[i];
        }

        public override string ToString()
        {
            // Bytes are printed in hex without padding, each followed by a space.
            string result = "";
            foreach (byte i in packet)
                result += $"0x{i:X}" + " ";
            return result;
        }
    }
}
