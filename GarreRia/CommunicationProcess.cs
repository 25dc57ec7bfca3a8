/*
 * Turns the Communicator request/reply exchange into typed device queries and firmware-update
 * steps. Each method sends one Command through Cmd, which returns the reply's payload bytes or
 * null, and then checks that payload's length and value. Failure comes back as a sentinel value
 * instead of an exception: 0, BootState.Null, null, false or -1, depending on the method. A
 * firmware update uses SetBinarySize, AskPacketSize and SendBinary. A successful SendReset closes
 * the shared port.
 */
using System;

namespace GarreRia
{
    /// <summary>
    /// 包裝與flybarless裝置之間通訊的類別
    /// 
    /// </summary>
    public class CommunicationProcess
    {
        public DelegateDefine DelegateObj;

        public delegate void DelegateDefine();

        private Communicator _comm;

        public CommunicationProcess(Communicator comm)
        {
            _comm = comm;
        }

        public CommunicationProcess(Communicator comm, DelegateDefine delegateObj)
        {
            _comm = comm;
            DelegateObj = delegateObj;
        }

        public void Update(Action nextAction, SendPacket nextSendPacket)
        {
        }    

        public void Do()
        {



        }

        /// <summary>
        /// 詢問Device ID
        /// </summary>
        /// <returns>Device ID</returns>
        public byte AskDeviceId()
        {
            var packet = _comm.Cmd(Command.AskDeviceId);
            // A missing reply, or one that is not exactly one byte, yields 0.
            return packet == null || packet.Length != 1 ? (byte)0 : packet[0];
        }

        /// <summary>
        /// 詢問Boot State
        /// </summary>
        /// <returns>Boot State</returns>
        public BootState AskBootState()
        {
            var packet = _comm.Cmd(Command.AskBootState);
            // The single reply byte is cast straight to BootState. No reply or a wrong length
            // gives BootState.Null.
            return packet == null || packet.Length != 1 ? BootState.Null : (BootState)packet[0];
        }

        /// <summary>
        /// 設為Boot模式
        /// </summary>
        public bool? SendReset(BootState bootState)
        {
            // Returns null when there is no usable reply, true when the device answers 0x01, and
            // false for any other byte.
            var packet = _comm.Cmd(Command.SendReset, new[] { (byte)bootState });

            if (packet == null || packet.Length != 1) return null;
            if (packet[0] == 0x01)
            {
                // After a success reply the port is closed, so later commands through this
                // Communicator no longer reach the device.
                _comm.Close();
                return true;
            }

            Log.ToConsole(LogMsgType.Error, "Failed for Reset To " + bootState + "; at Norremex.APSM.CommunicationProcess.SendReset");
            return false;
        }

        public bool SetBinarySize(int size)
        {
            // BitConverter encodes the size as four bytes in the machine's byte order, so a
            // little-endian machine sends 1024 as 00 04 00 00. Communicator gives this command an
            // 8000 ms reply timeout instead of 1500 ms.
            var packet = _comm.Cmd(Command.SetBinarySize, BitConverter.GetBytes(size));

            if (packet == null) return false;
            
            if (packet.Length != 1)
            {
                Log.ToConsole(LogMsgType.Error, "Return Data Length Failed : " + packet.Length + " ; at Norremex.APSM.CommunicationProcess.AskPacketSize");
                return false;
            }

            if (packet[0] == 0x01)
                return true;
            else
            {
                Log.ToConsole(LogMsgType.Error, "Failed to set Binary Size; at Norremex.APSM.CommunicationProcess.SetBinarySize");
                return false;
            }
        }

        /// <summary>
        /// 詢問Packet Size
        /// </summary>
        /// <returns>Packet Size</returns>
        public short AskPacketSize()
        {
            var packet = _comm.Cmd(Command.AskPacketSize);

            // -1 means no reply, or a reply that isn't exactly two bytes.
            if (packet == null) return -1;

           if(packet.Length != 2)
            {
                Log.ToConsole(LogMsgType.Error, "Return Data Length Failed : " + packet.Length  + " ; at Norremex.APSM.CommunicationProcess.AskPacketSize");
                return -1;
            }

            

            // The two reply bytes are read in the machine's byte order, so on a little-endian
            // machine 0x00 0x01 gives 256.
            return BitConverter.ToInt16(packet, 0);
        }

        /// <summary>
        /// 送出韌體檔案給flybarless更新
        /// </summary>
        /// <param name="tdata">韌體檔案Bytes[]</param>
        /// <param name="offset">開始讀取的位置</param>
        /// <param name="count">要讀取的數目</param>
        public bool SendBinary(byte[] tdata, int offset, int count)
        {
            // Only tdata[offset] through tdata[offset + count - 1] go to SendPacket for framing.
            // The device's single reply byte must be 0x01 for success.
            var packet = _comm.Cmd(Command.SendBinary, tdata, offset, count);

            if (packet == null) return false;

            if(packet.Length != 1)
            {
                Log.ToConsole(LogMsgType.Error, "Return Data Length Failed : " + packet.Length + " ; at Norremex.Flybarless4GX.CommunicationProcess.SendBinary");
                return false;
            }

            if (packet[0] == 0x01)
                return true;
            
            Log.ToConsole(LogMsgType.Error, "Failed to send firmware birary data; at Norremex.Flybarless4GX.CommunicationProcess.SendBinary");
            return false;
        }
    }
}
