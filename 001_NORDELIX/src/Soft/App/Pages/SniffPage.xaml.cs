/*
 * Edits the Sniff settings of a device system configuration: an on/off switch, a source channel, a
 * level and a hysteresis shown in the source channel's unit and digits, and an interval and a
 * delay in seconds. SniffSourceInfos turns the configurator's channels into a picker list headed
 * by a "-" entry for source 0, and looks up unit and digits by source number. SniffPage hands
 * EntryFunction to an EntryAssistant, which calls it per row with a function code to create cells,
 * set captions, decide visibility, copy values between cells and syscfg, compare them, and react
 * to changes. Toggling Active rebuilds all rows so the other five appear or vanish, and changing
 * the source reloads level and hysteresis so their unit and digits follow.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORDELIX.Cells;
using NORDELIX.Params;
using NORDELIX.Sys;
using NORDELIX.DL;

namespace NORDELIX.Soft.App.Pages
{
    // Hilfsklasse für Quelle (Kanal)
    public class SniffSourceInfo
    {
        /// <summary>
        /// Source number: the 1-based position of the channel in the configurator, with 0 meaning
        /// no source.
        /// </summary>
        public int Number = 0;
        /// <summary>
        /// Example: Number 3, Name "Flow", Unit "l/s" gives "3 - Flow [l/s]"; an empty Unit drops
        /// the bracket, and Number 0 gives "-" whatever the name.
        /// </summary>
        public string Detail
        {
            get
            {
                if (Number == 0)
                    return "-";
                else
                    return $"{Number} - {Name}" + (Unit == "" ? "" : $" [{Unit}]");
            }
        }
        public string Name = "";
        public string Unit = "";
        /// <summary>
        /// -1 is the default here and is also what GetDigits returns when no channel matches.
        /// </summary>
        public int Digits = -1;
    }

    /// <summary>
    /// Picker list of sources, built once from the configurator, with lookups between list index,
    /// source number, unit and digits.
    /// </summary>
    public class SniffSourceInfos
    {
        public List<SniffSourceInfo> Channels;
        public SniffSourceInfos(Configurator assistant)
        {
            // The placeholder takes index 0, so channel i lands at index i + 1 with Number i + 1;
            // list index and source number therefore coincide.
            Channels = new List<SniffSourceInfo> { new SniffSourceInfo { Number = 0, Name = "-", Unit = "", Digits = -1 } };
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                // Assumes every channel is a DL.NX.ConfigChannel; any other type makes the cast
                // throw InvalidCastException.
                var channel = (DL.NX.ConfigChannel)assistant.Channels[i];
                switch (channel.Data.SensorType)
                {
                    case SensorType.Impulse:
                        // Impulse channels in flow mode use Unit2 and DigitsQ, otherwise Unit1 and
                        // DigitsV.
                        Channels.Add(new SniffSourceInfo { Number = i + 1, Name = channel.Text.Name, Unit = channel.Data.ImpulseFlow ? channel.Text.Unit2 : channel.Text.Unit1, Digits = channel.Data.ImpulseFlow ? channel.Data.DigitsQ : channel.Data.DigitsV } );
                        break; 

                    case SensorType.Status:
                        // Status channels show both state labels, each defaulting when empty:
                        // Unit1 "off" and Unit2 "" give "off/1". They get no decimals.
                        Channels.Add(new SniffSourceInfo { Number = i + 1, Name = channel.Text.Name, Unit = (channel.Text.Unit1 == "" ? "0" : channel.Text.Unit1) + "/" + (channel.Text.Unit2 == "" ? "1" : channel.Text.Unit2), Digits = 0 });
                        break;

                    default:
                        // Every other sensor type uses Unit1 and DigitsU.
                        Channels.Add(new SniffSourceInfo { Number = i + 1, Name = channel.Text.Name, Unit = channel.Text.Unit1, Digits = channel.Data.DigitsU });
                        break;
                }
            }
        }

        public int Count
        {
            get { return Channels.Count; }
        }

        /// <summary>
        /// Linear search from source number to list index; a source not in the list falls back to
        /// 0, so it shows as "-".
        /// </summary>
        public int GetIndex(int source)
        {
            for (int i = 0; i < Channels.Count; i++)
                if (Channels[i].Number == source)
                    return i;
            return 0;
        }

        public string GetDetail(int index)
        {
            if (index < 0 || index >= Channels.Count) return "";
            return Channels[index].Detail;
        }
        /// <summary>
        /// Out-of-range indexes, including -1 from a picker with nothing selected, give source 0.
        /// </summary>
        public int GetSoure(int index)
        {
            if (index < 0 || index >= Channels.Count) return 0;
            return Channels[index].Number;
        }
        /// <summary>
        /// A source not in the list gives an empty unit, as does source 0 through the placeholder.
        /// </summary>
        public string GetUnit(int source)
        {
            for (int i = 0; i < Channels.Count; i++)
                if (Channels[i].Number == source)
                    return Channels[i].Unit;
            return "";
        }
        public int GetDigits(int source)
        {
            for (int i = 0; i < Channels.Count; i++)
                if (Channels[i].Number == source)
                    return Channels[i].Digits;
            return -1;
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SniffPage : ContentPage
    {
        /// <summary>
        /// Caller's callback, raised when the page is left with Back; may be null.
        /// </summary>
        readonly EventHandler onEdited;
        /// <summary>
        /// Row IDs passed to EntryFunction; BuildEntries creates the rows in this order.
        /// </summary>
        internal enum IDXP { Active, Source, Level, Hysteresis, Interval, Delay }
        EntryAssistant entries;
        readonly ProgPageID pageid;
        /// <summary>
        /// Read when cells are filled and written directly by the GetValue branches.
        /// </summary>
        DL.NX.DeviceSystemConfiguration syscfg;
        /// <summary>
        /// Built once in the constructor, so later changes to the channel list are not picked up.
        /// </summary>
        readonly SniffSourceInfos chinfos;

        public SniffPage(Configurator config, EventHandler OnEdited)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Adds AppCore.PageTopPadding on top of the padding set in XAML.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            listviewSettings.BackgroundColor = AppColor.Background;
            pickerChannel.BackgroundColor = AppColor.EditBackground;
            pickerChannel.TextColor = AppColor.EditText;

            onEdited = OnEdited;
            pageid = ProgPageID.Sniff;

            syscfg = ((DL.NX.Configurator)config).SysCfg;

            chinfos = new SniffSourceInfos(config);
            // The standalone picker gets the same texts, in the same order, as the Source row's
            // list, so its SelectedIndex maps through GetSoure.
            for (int i = 0; i < chinfos.Count; i++)
                pickerChannel.Items.Add(chinfos.GetDetail(i));

            // EntryFunction must be set before BuildEntries, since rows are created through its
            // Create branch.
            entries = new EntryAssistant(pageid)
            {
                CellList = new NordelixCellList(),
                OnEntryFunction = EntryFunction
            };
            BuildEntries();

            entries.ListView = listviewSettings;
            entries.Navigation = this.Navigation;
            entries.SetCaptions();
            entries.SetParams(false); // Aktuelle Param-Werte beim Entry bereitstellen!
            // EditMode is switched on only after the cells hold their values; RebuildEntries keeps
            // the same order.
            entries.EditMode = true;
        }

        private void BtnBackPressed(object sender, EventArgs e)
        {
            new ParameterisationEventArgs().Result = ProgPageResult.Cancel;
            // Notifies the caller with plain EventArgs before the modal page is popped.
            onEdited?.Invoke(this, new EventArgs());
            Navigation.PopModalAsync(true);
        }

        /// <summary>
        /// Shows the hidden picker and subscribes for one selection; SourceSelected unsubscribes
        /// first so repeated opens don't stack handlers.
        /// </summary>
        private void SelectSource(NordelixCellData cell)
        {
            pickerChannel.IsVisible = true;
            pickerChannel.SelectedIndexChanged += SourceSelected;
        }
        private void SourceSelected(object sender, EventArgs e)
        {
            pickerChannel.SelectedIndexChanged -= SourceSelected;
            // A selection of -1 maps to source 0.
            syscfg.SniffSource = chinfos.GetSoure(pickerChannel.SelectedIndex);
            pickerChannel.IsVisible = false;
            // Refreshes the Source row from syscfg, then runs its Consequence branch so level and
            // hysteresis follow the new source.
            entries.SetParam((int)IDXP.Source);
            EntryFunction((int)IDXP.Source, EFCT.Consequence, entries.FindCell((int)IDXP.Source));
        }

        private void BuildEntries()
        {
            entries.ResetGroup(-1);
            // The order of these calls sets the order of the rows.
            entries.BuildEntry((int)IDXP.Active);
            entries.BuildEntry((int)IDXP.Source);
            entries.BuildEntry((int)IDXP.Level);
            entries.BuildEntry((int)IDXP.Hysteresis);
            entries.BuildEntry((int)IDXP.Interval);
            entries.BuildEntry((int)IDXP.Delay);
        }

        private void RebuildEntries()
        {
            // The list is detached and EditMode turned off while rows are rebuilt and refilled,
            // then the new cell items are attached again.
            listviewSettings.ItemsSource = null;
            entries.EditMode = false;
            BuildEntries();
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
            listviewSettings.ItemsSource = (entries.CellList as NordelixCellList).Items;
        }

        private bool EntryFunction(int ID, EFCT FuncId, NordelixCellData cell)
        {
            // Create and Visible need no cell; every other code runs only with a cell, and a null
            // cell returns false without doing anything. Rows without a Visible branch keep true,
            // so Active is always shown.
            bool result = FuncId == EFCT.Create || FuncId == EFCT.Visible || cell != null;

            if (result)
            switch ((IDXP)ID)
            {
                case IDXP.Active:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddSwitch(ID, -1, true);
                            break;

                        case EFCT.SetCaptions:
                            cell.Title = Localization.Text(IDS.Einschaltpegel, true); 
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            cell.IsToogled = syscfg.SniffActive;
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffActive = cell.IsToogled;
                            break;
                        case EFCT.Compare:
                            // True when the switch still matches the stored value.
                            result = syscfg.SniffActive == cell.IsToogled;
                            break;

                        case EFCT.Consequence:
                            // A full rebuild re-evaluates Visible for every row, showing or hiding
                            // the five dependent ones.
                            RebuildEntries(); // Aktualisieren aller Entries!
                            break;
                    }
                    break;

                case IDXP.Source:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddPicker(ID, -1, true);
                            break;

                        case EFCT.SetCaptions: 
                            cell.Title = Localization.Text(IDS.Kanal, true);
                            // The list is refilled on each caption pass in chinfos order, so the
                            // cell's SelectedIndex equals the chinfos index.
                            cell.TextList.Clear();
                            for (int i = 0; i < chinfos.Count; i++)
                                cell.TextList.Add(chinfos.GetDetail(i));
                            break;

                        case EFCT.Visible:
                            result = syscfg.SniffActive;
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            // A stored source that is no longer among the channels selects index
                            // 0, the "-" entry.
                            cell.SelectedIndex = chinfos.GetIndex(syscfg.SniffSource);
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffSource = chinfos.GetSoure(cell.SelectedIndex);
                            break;
                        case EFCT.Compare:
                            result = (chinfos.GetIndex(syscfg.SniffSource) == cell.SelectedIndex);
                            break;

                        case EFCT.Consequence:
                            // Level and Hysteresis read digits and unit from the current source
                            // when they are set, so they are refreshed after it changes.
                            entries.SetParam((int)IDXP.Level); // ReLoad Entries...
                            entries.SetParam((int)IDXP.Hysteresis); // ReLoad Entries...
                            break;
                    }
                    break;

                case IDXP.Level:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddFloatEdit(ID, -1, true);
                            break;

                        case EFCT.SetCaptions: 
                            cell.Title = Localization.Text(IDS.Schwelle, true);
                            break;

                        case EFCT.Visible:
                            result = syscfg.SniffActive;
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            cell.FloatVal = syscfg.SniffLevel;
                            // IntVal carries the decimal digits of the source channel; source 0 or
                            // an unknown source gives -1.
                            cell.IntVal = chinfos.GetDigits(syscfg.SniffSource);
                            cell.Unit = chinfos.GetUnit(syscfg.SniffSource);
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffLevel = cell.FloatVal;
                            break;
                        case EFCT.Compare:
                            // CompareTo returns 0 only for an exact match of the stored and edited
                            // value.
                            result = (syscfg.SniffLevel.CompareTo(cell.FloatVal) == 0);
                            break;
                    }
                    break;

                case IDXP.Hysteresis:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddFloatEdit(ID, -1, true);
                            break;

                        case EFCT.SetCaptions:
                            cell.Title = Localization.Text(IDS.Hysterese, true);
                            break;

                        case EFCT.Visible:
                            result = syscfg.SniffActive;
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            cell.FloatVal = syscfg.SniffHysteresis;
                            // Same digits and unit as Level, so both thresholds display alike for
                            // the chosen source.
                            cell.IntVal = chinfos.GetDigits(syscfg.SniffSource);
                            cell.Unit = chinfos.GetUnit(syscfg.SniffSource);
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffHysteresis = cell.FloatVal;
                            break;
                        case EFCT.Compare:
                            result = (syscfg.SniffHysteresis.CompareTo(cell.FloatVal) == 0);
                            break;
                    }
                    break;

                case IDXP.Interval:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddIntEdit(ID, -1, true);
                            break;

                        case EFCT.SetCaptions:
                            cell.Title = Localization.Text(IDS.Interval, true);
                            // The unit is fixed to seconds, independent of the source.
                            cell.Unit = "s";
                            break;

                        case EFCT.Visible:
                            result = syscfg.SniffActive;
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            cell.IntVal = syscfg.SniffInterval;
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffInterval = cell.IntVal;
                            break;
                        case EFCT.Compare:
                            // True when the edited interval equals the stored one.
                            result = (syscfg.SniffInterval == cell.IntVal);
                            break;
                    }
                    break;

                case IDXP.Delay:
                    switch (FuncId)
                    {
                        case EFCT.Create:
                            entries.AddIntEdit(ID, -1, true);
                            break;

                        case EFCT.SetCaptions:
                            cell.Title = Localization.Text(IDS.Verzoegerung, true);
                            // Like Interval, the delay is a whole number of seconds.
                            cell.Unit = "s";
                            break;

                        case EFCT.Visible:
                            result = syscfg.SniffActive;
                            break;

                        case EFCT.SetValue: // Parameter-Entry
                            cell.IntVal = syscfg.SniffDelay;
                            break;
                        case EFCT.GetValue:
                            syscfg.SniffDelay = cell.IntVal;
                            break;
                        case EFCT.Compare:
                            result = (syscfg.SniffDelay == cell.IntVal);
                            break;
                    }
                    break;
            }

            // For Compare this is the match result, for Visible the row's visibility, otherwise
            // whether the call was handled.
            return result;
        }
    }
}
