/*
 * Keeps the list of communication modules and a bindable collection of cell items built from it,
 * and routes cell taps, drags and drops back to the list. InitItems rebuilds Items from Modules
 * and turns on edit mode. Items are matched to modules by ID throughout. Dragging one cell onto
 * another moves it in both Items and Modules, so the module order follows the screen. The button
 * mode and visibility setters push their value to every current item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
	public class CommModuleCellList
	{
		public List<NORDELIX.Com.CommModule> Modules;
		public ObservableCollection<CommModuleCellData> Items;  

		CommModuleCellData itemBeingDragged;

		public bool Editmode;
		public Action<CommModuleCellData> OnButtonClick;
		public Action<CommModuleCellData> OnSelected;
		public CommModuleCellData SelectedItem;

		CommModuleCellButtonMode buttonmode;
		bool buttonvisible;

		public CommModuleCellList()
		{
			Editmode = false;
			Items = new ObservableCollection<CommModuleCellData>();
		}

		public ObservableCollection<CommModuleCellData> InitItems()
		{
			SelectedItem = null;
			if (Modules == null) Modules = new List<NORDELIX.Com.CommModule>();
			Items = new ObservableCollection<CommModuleCellData>();
			for (int i = 0; i < Modules.Count; i++)
			{
				Add(Modules[i]);
			}
			Editmode = true;
			return Items;
		}

		void OnTapped(CommModuleCellData item)
		{
			SelectedItem = item;
			OnSelected?.Invoke(item);
		}

		void OnDragStart(CommModuleCellData item)
		{
		    itemBeingDragged = item;
		}

		void OnDropped(CommModuleCellData item)
		{
			// Dropping a cell onto itself does nothing.
			if (item.Module.ID == itemBeingDragged.Module.ID) return;

			// Move removes the dragged item and inserts it at the target's index. For example,
			// dragging index 0 onto index 2 turns A, B, C into B, C, A.
			Items.Move(Items.IndexOf(itemBeingDragged), Items.IndexOf(item));

		    int LIndex = -1;
		    int RIndex = -1;
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i].ID == itemBeingDragged.Module.ID) LIndex = i;
				if (Modules[i].ID == item.Module.ID) RIndex = i;
			}

			// Modules gets the same remove-then-insert move, so its order matches Items.
			if ((LIndex >= 0) && (RIndex >= 0) && (LIndex != RIndex))
			{
				NORDELIX.Com.CommModule module = Modules[LIndex];
				Modules.RemoveAt(LIndex);
				Modules.Insert(RIndex, module);
			}
		}

		public CommModuleCellButtonMode ButtonMode 
		{ 
			get { return buttonmode; }
			set
			{
				buttonmode = value;
				for (int i = 0; i < Items.Count; i++)
				{
					Items[i].ButtonMode = value;
				}
			}
		}

		public bool ButtonVisible
		{
			get { return buttonvisible; }
			set
			{
				buttonvisible = value;
				for (int i = 0; i < Items.Count; i++)
				{
					Items[i].ButtonVisible = value;
				}
			}
		}

		public CommModuleCellData AddNew(int id)
		{
			// A new module starts as an Internet connection with logger address 0 and Standard
			// origin, and is added to both Modules and Items.
			NORDELIX.Com.CommModule module = new NORDELIX.Com.CommModule() {ID = id, ConType = NORDELIX.Com.ConType.INet};
			module.Logger.DlAddress = 0;
		    module.Prog.Origin = NORDELIX.Com.CommModuleOrigin.Standard;
            Modules.Add(module);
			return Add(module);
		}

		public CommModuleCellData Add(NORDELIX.Com.CommModule module)
		{
			// Each item takes the list's current button mode and callbacks at creation. A later
			// change to OnButtonClick does not reach items that already exist.
			CommModuleCellData item = new CommModuleCellData(module, ButtonMode)
			{
				OnButtonClick = OnButtonClick,
				OnTapped = OnTapped,
				OnDragStart = OnDragStart,
				OnDropped = OnDropped
			};
			Items.Add(item);
			return item;
		}

		public bool Contains(NORDELIX.Com.CommModule module)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].Module.ID == module.ID) return true;
			}
			return false;
		}

		/// <summary>
		/// Removes only the first cell with a matching ID; Modules itself is not touched here.
		/// </summary>
		public void Delete(NORDELIX.Com.CommModule module)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i].Module.ID == module.ID)
				{
					Items.RemoveAt(i);
					break;
				}
			}
		}

		public void Update(NORDELIX.Com.CommModule module)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				CommModuleCellData data = Items[i];
				if (data.Module.ID == module.ID)
				{
					data.Update();
					break;
				}
			}
		}

		public void Select(NORDELIX.Com.CommModule module)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				CommModuleCellData data = Items[i];
				// Passing null clears the selection on every item.
				data.Selected = (module != null) && (data.Module.ID == module.ID);
			}
		}

		/// <summary>
		/// When the module is a favorite, clears the favorite flag on the other modules in
		/// CPM.Comm.Modules and refreshes their cells. Errors in that pass are ignored, and the
		/// module's own cell is updated in every case.
		/// </summary>
		public void SetAsFavorite(NORDELIX.Com.CommModule module)
		{
			if (module == null) return;
			try
			{ 
				if (module.Prog.Favorite)
				{ 
					for (int i = 0; i < Modules.Count; i++)
					{
						if (CPM.Comm.Modules[i].ID.CompareTo(module.ID) != 0)
						{ 
							CPM.Comm.Modules[i].Prog.Favorite = false;
							Update(Modules[i]);
						}
					}
				}
			}
			catch {}
			Update(module);
		}

	}
}
