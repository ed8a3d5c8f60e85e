/*
 * Connects a page to its cell list, its list view and an optional date picker, and wires their
 * events to its own handlers. In edit mode a tapped row does one of three things: it calls the
 * cell's own OnSelected, it shows the date picker for a date cell, or it opens a modal EntryPage
 * for another editable cell. Changes come back through CellChanged. It sends group events to
 * OnGroupFunction and entry events to OnEntryFunction, except Edited, which the cell list applies
 * itself. CellList must be set before ListView, because the ListView setter only initializes the
 * view when a cell list exists. When no list is set, the Add and Set methods do nothing and return
 * null.
 */
using NORDELIX.Cells;
using NORDELIX.Params;
using NORDELIX.Soft.App.Pages;
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
    //==========================================================
    public class EntryAssistant
    {
        //-------------------------------------------------------
        private MainControl mctrl;
        /// <summary>
        /// Assigning through CellList hooks the list's OnCellEvent to CellChanged, so every group
        /// or entry event the list raises arrives there.
        /// </summary>
        private NordelixCellListBase celllist;
        private Xamarin.Forms.ListView listview;
        /// <summary>
        /// Restored as the current page in CellChanged after an edit, because EntrySelected
        /// switches the current page to ProgPageID.Entry before opening the editor.
        /// </summary>
        public ProgPageID PageID;
        //-------------------------------------------------------
        // Daten vom Hauptprogramm
        public INavigation Navigation;
        //-------------------------------------------------------
        // Haupt-Weiche für Gruppenfunktionen
        public GroupFuncDelegate OnGroupFunction;
        // Haupt-Weiche für persönliche Funktionen
        public EntryFuncDelegate OnEntryFunction;
        //-------------------------------------------------------
        public NordelixCellData Selected;
        /// <summary>
        /// Stays hidden except while a date cell is being edited; the DateSelected and Unfocused
        /// handlers hide it again.
        /// </summary>
        private Xamarin.Forms.DatePicker datePicker;

        //-------------------------------------------------------
        /// <summary>
        /// Konstruktor der Klasse EntryAssistant
        /// </summary>
        public EntryAssistant(ProgPageID APageID)
        {
            // The MainControl is fetched once here and is used for page tracking in EntrySelected
            // and CellChanged.
            mctrl = MainControl.GetInstance();
            PageID = APageID;
        }

        //-------------------------------------------------------
        public NordelixCellListBase CellList
        {
            get => celllist;
            set
            {
                celllist = value;
                if (celllist != null)
                { celllist.OnCellEvent = CellChanged; }
            }
        }

        //-------------------------------------------------------
        public Xamarin.Forms.ListView ListView
        {
            get => listview;
            set
            {
                listview = value;
                // The view is initialized only when a cell list already exists, so assigning
                // ListView first leaves it unwired; EntrySelected is handed over, its signature
                // matching the ItemTapped event.
                if (celllist != null)
                { celllist.InitListView(listview, EntrySelected); }
            }
        }
        //-------------------------------------------------------
        public Xamarin.Forms.DatePicker DatePicker
        {
            get => datePicker;
            set
            {
                datePicker = value;
                if (datePicker != null)
                {
                    // "d" is the standard .NET short date pattern, so dates show in the current
                    // culture's short form.
                    datePicker.Format = "d";
                    datePicker.DateSelected += DatePicker_DateSelected;
                    datePicker.Unfocused += DatePicker_Unfocused;
                    // Stays hidden until EntrySelected reveals it for a date cell.
                    datePicker.IsVisible = false;
                }
            }
        }
        //-------------------------------------------------------
        // Funktionen für die CellList
        //-------------------------------------------------------
        public void BuildGroup(int AGroupID)
        {
            // Creating a group means asking the page's group handler for EFCT.Create, with no
            // group object passed yet.
            GroupFunction(AGroupID, EFCT.Create, null);
        }

        //-------------------------------------------------------
        public void AddGroup(int AGroupID)
        {
            // Adds the group directly in the cell list, bypassing the group handler that
            // BuildGroup consults.
            celllist?.AddGroup(AGroupID);
        }

        //-------------------------------------------------------
        public void ResetGroup(int AGroupID = -1)
        {
            celllist?.ResetGroup(AGroupID);
        }

        //-------------------------------------------------------
        public void BuildEntry(int AID)
        {
            // The entry is created only if the entry handler answers true for EFCT.Visible; with
            // no handler EntryFunction yields false, so nothing is built.
            if (EntryFunction(AID, EFCT.Visible, null))
            {
                EntryFunction(AID, EFCT.Create, null);
            }
        }
        //-------------------------------------------------------
        public bool EditMode
        {
            // Without a cell list, edit mode reads as false and writes are ignored.
            get => celllist != null ? celllist.Editmode : false;
            set
            {
                if (celllist != null)
                { celllist.Editmode = value; }
            }
        }

        //-------------------------------------------------------
        public NordelixCellData FindCell(int id)
        {
            // Searches with group argument -1; returns null when no cell list is set.
            return celllist?.FindData(id, -1);
        }

        //-------------------------------------------------------
        // Bearbeitungsfunktionen
        //-------------------------------------------------------
        public void EntrySelected(object sender, ItemTappedEventArgs e)
        {
            // Cleared first, so that a tap outside edit mode leaves no stale selection for
            // DatePicker_DateSelected to write into.
            Selected = null;
            if (celllist != null && celllist.Editmode)
            {
                // A direct cast, so a tapped item of any other type throws here.
                Selected = (NordelixCellData)e.Item;
                if (Selected != null)
                {
                    // A cell's own OnSelected callback takes precedence over the built-in editing
                    // by entry type.
                    if (Selected.OnSelected == null)
                    {
                        switch (Selected.EntryType)
                        {
                            case EntryType.Category:
                            case EntryType.Switch:
                                // Diese Typen haben keine Untersetzung
                                break;
                            case EntryType.Date:
                                // Without an assigned date picker, tapping a date cell does
                                // nothing.
                                if (datePicker != null)
                                {
                                    // Preloads the picker with the cell's value, shows it and
                                    // focuses it; a chosen date comes back through
                                    // DatePicker_DateSelected.
                                    datePicker.Date = Selected.DateTime;
                                    datePicker.IsVisible = true;
                                    datePicker.Focus();
                                }
                                break;
                            default:
                                // Non-editable cells of the remaining types ignore the tap.
                                if (Selected.Editable)
                                {
                                    // CellChanged switches the page back to PageID once the edit
                                    // arrives as EFCT.Edited.
                                    mctrl.Pages.Current = ProgPageID.Entry;
                                    // CellChanged is handed to EntryPage as its change callback,
                                    // the same handler the cell list uses.
                                    Navigation.PushModalAsync(new EntryPage(Selected, CellChanged), true);
                                }
                                break;
                        }
                    }
                    else
                    {
                        Selected.OnSelected(Selected);
                    }
                }
            }
        }

        //-------------------------------------------------------
        // Zelleninhalt hat sich geändert
        //-------------------------------------------------------
        private void CellChanged(object sender, NordelixCellEventArgs e)
        {
            // The empty catch swallows any exception from casts or handlers, so the raiser sees
            // e.Result as it was before the failing step.
            try
            {
                // For group events the sender must be a NordelixCellDataGroup; otherwise the cast
                // throws and the catch drops the event.
                if (e.IsGroup)
                {
                    NordelixCellDataGroup cd = (NordelixCellDataGroup)sender;
                    e.Result = GroupFunction(cd.ID, e.EventID, cd);
                }
                else
                {
                    NordelixCellData cd = (NordelixCellData)sender;
                    // Edited is the one entry event handled here and not by the page: the cell
                    // list applies the change and the page state is restored.
                    if (e.EventID == EFCT.Edited)
                    {
                        e.Result = celllist.CellEdited(cd);
                        // The list view selection is cleared only when CellEdited reports success;
                        // the page is restored either way.
                        if (e.Result && listview != null)
                        { listview.SelectedItem = null; }

                        // Ursprünglichen Status wiederherstellen
                        mctrl.Pages.Current = PageID;
                    }
                    else
                    { e.Result = EntryFunction(cd.ID, e.EventID, cd); }
                }
            }
            catch { }
        }
        //-------------------------------------------------------
        public bool GroupFunction(int AID, EFCT AFuncId, NordelixCellDataGroup AGroup)
        {
            // Comparing with true makes a missing handler, whose null result is not true, count as
            // false.
            return OnGroupFunction?.Invoke(AID, AFuncId, AGroup) == true;
        }
        //-------------------------------------------------------
        public bool EntryFunction(int AID, EFCT AFuncId, NordelixCellData ACellData)
        {
            // Same null-as-false rule as GroupFunction; the page code decides each EFCT request
            // for single entries.
            return OnEntryFunction?.Invoke(AID, AFuncId, ACellData) == true;
        }

        //-------------------------------------------------------
        // Grundauftrag: Definierte Buttons erstellen
        //-------------------------------------------------------
        public void SetCaptions()
        {
            celllist?.SetCaptions();
        }
        //-------------------------------------------------------
        // Grundauftrag: Parameter in Buttons übergeben
        //-------------------------------------------------------
        public void SetParams(bool ASetCaption = false, int AGroupID = -1)
        {
            // Without a cell list the call is skipped; the arguments go to the cell list
            // unchanged.
            celllist?.SetParams(ASetCaption, AGroupID);
        }

        //-------------------------------------------------------
        // Grundauftrag: Parameter in Button übergeben
        //-------------------------------------------------------
        public void SetParam(int AParamID, bool ASetCaption = false, int AGroupID = -1)
        {
            celllist?.SetParam(AParamID, ASetCaption, AGroupID);
        }

        //-------------------------------------------------------
        public NordelixCellData AddCategory(int AID, int AGroupID = -1, bool AEditable = false)
        {
            // Category rows default to not editable, while the other Add methods default to
            // editable; each returns null when no cell list is set.
            return celllist?.AddCategory(AID, AGroupID, AEditable);
        }
        //-------------------------------------------------------
        public NordelixCellData AddText(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddText(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddDate(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddDate(AID, AGroupID, AEditable);
        }
        //-------------------------------------------------------
        public NordelixCellData AddDateAndTime(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddDateAndTime(AID, AGroupID, AEditable);
        }

        // Element mit Pickerfunktion anlegen; für ListView und Switch
        //-------------------------------------------------------
        public NordelixCellData AddPicker(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddPicker(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddTextAndPicker(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddTextAndPicker(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddIntEdit(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddIntEdit(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddFloatEdit(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddFloatEdit(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddRangeEdit(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddRangeEdit(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddSwitch(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddSwitch(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddSwitchAndText(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddSwitchAndText(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddTimeSpan(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddTimeSpan(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddTimeFrame(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddTimeFrame(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddImage(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddImage(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        public NordelixCellData AddPassword(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddPassword(AID, AGroupID, AEditable);
        }
        //-------------------------------------------------------
        public NordelixCellData AddRightButton(int AID, int AGroupID = -1, bool AEditable = true)
        {
            return celllist?.AddRightButton(AID, AGroupID, AEditable);
        }

        //-------------------------------------------------------
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The picker hides as soon as a date is chosen.
            if (datePicker != null)
            datePicker.IsVisible = false;
            // Selected may be null, for example when the last tap came outside edit mode; the date
            // is then dropped. Otherwise it is stored and sent as Edited, so the cell list applies
            // it and the page state is restored.
            if (Selected != null)
            {
                Selected.DateTime = e.NewDate;
                CellChanged(Selected, new NordelixCellEventArgs(EFCT.Edited));
            }
        }

        //-------------------------------------------------------
        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Closing the picker without choosing only hides it; the cell keeps its value.
            if (datePicker != null)
            datePicker.IsVisible = false;
        }
    }

}
