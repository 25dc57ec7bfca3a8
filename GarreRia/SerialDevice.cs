/*
 * Pairs a detected port name with its Plug and Play device name, which ToString joins as "COM3 :
 * USB Serial Device (COM3)".
 */
namespace GarreRia
{
    /// <summary>
    /// 電腦上已偵測到的Serial Port Device類別
    /// </summary>
    public class SerialDevice
    {
        public SerialDevice(string portName, string describe)
        {
            PortName = portName;
            Describe = describe;
        }

        public string PortName { get; set; }
        public string Describe { get; set; }

        public override string ToString()
        {
            return PortName + " : " + Describe;
        }
    }
}
