/*
 * View model for one device row: it wraps a BluetoothDeviceInfo and exposes Title, Detail, Symbol,
 * FontSize and ButtonVisible, each raising PropertyChanged so the bound cell refreshes.
 * ButtonCommand forwards a tap to OnButtonClick and passes this row.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using NORDELIX.Sys;
using NORDELIX.Com;
using SkiaSharp.Views.Forms;

namespace NORDELIX.Cells
{
    public class NordelixCellDataBluetoothInfo : INotifyPropertyChanged
    {

        public BluetoothDeviceInfo DeviceInfo;
        public NordelixCellBluetoothInfoButtonMode ButtonMode;
        public Action<NordelixCellDataBluetoothInfo> OnButtonClick;
        

        private string title;
        private string detail;
        /// <summary>
        /// Starts visible; both list classes overwrite it with their own ButtonVisible when they
        /// create a row.
        /// </summary>
        private bool buttonvisible = true;
        private double fontsize;
        private string symbol;
        

        /// <summary>
        /// The empty default handler lets the setters raise the event without a null check, even
        /// before any binding subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public NordelixCellDataBluetoothInfo(BluetoothDeviceInfo deviceinfo, NordelixCellBluetoothInfoButtonMode buttonMode, Action<NordelixCellDataBluetoothInfo> onButtonClick)
        {
            DeviceInfo = deviceinfo;
            ButtonMode = buttonMode;
            Update();
            OnButtonClick = onButtonClick;
            // The can-execute check always returns true, so the button is never disabled.
            ButtonCommand = new Command(ButtonClick, () => { return true; });
        }

        public void Update()
        {
            Title = DeviceInfo.Title;
            Detail = DeviceInfo.InfoText;
            // Delete mode shows the delete image, and every other mode shows the settings image.
            Symbol = ButtonMode == NordelixCellBluetoothInfoButtonMode.Delete ? "Delete32.png" : "Settings32.png";
        }

        public string Title
        {
            get { return title; }
            set { title = value; PropertyChanged(this, new PropertyChangedEventArgs("Title"));  }
        }

        public string Detail
        {
            get { return detail; }
            set { detail = value; PropertyChanged(this, new PropertyChangedEventArgs("Detail")); }
        }


		public double FontSize
        {
            get { return fontsize; }
            set { fontsize = value; PropertyChanged(this, new PropertyChangedEventArgs("FontSize")); }
        }

		public string Symbol
        {
            get { return symbol; }
            set { symbol = value; PropertyChanged(this, new PropertyChangedEventArgs("Symbol")); }
        }

		public bool ButtonVisible
        {
            get { return buttonvisible; }
			set { buttonvisible = value; PropertyChanged(this, new PropertyChangedEventArgs("ButtonVisible")); }
        }

       public System.Windows.Input.ICommand ButtonCommand { get; set; }

        public void ButtonClick()
        {
            // With no action supplied, a tap does nothing.
            OnButtonClick?.Invoke(this);
        }
    }
}
