/*
 * Checks and collects one reply from the device as its bytes arrive. It verifies the header,
 * device ID and command, takes the payload length from two bytes, and checks an XOR checksum once
 * the declared length is reached.
 */
namespace GarreRia
{
    /// <summary>
    /// 自flybarless裝置返回的封包類別
    /// </summary>
    public class ReturnPacket
    {
        private readonly byte _header;
        public readonly byte Checksum;
        private readonly byte _deviceId;

        private readonly Command _command;
        /// <summary>
        /// Six prefix bytes come before the payload: header, one unchecked byte, device ID,
        /// command, then length low and high.
        /// </summary>
        private int PackageLength { get { return _dataLength + 6; } }
        public Command Command { get { return _command; } }

        private int _dataLength;

        private byte[] _data;
        public byte[] Data { get { return _data; } }

        /// <summary>
        /// The running XOR starts at 0x3F and takes in every received byte, including the header.
        /// </summary>
        private byte _checksum = 0x3F;
        private int _idx;

        public ReturnPacket(Command command) : this()
        {
            _command = command;
        }

        public ReturnPacket()
        {
            _header = Communicator.Header;
            Checksum = Communicator.Checksum;
            _deviceId = Communicator.DeviceId;
        }

        public bool Add(byte buff)
        {
            Log.ToConsole(LogMsgType.Normal, string.Format("0x{0:X}", buff) + " ");
            _checksum ^= buff;
            switch (_idx)
            {
                case 0:
                    if (buff != _header)
                        throw new PacketFormatException("Header 錯誤");
                    break;
                case 1:
                    // This byte is not checked on its own, but it still feeds the XOR.
                    break;
                case 2:
                    if (buff != _deviceId)
                        throw new PacketFormatException("DeviceID 錯誤");
                    break;
                case 3:
                    if (buff != (byte)_command)
                        throw new PacketFormatException("Command 錯誤");
                    break;
                case 4:
                    {
                        _dataLength += (buff);
                        break;
                    }
                case 5:
                    {
                        // The length is little-endian. Bytes 0x02 then 0x01 give 2 + 256 = 258
                        // payload bytes, so the packet ends after 264 bytes.
                        _dataLength += (buff * 0x100);
                        _data = new byte[_dataLength];
                        break;
                    }
                default:
                    {
                        _data[_idx - 6] = buff;
                        break;
                    }
            }
            _idx++;

            // Add returns false when the packet is complete, which stops the read loop. A zero
            // length ends the packet right after byte 5, leaving Data empty.
            if (_idx == PackageLength)
                return _checksum != Checksum ? throw new PacketFormatException("Checksum 錯誤") : false;

            return true;
        }

        public override string ToString()
        {
            var ret = "";
            foreach (byte b in _data)
            {
                // Bytes are printed without zero padding, so 5 shows as 0x5.
                ret += string.Format("0x{0:X}", b) + " ";
            }
            return ret;
        }
    }
}
