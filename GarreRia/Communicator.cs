/*
 * Opens a serial link to the device, frames each command through SendPacket, and reads the reply
 * one byte at a time into a ReturnPacket until it is complete. FindSerialDevices finds candidate
 * ports through WMI. It also sets the static DeviceId and Checksum that each later ReturnPacket
 * compares against, so a product's values apply only after it runs. Open starts a WMI watcher that
 * reports removal of the port's Plug and Play device, and Close stops it. Cmd retries malformed
 * replies up to three times and reports other failures through CommDelegateObj.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace GarreRia
{
    /// <summary>
    /// 和Spectrum 3之間的通訊類別
    /// </summary>
    public class Communicator
    {
        /// <summary>
        /// These statics are shared by all instances. ReturnPacket copies them when it is
        /// constructed, so a change affects only packets created later.
        /// </summary>
        public static byte Header = 0x3F;
        public static byte Checksum = 0x21;
        public static byte DeviceId;

        public delegate void CommunicatorDelegateDefine();

        public bool IsOpen
        {
            get { return _comport.IsOpen; }
        }

        public string PortName
        {
            get { return _comport.PortName; }
            set { _comport.PortName = value; }
        }

        private SerialPort _comport;
        public CommunicatorDelegateDefine CommDelegateObj;

        private ManagementEventWatcher removal;

        public Communicator(string portName, CommunicatorDelegateDefine commDelegateObj, EventArrivedEventHandler deviceRemoveEvent) : this(new SerialPort(portName), commDelegateObj, deviceRemoveEvent) { }


        public Communicator(SerialPort comport, CommunicatorDelegateDefine commDelegateObj, EventArrivedEventHandler deviceRemoveEvent)
        {
            _comport = comport;
            // The port runs at 115200 baud with 8 data bits. Parity, stop bits and handshake keep
            // the SerialPort defaults.
            _comport.BaudRate = 115200;
            _comport.DataBits = 8;
            
            CommDelegateObj = commDelegateObj;

            // The watcher polls every two seconds for deletion of a Win32_PnPEntity whose name
            // ends in "(COMn)" for this port, e.g. "USB Serial Device (COM3)". The handler fires
            // only after Open starts the watcher.
            WqlEventQuery wql =
                new WqlEventQuery(
                    "__InstanceDeletionEvent",
                    new TimeSpan(0, 0, 0, 2),
                    "TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance.Name LIKE '%(" + EscapeWql(comport.PortName) + ")'");
            removal = new ManagementEventWatcher(wql);
            removal.EventArrived += deviceRemoveEvent;
        }

        /// <summary>
        /// 尋找已連接到電腦的裝置
        /// </summary>
        /// <returns>Serial Ports of APSM devices</returns>
        public static SerialDevice[] FindSerialDevices()
        {
            return FindSerialDevices(new Product());
        }

        /// <summary>
        /// 依不同的產品尋找已連接到電腦的Norremex 裝置
        /// </summary>
        /// <param name="product">產品資訊</param>
        /// <returns>已連接的設備名稱列表</returns>
        public static SerialDevice[] FindSerialDevices(Product product)
        {
            // Both values are overwritten at once for all Communicator instances.
            DeviceId = product.DeviceId;
            Checksum = product.Checksum;

            var ports = new List<SerialDevice>();
            string[] portNames = SerialPort.GetPortNames();

            using var searcher = new ManagementObjectSearcher(
                new ManagementScope("\\\\.\\ROOT\\cimv2"),
                new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%)' AND DeviceID LIKE '%" + EscapeWql(product.Usb) + "%'"));

            using var collection = searcher.Get();
            foreach (var managementObject in collection.Cast<ManagementBaseObject>().Where(managementObject => managementObject["Name"] != null))
            {
                // The parentheses keep "COM1" from matching an entity named "...(COM10)". The
                // break below limits each entity to at most one SerialDevice.
                var matchedPorts =
                    portNames.Where(portName => managementObject["Name"].ToString().Contains("(" + portName + ")"));
                foreach (var item in matchedPorts)
                {
                    Log.ToConsole(LogMsgType.Normal,
                        " portName "+managementObject["Name"]+" " + item + " >>  " +
                                  managementObject["DeviceID"]);
                    ports.Add(new SerialDevice(item, managementObject["Name"].ToString()));
                    break;
                }
            }
            return ports.ToArray();
        }

        private static string EscapeWql(object value)
        {
            // Backslashes are doubled and single quotes escaped, so the value can sit inside a
            // quoted WQL string literal.
            return Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 打開Serial Port
        /// </summary>
        /// <returns>是否成功?</returns>
        public bool Open()
        {
            Log.ToConsole(LogMsgType.Normal, "***** 開啟comport *****");
            // An already open port returns false, the same result as a failed open.
            if (_comport.IsOpen)
            {
                Log.ToConsole(LogMsgType.Warning, "開啟comport: 早已開啟!!!!");
                return false;
            }

            try
            {
                _comport.Open();
                // The removal watcher starts only after the port has opened.
                removal.Start();
                Log.ToConsole(LogMsgType.Normal, "啟用偵測裝置移除事件");
                // Both buffers are cleared so leftover bytes are not read as the start of the next
                // reply.
                _comport.DiscardOutBuffer();
                _comport.DiscardInBuffer();
                Log.ToConsole(LogMsgType.Normal, "***** 開啟comport完成 *****");
                return true;
            }
            catch (System.IO.IOException e)
            {
                Log.ToConsole(LogMsgType.Error, "開啟comport失敗: " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.ToConsole(LogMsgType.Error, "開啟comport失敗: " + e.Message);
            }
            // Only IOException and UnauthorizedAccessException become false. Any other exception
            // from opening the port or starting the watcher propagates to the caller.
            return false;
        }

        /// <summary>
        /// 關閉Serial Port
        /// </summary>
        public void Close()
        {
            try
            {
                Log.ToConsole(LogMsgType.Normal, "停用偵測裝置移除事件");
                // The watcher is stopped even when the port is not open.
                removal.Stop();
                if (_comport != null && _comport.IsOpen)
                {
                    _comport.Close();
                    // With the reference cleared, IsOpen and PortName throw and Open cannot
                    // reopen, so a new Communicator is needed.
                    _comport = null;
                    Log.ToConsole(LogMsgType.Normal, "***** 關閉comport完成 *****");
                }
                else
                    Log.ToConsole(LogMsgType.Warning, "關閉comport: 不存在 or 沒開啟");
            }
            catch (System.IO.IOException e)
            {
                Log.ToConsole(LogMsgType.Error, "關閉comport失敗: " + e.Message);
            }
            catch (Exception e)
            {
                Log.ToConsole(LogMsgType.Error, "關閉comport失敗: " + e.InnerException + e.Message);
            }
        }

        /// <summary>
        /// 送出Command並在一定時間內得到回傳值，若失敗，自動重試
        /// </summary>
        /// <param name="command">Command類型</param>
        /// <returns>回傳值</returns>
        public byte[] Cmd(Command command)
        {
            // The payload is empty, so SendPacket frames the command with no data bytes.
            return Cmd(command, new byte[0]);
        }

        /// <summary>
        /// 送出準備好的值
        /// </summary>
        public byte[] Cmd(Command command, byte[] tData)
        {
            return Cmd(command, tData, 0, tData.Length);
        }

        public byte[] Cmd(Command command, byte[] tData, int offset, int count)
        {
            // Makes up to three attempts, each resending the whole command. Only
            // PacketFormatException leads to a retry.
            var failCount = 0;

            while (failCount < 3)
            {
                try
                {
                    //準備傳送Package
                    SendPacket sendPacket = new SendPacket(command, tData, offset, count);

                    Log.ToConsole(LogMsgType.Outgoing, "傳送 " + command + " >> " + sendPacket);
                    SendThroughSerialPort(sendPacket);
                    Log.ToConsole(LogMsgType.Outgoing, "完成", false);



                    //接受Package
                    ReturnPacket packet = ReceiveThroughSerialPort(command);


                   Log.ToConsole(LogMsgType.Outgoing, "回應 " + command + " >> " + packet);
                   Log.ToConsole(LogMsgType.Outgoing,
                       "-------------------------------------------------------------------");



                    // Data holds only the payload bytes that follow the six-byte reply prefix.
                    return packet.Data;
                }
                catch (PacketFormatException e)
                {
                    Log.ToConsole(LogMsgType.Error, "傳送詢問: " + command + " 時，返回PacketFormatException: " + e.Message);
                    failCount++;
                }
                catch (System.IO.IOException e)
                {
                    Log.ToConsole(LogMsgType.Error, "傳送詢問: " + command + " 時，返回IOException: " + e.Message);
                    // IO, invalid-operation, timeout and any other exception end the call at once.
                    // The delegate is called and null is returned without a retry.
                    CommDelegateObj();
                    return null;
                }
                catch (InvalidOperationException e)
                {
                    Log.ToConsole(LogMsgType.Error, "傳送詢問: " + command + " 時，返回InvalidOperationException: " + e.Message);
                    CommDelegateObj();
                    return null;
                }
                catch (TimeoutException e)
                {
                    Log.ToConsole(LogMsgType.Error, "傳送詢問: " + command + " 時，返回TimeoutException: " + e.Message);
                    CommDelegateObj();
                    return null;
                }
                catch (Exception e)
                {
                    Log.ToConsole(LogMsgType.Error, "傳送詢問: " + command + " 時，返回 Exception: " + e.Message);
                    CommDelegateObj();
                    return null;
                }
            }
            // Reached after three malformed replies in a row. The caller gets the same null as for
            // any other failure.
            CommDelegateObj();
            return null;
        }

        /// <summary>
        /// 送出串列封包
        /// </summary>
        /// <param name="sendPacket">封包類別</param>
        private void SendThroughSerialPort(SendPacket sendPacket)
        {
            _comport.ReadTimeout = 700;
            var data = sendPacket.Packet;
            _comport.Write(data, 0, data.Length);
        }

        /// <summary>
        /// 取得回傳串列封包
        /// </summary>
        /// <param name="command">要求Command</param>
        private ReturnPacket ReceiveThroughSerialPort(Command command)
        {
            // SetBinarySize may take up to 8000 ms to answer, and every other command allows 1500
            // ms. The limit applies to each ReadByte, and exceeding it raises TimeoutException.
            _comport.ReadTimeout = command.Equals(Command.SetBinarySize) ? 8000 : 1500;

            ReturnPacket packet = new ReturnPacket(command);

            // Add returns false once the declared length is reached and throws on a bad byte. The
            // loop therefore ends on a complete packet, a format error or a read timeout.
            do { } while (packet.Add((byte)_comport.ReadByte()));

            return packet;
        }
    }
}
