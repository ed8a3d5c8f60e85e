/*
 * Holds the bindable cell model for one communication module, plus the page's result arguments.
 * Each cell derives its title, detail text, symbol, button icon and colors from its module in
 * Update. The info text and image come from static providers that another class installs, and all
 * cells share static colors and a static font size. Property setters raise PropertyChanged so
 * bound views refresh. The four commands forward button, tap, drag start and drop to the callbacks
 * that the owning list assigns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using NORDELIX.Com;
using System.Windows.Input;

namespace NORDELIX.Soft.App
{
	public class CommModulePageEventArgs : EventArgs 
	{
		public int Result;
		public CommModule Module;
		public CommModulePageEventArgs() { }	
	}

	public class CommModuleCellData : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Starts with an empty handler, so the setters can raise the event without a null check.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (a, b) => { };

		public CommModule Module;
		public Action<CommModuleCellData> OnButtonClick, OnTapped, OnDragStart, OnDropped;

		/// <summary>
		/// These providers are shared by every cell; while they are unset, Update gives an empty
		/// detail and no symbol.
		/// </summary>
		static Func<ConType, CommConnectionState, string> onGetImageID = null;
		static Func<CommModule, string> onGetInfoText = null;

        private CommModuleCellButtonMode buttonmode;

		string title;
		string detail;
		string symbol;
		bool buttonvisible = true;
		string buttonicon;
		static Color colorItemBack = Color.Transparent;
		static Color colorItemText = Color.Black;
		static Color colorSelectedBack = Color.Orange;
		static Color colorSelectedText = Color.Blue;
		static Color colorSeparatorLine = Color.LightGray;
		bool selected;
		/// <summary>
		/// Instance colors start from the static defaults when the cell is created. Later changes
		/// to the statics reach a cell only through Update or Selected.
		/// </summary>
		Color itemTextColor = ColorItemText;
		Color itemBackColor = ColorItemBack;
		Color _separatorColor = ColorSeparatorLine;
		static double fontsize = 14;
		/// <summary>
		/// Copied from the static FontSize at creation, so changing FontSize afterwards does not
		/// resize existing cells.
		/// </summary>
		double itemfontsize = FontSize;

		public CommModuleCellData(CommModule module, CommModuleCellButtonMode buttonMode)
		{
			Module = module;
            buttonmode = buttonMode;
			selected = false;
			itemfontsize = FontSize;
			Update();

			// The commands can always execute; each one only forwards to its callback.
			ButtonCommand = new Command(ButtonClick, () => { return true; });
			TapCommand = new Command(Tapped, () => { return true; });
			DragStartCommand = new Command(DragStart, () => { return true; });
			DropCommand = new Command(Dropped, () => { return true; });
		}

		public CommModuleCellButtonMode ButtonMode 
		{ 
			get { return buttonmode; }
			set
			{
				buttonmode = value;
				Update();
			}
		}

		public static Func<ConType, CommConnectionState, string> OnGetImageID { get { return onGetImageID; } set { onGetImageID = value; } }
		public static Func<CommModule, string> OnGetInfoText { get { return onGetInfoText; } set { onGetInfoText = value; } }

        public void Update() 
        {
		    Title = Module.InfoTitle;
			Detail = (onGetInfoText == null) ? "" : onGetInfoText(Module);
			// The symbol always uses the unknown connection state, so cells show the neutral
			// image.
			Symbol = (onGetImageID == null) ? null : onGetImageID(Module.ConType, CommConnectionState.unknown);
			// Delete and Settings modes always show their icon. Info mode shows a star only for a
			// favorite module. Any other case gives no icon, which hides the button.
			ButtonIcon = (ButtonMode == CommModuleCellButtonMode.Delete) ? "Delete32.png" : ((ButtonMode == CommModuleCellButtonMode.Settings) ? "Settings32.png" : ((ButtonMode == CommModuleCellButtonMode.Info) ? (Module.Prog.Favorite ? "Star32.png" : null) : null));
			ButtonVisible = !String.IsNullOrEmpty(ButtonIcon);
			ItemTextColor = Selected ? ColorSelectedText : ColorItemText;
			ItemBackColor = Selected ? ColorSelectedBack : ColorItemBack;
		}

		public string Title { get { return title; } set { title = value; PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Title")); } }
		public string Detail { get { return detail; } set { detail = value; PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Detail")); } }
		public string Symbol { get { return symbol; } set { symbol = value; PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Symbol")); } }
		public bool ButtonVisible { get { return buttonvisible; } set { buttonvisible = value; PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ButtonVisible")); } }
		public string ButtonIcon { get { return buttonicon; } set { buttonicon = value; PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ButtonIcon")); } }

		public ICommand ButtonCommand { get; set;}

		public void ButtonClick()
		{
			OnButtonClick?.Invoke(this);
		}

		public ICommand TapCommand { get; set; }

		public void Tapped()
		{
			OnTapped?.Invoke(this);
		}

		public ICommand DragStartCommand { get; set; }

		public void DragStart()
		{
			OnDragStart?.Invoke(this);
		}

		public ICommand DropCommand { get; set; }

		public void Dropped()
		{
			OnDropped?.Invoke(this);
		}

		public static Color ColorItemBack { get { return colorItemBack; } set { colorItemBack = value; } }
		public static Color ColorItemText { get { return colorItemText; } set { colorItemText = value; } }
		public static Color ColorSelectedBack { get { return colorSelectedBack; } set { colorSelectedBack = value; } }
		public static Color ColorSelectedText { get { return colorSelectedText; } set { colorSelectedText = value; } }
		public static Color ColorSeparatorLine { get { return colorSeparatorLine; } set { colorSeparatorLine = value; } }

		public bool Selected 
		{ 
			get { return selected; }
			set 
			{
				// Only an actual change recolors the cell. The color setters in turn raise
				// PropertyChanged only when the color differs.
				if (selected != value)
				{
					selected = value;
					ItemTextColor = selected ? ColorSelectedText : ColorItemText;
					ItemBackColor = selected ? ColorSelectedBack : ColorItemBack;
				}
			}
		}

		public Color ItemTextColor 
		{ 
			get { return itemTextColor; } 
			set 
			{
				if (itemTextColor != value)
				{		
					itemTextColor = value;
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemTextColor"));
				}
			} 
		}

		public Color ItemBackColor 
		{ 
			get { return itemBackColor; } 
			set 
			{
				if (itemBackColor != value)
				{		
					itemBackColor = value;
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemBackColor"));
				}
			} 
		}

		public Color SeparatorColor 
		{ 
			get { return _separatorColor; } 
			set 
			{
				if (_separatorColor != value)
				{		
					_separatorColor = value;
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SeparatorColor"));
				}
			} 
		}

		public static double FontSize { get { return fontsize; } set { fontsize = value; } }

		public double ItemFontSize 
		{ 
			get { return itemfontsize; } 
			set 
			{
				// Unlike the color setters, this raises PropertyChanged even when the value is
				// unchanged.
				itemfontsize = value;
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemFontSize"));
			} 
		}
	}
}
