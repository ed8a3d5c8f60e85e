/*
 * A group of device rows for the grouped list. Because it is an ObservableCollection, it serves
 * both as the header's data and as the group's items. The LongName, ShortName and FontSize setters
 * raise PropertyChanged through the collection's protected OnPropertyChanged, so header bindings
 * update. Type decides which devices Add places here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using NORDELIX.Com;

namespace NORDELIX.Cells
{
    public class NordelixCellDataBluetoothInfoGroup : ObservableCollection<NordelixCellDataBluetoothInfo> 
    {
		private string longname;
		private string shortname;
		private double fontsize;

		public BluetoothType Type { get; set; }

		public string LongName
        {
			get { return longname; }
            set { longname = value; OnPropertyChanged(new PropertyChangedEventArgs("LongName")); }
        }

		public string ShortName
        {
			get { return shortname; }
			set { shortname = value; OnPropertyChanged(new PropertyChangedEventArgs("ShortName")); }
        }

		public double FontSize
        {
			get { return fontsize; }
			set { fontsize = value; OnPropertyChanged(new PropertyChangedEventArgs("FontSize")); }
        }
    }
}
