/*
 * Enumerations shared by the program: boot states, log message categories and command codes.
 */
namespace GarreRia
{
	public enum BootState : byte
	{
		BootLoader = 0,
		Application = 1,
		Null = 2,
	};
	public enum LogMsgType
	{
		Incoming = 0,
		Outgoing = 1,
		Normal = 2,
		Warning = 3,
		Error = 4,
	};
	/// <summary>
	/// The enum is byte-backed, so each command casts directly to a single byte value.
	/// </summary>
	public enum Command : byte
	{
		AskBootState = 0x00,
		AskDeviceId = 0x0, //詢問裝置ID
		AskVersion = 0x01, //詢問裝置版本
		SetBinarySize = 0x02, //設定檔案大小
		AskPacketSize = 0x03, //詢問封包大小
		SendBinary = 0x04, //傳送檔案
		SendReset = 0x05, //送出重啟指令
		SetDefault = 0x06,
		AskRadio = 0x14,//詢問雷達輻射 10 10100
		AskParameters = 0x15,//讀取參數 10101
		UpdateParameters = 0x16,//全部欄位更新 10110
		UpdateParameter = 0x17,
	};
}
