/*
 * Keeps the Bluetooth device rows shown in a Xamarin.Forms ListView, either as one flat
 * ObservableCollection or split into two fixed groups by BluetoothType (Classic and Low Energy).
 * InitListView stores the button mode, click action and button visibility, then binds the
 * collection as the ListView's ItemsSource. Add copies those values into each new row, so calling
 * InitListView first gives new rows the intended button behaviour. Add, Contains, Delete and
 * Update find a row by comparing the device Identifier strings. Font size and button visibility
 * setters push the new value to rows that already exist, and later Add calls pick up the stored
 * value.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using NORDELIX.Sys;
using NORDELIX.Com;


namespace NORDELIX.Cells
{
    /// <summary>
    /// Holds the settings that Add copies into every new row in both list kinds, and builds the row
    /// and group-header templates.
    /// </summary>
    public class NordelixCellBluetoothInfoListBase
    {
		/// <summary>
		/// Editmode flag
		/// </summary>
		public bool Editmode;
		/// <summary>
		/// Button mode for list items
		/// </summary>
		public NordelixCellBluetoothInfoButtonMode ButtonMode;
		/// <summary>
		/// Action on button click
		/// </summary>
        public Action<NordelixCellDataBluetoothInfo> OnButtonClick;
		/// <summary>
		/// Backing value for ButtonVisible; the base class only stores it, and the subclasses also
		/// push it to their rows.
		/// </summary>
		private bool buttonvisible;

        public NordelixCellBluetoothInfoListBase()
        {
            Editmode = false;
            ButtonMode = NordelixCellBluetoothInfoButtonMode.None;
        }

        /// <summary>
        /// Virtual so each list's override can propagate a change to existing rows; the getter
        /// stays this one.
        /// </summary>
        public virtual bool ButtonVisible
        {
            get { return buttonvisible; }
            set { buttonvisible = value; }
        }

		/// <summary>
		/// Row template with a bold Title label over a Detail label, both bound by property name to
		/// the row's data object; it has no button, unlike the template selector's cell.
		/// </summary>
		public DataTemplate DeviceDataTemplate()
		{
			return new DataTemplate(()=>
			{
				//Creating the label
				var labelTitle = new Label()
				{
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.Black,
					FontSize = AppCore.DefaultFontSize,
				};
				labelTitle.SetBinding(Label.TextProperty,"Title");
				var labelDetail = new Label()
				{
                    TextColor = Color.Black,
                    FontSize = AppCore.DefaultFontSize
				};
				labelDetail.SetBinding(Label.TextProperty, "Detail");


				//design the view with a stack layout
				var vsl = new StackLayout(){};
				vsl.Padding = 5;
				vsl.Children.Add(labelTitle);
				vsl.Children.Add(labelDetail);

				return new ViewCell
				{
					View = vsl
				};
			});
		}

		/// <summary>
		/// Group header shows LongName at twice the Label's default font size; the group's own
		/// FontSize property is not bound here.
		/// </summary>
		public DataTemplate GroupDataTemplate()
        {
			return new DataTemplate(() =>
			{
				//Creating the label
				var labelTitle = new Label() { };
				labelTitle.FontSize *= 2;
				labelTitle.TextColor = Color.DarkBlue;
				labelTitle.SetBinding(Label.TextProperty, "LongName");

				//design the view with a stack layout
				var vsl = new StackLayout() { };
				vsl.Children.Add(labelTitle);

				return new ViewCell
				{
					View = vsl
				};
			});
        }
    }

    public class NordelixCellBluetoothInfoList : NordelixCellBluetoothInfoListBase
    {

		/// <summary>
		/// Bound as ItemsSource, so adding or removing rows here updates the ListView through
		/// collection change notifications.
		/// </summary>
		public ObservableCollection<NordelixCellDataBluetoothInfo> Items;
        private double itemFontSize;

        public NordelixCellBluetoothInfoList()
        {
			Items = new ObservableCollection<NordelixCellDataBluetoothInfo>();
        }

        public double ItemFontSize
        {
            get { return itemFontSize; }
            // The value is kept for later Add calls and also applied to every row already in
            // Items.
            set 
            { itemFontSize = value;
                foreach (var item in Items)
                    item.FontSize = value;
            }
        }

        /// <summary>
        /// init the list view
        /// </summary>
        /// <param name="listview"></param>
        /// <param name="buttonMode"></param>
        public void InitListView(ListView listview, NordelixCellBluetoothInfoButtonMode buttonMode, Action<NordelixCellDataBluetoothInfo> onButtonClick)
        {

            ButtonMode = buttonMode;
            OnButtonClick = onButtonClick;
            // The button is visible only in Settings mode, so Delete and None both hide it;
            // assigning through the property also updates existing rows.
            ButtonVisible = (buttonMode == NordelixCellBluetoothInfoButtonMode.Settings);

            listview.IsGroupingEnabled = false;
            listview.ItemsSource = Items;
            // Uneven rows let the two-label cells take their own height.
            listview.HasUnevenRows = true;
        }

        /// <summary>
        /// add a device info
        /// </summary>
        /// <param name="device"></param>
		public NordelixCellDataBluetoothInfo Add(BluetoothDeviceInfo device)
        {
			// No duplicate check is made here; Contains can be called first to avoid adding the
			// same Identifier twice.
			var item = new NordelixCellDataBluetoothInfo(device, ButtonMode, OnButtonClick)
            {
                FontSize =  itemFontSize,
                ButtonVisible = ButtonVisible
            };
			Items.Add(item);
			return item;
        }

        /// <summary>
        /// returns true if the given device id is already part of the list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool Contains(BluetoothDeviceInfo device)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
				// string.Compare returns 0 only for equal strings, and two null identifiers also
				// compare equal.
				if (string.Compare(device.Identifier, item.DeviceInfo.Identifier) == 0) 
                    return true;
            }
            return false;
        }

        /// <summary>
        /// delete the device info
        /// </summary>
        /// <param name="device"></param>
        public void Delete(BluetoothDeviceInfo device)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (string.Compare(device.Identifier, item.DeviceInfo.Identifier) == 0)
                { // remove it and return
                    // Returning straight after RemoveAt removes only the first match and avoids
                    // continuing with shifted indices.
                    Items.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// update the given device info with its info settings
        /// </summary>
        /// <param name="info"></param>
        public void Update(BluetoothDeviceInfo info)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				var item = Items[i];
				if (string.Compare(info.Identifier, item.DeviceInfo.Identifier) == 0)
                { // copy settings with matching type
					// Settings are copied into the stored DeviceInfo rather than replacing it;
					// item.Update then re-reads Title and InfoText and raises change events so the
					// cell redraws.
					item.DeviceInfo.CopyCustomerSettings(info);
					item.Update();
					return;
				}
			}
		}

		/// <summary>
		/// Only the setter is overridden, so the getter still returns the base field; every row is
		/// updated to match.
		/// </summary>
		public override bool ButtonVisible
        {
            set
            {
                base.ButtonVisible = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].ButtonVisible = value;
            }
        }
    }


    /// <summary>
    /// Grouped variant: the ListView binds to Groups, and each group is itself the collection of
    /// rows for one BluetoothType.
    /// </summary>
    public class NordelixCellBluetoothInfoGroupedList : NordelixCellBluetoothInfoListBase
    {
        public ObservableCollection<NordelixCellDataBluetoothInfoGroup> Groups;
        private double groupFontSize;
        private double itemFontSize;

        public NordelixCellBluetoothInfoGroupedList()
        {
			// groupFontSize is still 0 here, so both groups start with FontSize 0 until
			// GroupFontSize is set.
			Groups = new ObservableCollection<NordelixCellDataBluetoothInfoGroup>()
			{
				new NordelixCellDataBluetoothInfoGroup { Type = BluetoothType.Classic, LongName = "Classic", ShortName = "CL", FontSize = groupFontSize },
				new NordelixCellDataBluetoothInfoGroup { Type = BluetoothType.LE, LongName ="Low Energy", ShortName = "LE", FontSize = groupFontSize }
			};
		}

        public double GroupFontSize
        {
            get { return groupFontSize; }
            set 
            { groupFontSize = value;
                foreach (var item in Groups)
                    item.FontSize = value;
            }
        }

        public double ItemFontSize
        {
            get { return itemFontSize; }
            set 
            { itemFontSize = value;
                // Walks every row in every group, because rows live inside the groups rather than
                // in one list.
                foreach (var grp in Groups)
                    foreach (var item in grp)
                        item.FontSize = value;
            }
        }

        /// <summary>
        /// init the list view
        /// </summary>
        /// <param name="listview"></param>
        /// <param name="buttonMode"></param>
        public void InitListView(ListView listview, NordelixCellBluetoothInfoButtonMode buttonMode, Action<NordelixCellDataBluetoothInfo> onButtonClick)
        {

            ButtonMode = buttonMode;
            OnButtonClick = onButtonClick;
            ButtonVisible = (buttonMode == NordelixCellBluetoothInfoButtonMode.Settings);

            // Grouping uses LongName as the display text, ShortName (CL or LE) as the short group
            // index, and GroupDataTemplate for the header cells.
            listview.IsGroupingEnabled = true;
			listview.GroupDisplayBinding = new Binding("LongName");
			listview.GroupShortNameBinding = new Binding("ShortName");
			listview.GroupHeaderTemplate = GroupDataTemplate();
			listview.ItemsSource = Groups;
            listview.HasUnevenRows = true;
        }

        /// <summary>
        /// add a device info
        /// </summary>
        /// <param name="device"></param>
        public NordelixCellDataBluetoothInfo Add(BluetoothDeviceInfo device)
        {
            // get a matching grouped list
            foreach (var grouplist in Groups)
            {
                // A device goes into the first group whose Type equals its own; a type with no
                // matching group falls through and Add returns null.
                if (grouplist.Type == device.Type)
                {
					var item = new NordelixCellDataBluetoothInfo(device, ButtonMode, OnButtonClick)
					{
						FontSize = itemFontSize,
						ButtonVisible = ButtonVisible
					};
                    grouplist.Add(item);
					return item;
				}
			}
			return null; // failed to add the item
        }

        /// <summary>
        /// returns true if the given device id is already part of the list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool Contains(BluetoothDeviceInfo device)
        {
			foreach (var grouplist in Groups)
			{
				// Only the group for device.Type is searched, so an Identifier stored under
				// another type is reported as absent.
				if (grouplist.Type == device.Type)
				{
					for (int i = 0; i < grouplist.Count; i++)
                    {
						var item = grouplist[i];
						if (string.Compare(device.Identifier, item.DeviceInfo.Identifier) == 0)
							return true;
					}
				}
			}
			return false;
        }

        /// <summary>
        /// delete the device info
        /// </summary>
        /// <param name="device"></param>
        public void Delete(BluetoothDeviceInfo device)
        {
			foreach (var grouplist in Groups)
			{
				if (grouplist.Type == device.Type)
				{
					for (int i = 0; i < grouplist.Count; i++)
					{
						var item = grouplist[i];
						if (string.Compare(device.Identifier, item.DeviceInfo.Identifier) == 0)
						{ // remove it and return
							// Removes the first match within the matching group and stops.
							grouplist.RemoveAt(i);
							return;
						}
					}
				}
			}
		}

        /// <summary>
        /// update the given device info with its info settings
        /// </summary>
        /// <param name="info"></param>
        public void Update(BluetoothDeviceInfo info)
        {
			foreach (var grouplist in Groups)
			{
				// As with Contains, an entry is found only when the Type and the Identifier both
				// match.
				if (grouplist.Type == info.Type)
				{
					for (int i = 0; i < grouplist.Count; i++)
					{
						var item = grouplist[i];
						if (string.Compare(info.Identifier, item.DeviceInfo.Identifier) == 0)
						{ // copy settings with matching type
							item.DeviceInfo.CopyCustomerSettings(info);
							item.Update();
							return;
						}
					}
				}
			}
		}


		/// <summary>
		/// Pushes the new visibility to every row in every group after storing it in the base
		/// field.
		/// </summary>
		public override bool ButtonVisible
        {
            set
            {
                base.ButtonVisible = value;
                foreach (var grouplist in Groups)
                {
                    for (int i = 0; i < grouplist.Count; i++)
                        grouplist[i].ButtonVisible = value;
                }
            }
        }
    }
}
