/*
 * Reports the device's power, battery, network and storage state from Android system services and
 * the sticky battery broadcast. Each value is read fresh on every property access, and nothing is
 * cached.
 */
using System;
using Android.Content;
using Briveren.Client.PlatformSpecific.Abstract;
using Android.Telephony;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;

namespace Briveren.Client.PlatformSpecific.Android
{
	public class AndroidDeviceInformation : IDeviceInformation
	{
		private Context context;

		public AndroidDeviceInformation(Context context)
		{
			this.context = context;

			
		}

		#region IDeviceInformation implementation

		public bool IsOnPower
		{
			get
			{
				// Registering a null receiver for the sticky battery-changed broadcast just
				// returns its last intent. A plugged value of 1 or 2 counts as on power; anything
				// else counts as not, including the -1 default when the extra is absent.
				var batteryStatus = context.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged)).GetIntExtra("plugged", -1);
				System.Console.WriteLine("batteryStatus: " + batteryStatus);
				if (batteryStatus == 1 || batteryStatus == 2)
					return true;
				
				return false;
			}
		}

		public bool IsOnWifi
		{
			get
			{
				var connInfo = (WifiManager) context.GetSystemService(Context.WifiService);
				// The Wi-Fi manager reports network id -1 when it has no current network.
				if (connInfo.ConnectionInfo.NetworkId != -1)
					return true;
				return false;
			}
		}
		
		public bool IsNetworkAvailable
		{
			get
			{
				var connManager = (ConnectivityManager) context.GetSystemService(Context.ConnectivityService);
				var activeNetwork = connManager.ActiveNetworkInfo;
				if (activeNetwork != null && activeNetwork.IsConnected)
					return true;
				return false;
			}
		}

		public byte GSMStrength
		{
			get
			{
				return (byte)new NeighboringCellInfo ().Rssi;
			}
		}

		public byte BatteryLevel
		{
			get
			{
				// The level extra is cast to byte, so the -1 default for a missing extra becomes
				// 255.
				return (byte)context.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged)).GetIntExtra("level", -1);
			}
		}

		public string EnvironmentFolder
		{
			get
			{
				return context.FilesDir.ToString();
			}
		}

		#endregion
	}
}
