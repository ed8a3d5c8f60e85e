/*
 * Shows cells sorted into groups, each with an integer ID, in a grouping ListView whose headers
 * bind to LongName and ShortName. Groups must exist, through AddGroup, before Add can place cells
 * in them. Captions, values and editability are not stored here: SetCaptions, SetParams and
 * SetParam ask the OnCellEvent handler for them with SetCaptions, SetValue and Editable events.
 * The answer to Editable comes back in args.Result. Each of these routines turns Editmode off
 * while it runs and restores the earlier value afterwards.
 */
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using NORDELIX.Params;
using NORDELIX.Sys;

namespace NORDELIX.Cells
{
    public class NordelixCellGroupedList : NordelixCellListBase
    {
        public ObservableCollection<NordelixCellDataGroup> Groups;

        /// <summary>
        /// The header font is 1.2 times the default size, so a default of 14 gives 16.8. The thin
        /// black rectangles above and below the group name are added only when the matching design
        /// flag is set.
        /// </summary>
        public DataTemplate GroupDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new StackLayout() { BackgroundColor = Soft.App.AppColor.CategoryBackground };
                if (Soft.App.AppDesign.CategoryTopShape)
                {
                    Xamarin.Forms.Shapes.Rectangle topline = new Xamarin.Forms.Shapes.Rectangle
                    {
                        HeightRequest = 1.0,
                        BackgroundColor = Color.Black
                    };
                    cell.Children.Add(topline);
                }

                var category = new Label()
                {
                    FontSize = (double)(1.2 * Sys.AppCore.DefaultFontSize),
                    TextColor = Soft.App.AppColor.CategoryText,
                };

                category.SetBinding(Label.TextProperty, "LongName");
                cell.Children.Add(category);

                if (Soft.App.AppDesign.CategoryBottomShape)
                {
                    Xamarin.Forms.Shapes.Rectangle bottomline = new Xamarin.Forms.Shapes.Rectangle
                    {
                        HeightRequest = 1.0,
                        BackgroundColor = Color.Black
                    };
                    cell.Children.Add(bottomline);
                }

                return new ViewCell { View = cell };
            });
        }

        public NordelixCellGroupedList(EventHandler<NordelixCellEventArgs> AOnCellEvent = null) : base(AOnCellEvent)
        {
            Groups = new ObservableCollection<NordelixCellDataGroup>();
        }

        /// <summary>
        /// A null list view is ignored. Each call adds AOnTapped to ItemTapped again, so calling
        /// this twice on the same view makes the handler run twice per tap.
        /// </summary>
        public override void InitListView(ListView AListview, EventHandler<ItemTappedEventArgs> AOnTapped)
        {
            if (AListview != null)
            {
                AListview.IsGroupingEnabled = true;
                AListview.GroupDisplayBinding = new Binding("LongName");
                AListview.GroupShortNameBinding = new Binding("ShortName");
                AListview.GroupHeaderTemplate = GroupDataTemplate();

                AListview.ItemsSource = Groups;
                AListview.ItemTemplate = CreateDataTemplateSelector();

                AListview.ItemTapped += AOnTapped;

                AListview.HasUnevenRows = true;
            }
        }

        /// <summary>
        /// No check is made for an existing ID. With duplicate IDs, FindGroup returns the first
        /// match, while Add and ResetGroup act on every match.
        /// </summary>
        public override void AddGroup(int AGroupID)
        {
            Groups.Add(new NordelixCellDataGroup() { ID = AGroupID });
        }

        /// <summary>
        /// Linear search in insertion order; returns null when no group has the ID.
        /// </summary>
        public NordelixCellDataGroup FindGroup(int AGroupID)
        {
            foreach (NordelixCellDataGroup group in Groups)
            {
                if (group.ID == AGroupID)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Every group with the ID is emptied, but the group header itself stays in the list.
        /// </summary>
        public override void ResetGroup(int AGroupId)
        {
            foreach (NordelixCellDataGroup gp in Groups)
            {
                if (gp.ID == AGroupId)
                {
                    gp.Clear();
                }
            }
        }

        public override void SetCaptions()
        {
            // Editmode is switched off for the whole pass and restored to its saved value at the
            // end. OnCellEvent is invoked without a null check, so a handler must be set before
            // this is called.
            bool sem = Editmode;
            Editmode = false;
            foreach (NordelixCellDataGroup gp in Groups)
            {
                // The group's event sets IsGroup so the handler can tell a group header from a
                // cell that has the same ID.
                NordelixCellEventArgs args = new NordelixCellEventArgs(EFCT.None);
                args.IsGroup = true;
                args.ID = gp.ID;
                args.EventID = EFCT.SetCaptions;
                OnCellEvent.Invoke(gp, args);

                foreach (NordelixCellData cp in gp)
                {
                    OnCellEvent.Invoke(cp, new NordelixCellEventArgs(EFCT.SetCaptions) { ID = cp.ID });
                }
            }
            Editmode = sem;
        }

        /// <summary>
        /// An AGroupID of -1 means all groups. For each cell the order is: captions if requested,
        /// then value, then the Editable query. For example, a handler that sets Result to false
        /// makes that cell read-only after the call.
        /// </summary>
        public override void SetParams(bool ASetCaption = false, int AGroupID = -1)
        {
            bool sem = Editmode;
            Editmode = false;
            foreach (NordelixCellDataGroup gp in Groups)
            {
                if (AGroupID == -1 || AGroupID == gp.ID)
                {
                    for (int i = 0; i < gp.Count; i++)
                    {
                        NordelixCellData cp = gp[i];
                        if (ASetCaption)
                        {
                            OnCellEvent.Invoke(cp, new NordelixCellEventArgs(EFCT.SetCaptions) { ID = cp.ID });
                        }

                        OnCellEvent.Invoke(cp, new NordelixCellEventArgs(EFCT.SetValue) { ID = cp.ID });

                        if (cp != null)
                        {
                            NordelixCellEventArgs args = new NordelixCellEventArgs(EFCT.Editable) { ID = cp.ID };
                            OnCellEvent.Invoke(cp, args);
                            cp.Editable = args.Result;
                        }
                    }
                }
            }
            Editmode = sem;
        }

        /// <summary>
        /// Works like SetParams but only for cells whose ID equals AParamID. The scan does not stop
        /// at the first hit, so every matching cell in the chosen groups is refreshed.
        /// </summary>
        public override void SetParam(int AParamID, bool ASetCaption = false, int AGroupID = -1)
        {
            bool sem = Editmode;
            Editmode = false;

            foreach (NordelixCellDataGroup gp in Groups)
            {
                if (AGroupID == -1 || AGroupID == gp.ID)
                {
                    for (int i = 0; i < gp.Count; i++)
                    {
                        NordelixCellData cp = gp[i];
                        if (cp.ID == AParamID)
                        {
                            if (ASetCaption)
                            {
                                OnCellEvent.Invoke(cp, new NordelixCellEventArgs(EFCT.SetCaptions) { ID = cp.ID });
                            }

                            OnCellEvent.Invoke(cp, new NordelixCellEventArgs(EFCT.SetValue) { ID = cp.ID });

                            if (cp != null)
                            {
                                NordelixCellEventArgs args = new NordelixCellEventArgs(EFCT.Editable) { ID = cp.ID };
                                OnCellEvent.Invoke(cp, args);
                                cp.Editable = args.Result;
                            }
                        }
                    }
                }
            }
            Editmode = sem;
        }

        /// <summary>
        /// OnChanged is wired before the group is searched. If no group has AGroupID, the cell is
        /// still returned with its handler set but does not appear in the list.
        /// </summary>
        public override NordelixCellData Add(int AGroupID, NordelixCellData ACellData)
        {
            ACellData.OnChanged = CellChanged;
            foreach (NordelixCellDataGroup gp in Groups)
            {
                if (gp.ID == AGroupID)
                {
                    gp.Add(ACellData);
                }
            }

            return ACellData;
        }

        /// <summary>
        /// Returns the first cell with the ID, searching groups in order, or only the given group
        /// when AGroupID is not -1. Returns null when nothing matches.
        /// </summary>
        public override NordelixCellData FindData(int AID, int AGroupID = -1)
        {
            foreach (NordelixCellDataGroup gp in Groups)
            {
                if (AGroupID == -1 || AGroupID == gp.ID)
                {
                    foreach (NordelixCellData cp in gp)
                    {
                        if (cp.ID == AID)
                        {
                            return cp;
                        }
                    }
                }
            }
            return null;
        }
    }
}
