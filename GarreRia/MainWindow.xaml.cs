/*
 * Runs a firmware-update window for one USB serial product. After the first render it enters the
 * disconnected state, where a one-second DispatcherTimer starts a background search (ComPortExist)
 * that finds the product's port, opens it and sets _connState. On the next tick the UI thread asks
 * the device ID and boot state and enables the main panel once the ID is nonzero. Choosing a file
 * enables the update button, whose thread resets the device into the boot loader, waits for it to
 * reappear, sends the size and then the file in device-sized packets, and resets it into the
 * application. Failures and device removal call NoConnection, which closes the port and restarts
 * the search.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Microsoft.Win32;

namespace GarreRia
{
	public partial class MainWindow
	{

		private readonly Product _product;
		private readonly Configuration _config = new Configuration();

		public MainWindow()
		{
			InitializeComponent();
			Log.LogState = false;

			// ComPortExist hands this Product to FindSerialDevices to pick the port; the Usb
			// string is in Windows hardware-ID form.
			_product = new Product
			{
				Name = "Align G3 handheld",
				Usb = @"USB\VID_2A58&PID_00BC",
				DeviceId = 188,//= 0xbc = 1011 1100
				Checksum = 33//= 0x21 = 0010 0001
			};

			Title = _product.Name;

			Global.SetBinding(MainPanel, IsEnabledProperty, _config, "MainPanelIsEnabled", BindingMode.OneWay);

			Global.SetBinding(GrayScaleMask, VisibilityProperty, _config, "GrayScaleMaskVisibility", BindingMode.OneWay);

			Global.SetBinding(SearchingPanel, VisibilityProperty, _config, "SearchingPanelVisibility", BindingMode.OneWay);

			//==========================更新區塊==========================
			Global.SetBinding(TxtUpdating, TextBlock.TextProperty, _updateInfo, "StateText", BindingMode.OneWay);//TxtUpdating.Text

			// _config and _updateInfo are field initializers, so they already exist when these
			// one-way bindings are made.
			Global.SetBinding(BarUpdating, RangeBase.ValueProperty, _updateInfo, "StatePercent", BindingMode.OneWay);//BarUpdating.Value
			//==========================搜尋線程宣告區==========================
			_searchDeviceTimer = new DispatcherTimer();
			_searchDeviceTimer.Tick += SearchDeviceTimer_Tick;
			_searchDeviceTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);//設定每1000毫秒搜尋裝置一次
			_searchDeviceThreadStart = ComPortExist;
			// Created but not started; each tick that needs a search replaces it, because a
			// finished Thread cannot be started again.
			_searchDeviceThread = new Thread(_searchDeviceThreadStart);
		}
		//==========================搜尋線程宣告區==========================
		private readonly DispatcherTimer _searchDeviceTimer;
		private readonly ThreadStart _searchDeviceThreadStart;
		private Thread _searchDeviceThread;

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			Log.ToConsole(LogMsgType.Normal, "************* 開始運行 *************");
			NoConnection();
		}

		public void NoConnection()
		{
			// Clearing the flag first makes the next tick start a new search instead of treating
			// the old port as live.
			_connState = false;
			_updateInfo.Clear();
			_config.MainPanelIsEnabled = false;

			_config.GrayScaleMaskVisibility = Visibility.Visible;

			_config.SearchingPanelVisibility = Visibility.Visible;
			// _comm stays null until the first port is found, hence the null-conditional close.
			_comm?.Close();

			_searchDeviceTimer.Start();
		}

		public void OnConnection()
		{
			_searchDeviceTimer.Stop();
			_config.SearchingPanelVisibility = Visibility.Collapsed;
			_config.MainPanelIsEnabled = true;
			_config.GrayScaleMaskVisibility = Visibility.Collapsed;
		}

		public void SearchDeviceTimer_Tick(object sender, EventArgs e)
		{
			// DispatcherTimer ticks run on the UI thread, so the device queries below block it;
			// when the ID is 0 the timer keeps running and _connState stays true, so the next tick
			// asks again.
			if (_connState)
			{
				Log.ToConsole(LogMsgType.Incoming, @"搜尋到裝置並連接成功");
				Communicator.DeviceId = Global.CommProcess.AskDeviceId();
				Global.CommProcess.AskBootState();
				if (Communicator.DeviceId == 0)
				{
					return;
				}
				OnConnection();
			}
			else if (_searchDeviceThread.IsAlive || _searchDeviceThread.ThreadState.Equals(System.Threading.ThreadState.Running))
			{
				Log.ToConsole(LogMsgType.Incoming, "上一個時間點的搜尋持續中");
			}
			else
			{
				_searchDeviceThread = new Thread(_searchDeviceThreadStart);
				_searchDeviceThread.Start();
			}
		}

		private string _fileName = "";
		private void btnOpenFile_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			{
				DefaultExt = ".apsm",
				Filter = @"binary file|*.bin",
			};
			var result = fileDialog.ShowDialog();
			// Cancelling leaves the previous file name and button state as they were.
			if (result != true) return;

			_fileName = fileDialog.FileName;
			
			BtnUpdate.IsEnabled = true;
			_updateInfo.Clear();
			_updateInfo.StateText = "Ready";
		}

		private void btnUpdate_Click(object sender, RoutedEventArgs e)
		{
			new Thread(UpdatingThread).Start();
			// The update runs off the UI thread, and disabling the button blocks a second
			// concurrent update; only picking a file enables it again.
			BtnUpdate.IsEnabled = false;
		}

		public void UpdatingThread()
		{
			// Closed when the update returns, on every path.
			using var openBinary = File.OpenRead(_fileName);
			var binarySize = (int) openBinary.Length;


			_updateInfo.StateText = "Initial Device";
			if (Global.CommProcess.SendReset(BootState.BootLoader) != true)
			{
				_updateInfo.StateText = "Initial Device Failed";
				Thread.Sleep(2000);
				NoConnection();
			}
			else
			{
				// Four dots at 300 ms give the device about 1.2 s to re-enumerate before polling
				// every 200 ms until ComPortExist reports a connection.
				for (var i = 1; i < 5; i++)
				{
					_updateInfo.StateText += ".";
					Thread.Sleep(300);
				}
				do
				{
					_updateInfo.StateText += ".";
					Thread.Sleep(200);
					ComPortExist();
				} while (!_connState);

				// New SendPacket instances read Communicator.DeviceId, so refreshing it here
				// stamps later packets with the boot loader's ID.
				Communicator.DeviceId = Global.CommProcess.AskDeviceId();

				_updateInfo.StateText = "Updating...";
				if (!Global.CommProcess.SetBinarySize(binarySize))
				{
					_updateInfo.StateText = "Update Failed";
					Thread.Sleep(2000);
					NoConnection();
					return;
				}

				var packetSize = Global.CommProcess.AskPacketSize();
				if (packetSize < 0)
				{
					_updateInfo.StateText = "Update Failed";
					Thread.Sleep(2000);
					NoConnection();
					return;
				}
				
				Log.LogState = false;
				var sendData = new byte[packetSize];
				var sendSize = 0;
				while (sendSize < binarySize)
				{
					// Only readSize bytes are sent, so a short final read never resends stale
					// bytes from the previous packet.
					var readSize = openBinary.Read(sendData, 0, packetSize);
					if (!Global.CommProcess.SendBinary(sendData, 0, readSize))
					{
						Log.LogState = true;
						_updateInfo.StateText = "Update Failed";
						Thread.Sleep(2000);
						NoConnection();
						return;
					}
					sendSize += readSize;
					// Multiplying before dividing keeps integer precision; a 1000-byte file with
					// 256-byte packets reports 25, 50, 75, then 98, and 100 is set only after the
					// device restarts.
					_updateInfo.StatePercent = (98 * sendSize) / binarySize;
				}
				Log.LogState = true;

				if (Global.CommProcess.SendReset(BootState.Application) != true)
				{
					// This branch only sets the text and does not call NoConnection.
					_updateInfo.StateText = "Update Failed - Incorrect Verification";
				}
				else
				{
					for (var i = 1; i < 5; i++)
					{
						_updateInfo.StateText += ".";
						Thread.Sleep(300);
					}
					do
					{
						_updateInfo.StateText += ".";
						Thread.Sleep(200);
						ComPortExist();
					} while (!_connState);

					Communicator.DeviceId = Global.CommProcess.AskDeviceId();
					_updateInfo.StatePercent = 100;
					_updateInfo.StateText = "Update Completed";
				}
			}
		}

		private readonly UpdateInfo _updateInfo = new UpdateInfo();

		private Communicator _comm;
		private bool _connState;

		/// <summary>
		/// Called from both the timer's search thread and the update thread; on success it replaces
		/// _comm and Global.CommProcess, and only the first matching device is used.
		/// </summary>
		public void ComPortExist()
		{
			//取得用product定義的PID搜尋COM端口(80ms左右)(如果有端口有COM開啟不會被搜尋)
			var stopWatch = new Stopwatch();
			stopWatch.Reset();
			stopWatch.Start();
			var serialDevices = Communicator.FindSerialDevices(_product);
			stopWatch.Stop();
			Log.ToConsole(LogMsgType.Warning, "搜尋時間 : " + stopWatch.Elapsed.TotalMilliseconds);
			if (serialDevices.Length == 0)
			{
				_connState = false;
				Log.ToConsole(LogMsgType.Warning, "沒有搜尋到裝置");
			}
			else
			{
				// NoConnection and DeviceRemove are handed to the Communicator as callbacks for
				// losing the connection and for removal events.
				_comm = new Communicator(serialDevices[0].PortName, NoConnection, DeviceRemove);
				if (!_comm.Open())
				{
					Log.ToConsole(LogMsgType.Error, @"有裝置卻無法連");
				}
				else
				{
					Global.CommProcess = new CommunicationProcess(_comm, NoConnection);
					_connState = true;
				}
			}
		}


		/// <summary>
		/// Signature matches a System.Management EventArrived handler.
		/// </summary>
		public void DeviceRemove(object sender, EventArrivedEventArgs e)
		{
			Log.ToConsole(LogMsgType.Warning, "偵測到拔除裝置...");
			NoConnection();
		}
	}
}
