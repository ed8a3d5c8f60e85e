/*
 * Builds a picker title list from the stored Bluetooth custom device infos and maps a picked index
 * back to a device identifier. Build must run before Identifier, because it sets the index offset.
 * An identifier not found among the infos gets its own first entry. A "-" entry for no device
 * comes next, then one entry per stored info in list order.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Com;

namespace NORDELIX.Soft.App
{
	public class BluetoothFixedTargetEventArgs : EventArgs 
	{
		public string Identifier;
		public BluetoothFixedTargetEventArgs (string identifier)
		{
			Identifier = identifier;
		}
	}

	public class BluetoothFixedTargetList
	{
		bool _unknownDevice;
		string _identifier;

		int _selectedIndex;

		public int SelectedIndex { get { return _selectedIndex;}}

		public void Build(string identifier)
		{
			_identifier = identifier;
			_selectedIndex = 0;
			_unknownDevice = false;
			if (!String.IsNullOrEmpty (_identifier))
			{
				int idx = CPM.Comm.Bluetooth.FindCustomInfoIndex (_identifier);
				// Adding one skips the "-" entry, so info 0 sits at index 1.
				if (idx >= 0) _selectedIndex = idx+1;
				else _unknownDevice = true;
			}
			Titles.Clear ();
			// The unknown identifier is shown through MacAddressFromIdentifier, ahead of the "-"
			// entry.
			if (_unknownDevice) Titles.Add(BluetoothDeviceInfo.MacAddressFromIdentifier (_identifier, _identifier));
			Titles.Add("-");
			for (int i = 0; i < CPM.Comm.Bluetooth.CustomInfos.Count;i++)
			{
				Titles.Add(CPM.Comm.Bluetooth.CustomInfos[i].Title);
			}
		}

		/// <summary>
		/// With an unknown device, index 0 returns the stored identifier, 1 is "-" and returns "",
		/// and 2 maps to info 0. Without one, 0 returns "" and 1 maps to info 0.
		/// </summary>
		public string Identifier (int selectedIndex)
		{
			_selectedIndex = selectedIndex;
			int idx = -1;
			if (_unknownDevice)
			{
				if (_selectedIndex == 0) return _identifier;
				if (_selectedIndex > 1) idx = _selectedIndex - 2;
			}
			else
			{
				if (_selectedIndex > 0) idx = _selectedIndex-1;
			}
			if ((idx >= 0) && (idx < CPM.Comm.Bluetooth.CustomInfos.Count))
			{
				try
				{
					return CPM.Comm.Bluetooth.CustomInfos[idx].Identifier;
				}
				catch {}
			}
			return "";
		}

		public List<string> Titles = new List<string>();
	}
}
