/*
 * Shows a flat, ungrouped list of cell data in a Xamarin.Forms ListView and routes user edits and
 * value refreshes through the inherited OnCellEvent callback. Items is the ListView's live items
 * source, so adding to it or clearing it updates the view. Each added cell gets OnChanged wired to
 * the base class's CellChanged, so a user edit reaches CellEdited. SetCaptions, SetParams and
 * SetParam turn Editmode off while the handler writes captions, values and editability into cells,
 * then restore it, so those writes are not reported as edits. Group ids are kept on cells, but
 * lookups and clearing ignore them.
 */
using System;
using System.Collections.ObjectModel;
using NORDELIX.Sys;
using Xamarin.Forms;

namespace NORDELIX.Cells
{
    public class NordelixCellList : NordelixCellListBase
    {
        /// <summary>
        /// The ListView reads this collection directly after InitListView, so changes to it show in
        /// the list at once.
        /// </summary>
        public ObservableCollection<NordelixCellData> Items;

        private int groupid;
        /// <summary>
        /// The setter copies the value to every cell currently in Items; cells added afterwards
        /// keep the group id they were constructed with. It starts at -1.
        /// </summary>
        public int GroupID
        {
            set
            {
                groupid = value;
                foreach (var celldata in Items )
                {
                    celldata.GroupID = groupid;
                }
            }
            get
            {
                return (groupid); 
            }
        }
       
        public NordelixCellList(EventHandler<NordelixCellEventArgs> AOnCellEvent = null) : base(AOnCellEvent)
        {
            groupid = -1;
            Items = new ObservableCollection<NordelixCellData>();
        }
        
        /// <summary>
        /// Each call adds AOnTapped to ItemTapped again, so calling it twice on one ListView
        /// delivers each tap twice. Does nothing when AListview is null.
        /// </summary>
        public override void InitListView(ListView AListview, EventHandler<ItemTappedEventArgs> AOnTapped)
        {
            if (AListview != null)
            {
                AListview.IsGroupingEnabled = false;
                AListview.ItemsSource = Items;
                AListview.ItemTemplate = (DataTemplate)CreateDataTemplateSelector();
                AListview.ItemTapped += AOnTapped;
                AListview.HasUnevenRows = true;
            }
        }
        
        /// <summary>
        /// Clears all items whatever AGroupId is, because this list has no groups.
        /// </summary>
        public override void ResetGroup(int AGroupId)
        {
            Items.Clear();
        }
        
        /// <summary>
        /// Linear search by ID that returns the first match and ignores AGroupID. Returns null when
        /// no cell has that ID.
        /// </summary>
        public override NordelixCellData? FindData(int AID, int AGroupID = -1)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ID == AID)
                {
                    return (Items[i]);
                }
            }

            return (null);
        }
        
        /// <summary>
        /// AGroupID is not used here. The cell is appended at the end of Items, and duplicate IDs
        /// are accepted.
        /// </summary>
        public override NordelixCellData Add(int AGroupID, NordelixCellData ACellData)
        {
            ACellData.OnChanged = CellChanged;
            Items.Add(ACellData);
            return (ACellData);
        }

        public override void SetCaptions()
        {
            // Editmode is saved and cleared so that values the handler writes are not passed to
            // CellEdited, which does nothing while Editmode is false.
            bool lEditmode = Editmode;

            Editmode = false;
            foreach (NordelixCellData celldata in Items)
            {
                OnCellEvent(celldata, new NordelixCellEventArgs(Params.EFCT.SetCaptions) { ID = celldata.ID});
            }
            Editmode = lEditmode;
        }
        
        public override void SetParams(bool ASetCaption = false, int AGroupID = -1)
        {
            bool lEditmode = Editmode; 
            Editmode = false; // Value setzen nicht als edited
 
            for(int i = 0; i < Items.Count; i++)
            {
                NordelixCellData item = Items[i];
               
                // Captions are requested only on demand. Values and editability are requested for
                // every item.
                if (ASetCaption)
                {
                    OnCellEvent(item, new NordelixCellEventArgs(Params.EFCT.SetCaptions) { ID = item.ID});
                }
                OnCellEvent(item, new NordelixCellEventArgs(Params.EFCT.SetValue) { ID = item.ID});
                if (item != null)
                {  
                    // The handler reports editability through args.Result, and that result becomes
                    // the cell's Editable value.
                    var args = new NordelixCellEventArgs(Params.EFCT.Editable) { ID = item.ID};
                    OnCellEvent(item, args);
                    item.Editable = args.Result;
                }
             }

            Editmode = lEditmode;
        }        
        
        /// <summary>
        /// Same sequence as SetParams, applied only to cells whose ID equals AParamID. The loop
        /// does not stop at the first match, so every cell with a duplicate ID is refreshed.
        /// </summary>
        public override void SetParam(int AParamID, bool ASetCaption = false, int AGroupID = -1)
        {
            bool lEditmode = Editmode;
            Editmode = false;

            for(int i = 0; i < Items.Count; i++)
            {
                var celldata = Items[i];
              
                if (celldata.ID == AParamID)
                {
                    if (ASetCaption)
                    {
                        OnCellEvent(celldata, new NordelixCellEventArgs(Params.EFCT.SetCaptions) { ID = celldata.ID});
                    }

                    OnCellEvent(celldata, new NordelixCellEventArgs(Params.EFCT.SetValue) { ID = celldata.ID });
                    if (celldata != null)
                    {
                        var args = new NordelixCellEventArgs(Params.EFCT.Editable) { ID = celldata.ID};
                        OnCellEvent(celldata, args);
                        celldata.Editable = args.Result;
                    }
                }
            }
           
            Editmode = lEditmode;
        }
    }
}
