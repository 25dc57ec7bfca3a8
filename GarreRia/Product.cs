/*
 * A plain data holder that pairs a product's name and USB string with its device ID and checksum
 * bytes.
 */
namespace GarreRia
{
	public class Product
	{
		public string Name { get; set; }
		public string Usb { get; set; }
		public byte DeviceId { get; set; }
		public byte Checksum { get; set; }

		public Product()
		{
		}

		public Product(string name, string usb, byte deviceId, byte checksum)
		{
			Name = name;
			Usb = usb;
			DeviceId = deviceId;
			Checksum = checksum;
		}
	}
}
