/*
 * Extends the shared communication manager with the app's connection type lists, device choice
 * lists and file storage for modules and Bluetooth infos. The constructor installs GetImageID and
 * GetInfoText as the static image and text providers for connection type infos and module cells.
 * Start must run before the lists are used. It fills the supported connection types, adding Serial
 * only on Windows devices, and copies them plus a None entry into the setting types. It then
 * builds the datalogger and modem choice lists and loads modules and Bluetooth infos from the app
 * data folder.
 */
using System.Collections.Generic;
using System.IO;
using NORDELIX.Com;
using NORDELIX.DL;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
	public class CommunicationManager : NORDELIX.Com.CommManager
	{
		public CommModule SelectedModule;

		public List<ConDeviceInfo> SupportedDataloggers;
		public List<ConDeviceInfo> SupportediModems;
		public SupportedConTypes SettingConTypes;

		public CommunicationManager()
		{
			SettingConTypes = new SupportedConTypes();
			SupportedDataloggers = new List<ConDeviceInfo>();
			SupportediModems = new List<ConDeviceInfo>();
			ConTypeInfo.OnGetImageID = GetImageID;
			CommModuleCellData.OnGetImageID = GetImageID;
			CommModuleCellData.OnGetInfoText = GetInfoText;
		}

		public void Start()
		{
			SupportedTypes.Clear();
			SupportedTypes.Add(ConType.BT);
			SupportedTypes.Add(ConType.INet);
			if (CPM.IsWindowsDevice)
			{
				SupportedTypes.Add(ConType.Serial);
			}
	
			SettingConTypes.Clear();
			for (int i = 0; i < SupportedTypes.Count; i++)
			{
				SettingConTypes.Add(SupportedTypes[i].ConType);
			}
			// The None entry is shown with the connection manager title in SettingConTypesTitles.
			SettingConTypes.Add(ConType.None);
	
			// Index 0 is the disabled choice and index 1 the automatic one; the remaining entries
			// name fixed device classes.
			SupportedDataloggers = new List<ConDeviceInfo>(6)
			{
				new ConDeviceInfo(DeviceClass.unknown, Localization.Text(IDS.deaktiviert, true, "")),
				new ConDeviceInfo(DeviceClass.DL, Localization.Text(IDS.Automatisch, true, "")),
				new ConDeviceInfo(DeviceClass.N5, "N5"),
				new ConDeviceInfo(DeviceClass.N6, "N6"),
				new ConDeviceInfo(DeviceClass.N7, "N7"),
				new ConDeviceInfo(DeviceClass.MPK, "MPK"),
			};
			// The modem list holds a disabled choice and one for version 3 or later, whose title
			// is the localized version text followed by ≥ 3.
			SupportediModems = new List<ConDeviceInfo>(2)
			{
				new ConDeviceInfo(DeviceClass.unknown, Localization.Text(IDS.deaktiviert, true, "")),
				new ConDeviceInfo(DeviceClass.I3, Localization.Text(IDS.Version, true, "") + " \u2265 3")
			};
	
			LoadCommModules();
			LoadBluetoothinfos();
		}

		public List<string> SupportedTypesTitles
		{
			get 
			{ 
				List<string> list = new List<string>();
				for (int i = 0; i < SupportedTypes.Count; i++)
				{
					list.Add(SupportedTypes[i].Title); 
				}
				return list; 
			}
		}

		public List<string> SettingConTypesTitles
		{
			get 
			{ 
				List<string> list = new List<string>();
				for (int i = 0; i < SettingConTypes.Count; i++)
				{
					list.Add(SettingConTypes[i].ConType == ConType.None ? Localization.Text(IDS.Verbindungsmanager, true, "") : SettingConTypes[i].Title); 
				}
				return list; 
			}
		}

		public bool BaudIsVariable(ConType contype)
		{
			// Serial, USB and Internet connections have a selectable baud rate; Bluetooth and
			// every other type do not.
			return new List<ConType> { ConType.Serial, ConType.USB, ConType.INet }.Contains(contype);
		}

		#region CommModules

	    /// <summary>
	    /// Each known type has a connected, a disconnected and a neutral image, and any other state
	    /// falls back to the neutral one. For example, BT with Connected gives Wireless32c.png.
	    /// Types not listed give null.
	    /// </summary>
	    public string GetImageID(ConType contype, CommConnectionState state = CommConnectionState.unknown)
		{
			switch (contype)
			{
				case ConType.USB:
					switch (state)
					{
						case CommConnectionState.Connected: return "Usb32c.png";
						case CommConnectionState.Disconnected: return "Usb32d.png";
						default: return "Usb32.png";
					}
				case ConType.Serial:
					switch (state)
					{
						case CommConnectionState.Connected: return "Comport32c.png";
						case CommConnectionState.Disconnected: return "Comport32d.png";
						default: return "Comport32.png";
					}
				case ConType.BT:
					switch (state)
					{
						case CommConnectionState.Connected: return "Wireless32c.png";
						case CommConnectionState.Disconnected: return "Wireless32d.png";
						default: return "Wireless32.png";
					}
				case ConType.INet:
					switch (state)
					{
						case CommConnectionState.Connected: return "INet32c.png";
						case CommConnectionState.Disconnected: return "INet32d.png";
						default: return "INet32.png";
					}
				default:
					return null;
			}
		}

		static string CommModulePath { get { return Path.Combine(FileSystem.AppDataDirectory, "CommModules.xml");}}

		public bool LoadCommModules()
		{
			return CommModuleManager.LoadCommModules(CommModulePath, Modules, true);
		}

		public bool SaveCommModules()
		{
			return CommModuleManager.SaveCommModules(CommModulePath, Modules);
		}

		static string BluetoothCustomInfosPath { get { return Path.Combine(FileSystem.AppDataDirectory, "BluetoothInfos.xml");}}

		/// <summary>
		/// Reads the older preference-based list: keys prefixed BtDev0_ up to the stored count,
		/// each giving type, names, read mode, speed (default 19200) and visibility. Entries with
		/// an empty identifier are dropped.
		/// </summary>
		static List<BluetoothDeviceInfo> LoadPreferencesBluetoothinfos()
		{
			List<BluetoothDeviceInfo> list = new List<BluetoothDeviceInfo>();
			int count = Preferences.Get ("BtDevsCount", 0);
			for (int i = 0; i < count; i++)
			{
				string sub = "BtDev" + i.ToString () + "_";
				BluetoothDeviceInfo info = new BluetoothDeviceInfo();
				info.Type = Preferences.Get (sub + "LE", false) ? Com.BluetoothType.LE : Com.BluetoothType.Classic;
				info.Name = Preferences.Get (sub + "Name", "");
				info.Identifier = Preferences.Get (sub + "Identifier", "");
				info.CustomName = Preferences.Get (sub + "CustomName", "");
				info.ReadMode = Preferences.Get (sub + "BTA", true) ? Com.BluetoothReadMode.BTA : Com.BluetoothReadMode.Internal;
				info.ReadSpeed = Preferences.Get (sub + "Speed",19200);
				info.ShowAlways = Preferences.Get (sub + "ShowAlways", false);
				if (info.Identifier != "") list.Add(info);
			}
			return list;
		}

		/// <summary>
		/// Loads the XML file into a fresh list. When that yields no entries, it falls back to the
		/// preference entries and saves them, so the XML file holds them from then on. The return
		/// value is the XML load's result, not the fallback's.
		/// </summary>
		public bool LoadBluetoothinfos()
		{
			Bluetooth.CustomInfos = new List<BluetoothDeviceInfo>();
			bool result = LoadBluetoothCustomInfos (BluetoothCustomInfosPath, ref Bluetooth.CustomInfos, true);
			if (Bluetooth.CustomInfos.Count == 0)
			{
				Bluetooth.CustomInfos = LoadPreferencesBluetoothinfos ();
				SaveBluetoothinfos ();
			}
			return result;
		}

		public void SaveBluetoothinfos()
		{
			// Marks XML storage as in use and sets the preference count to 0, so a later
			// preference fallback reads no entries.
			Preferences.Set ("BtDevsXml", true);
			Preferences.Set("BtDevsCount", 0);
			SaveBluetoothCustomInfos (BluetoothCustomInfosPath, Bluetooth.CustomInfos);
		}

		#endregion
	}
}
