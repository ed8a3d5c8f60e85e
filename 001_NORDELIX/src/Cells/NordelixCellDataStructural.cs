/*
 * Defines the bindable row model for settings-style lists. One base class holds every kind of
 * value (text, integer, float or range, date, picker options, toggle), and subclasses fix CellType
 * and EntryType and override UpdateDetail to format those values into the Detail string a cell
 * shows. Setting a value property calls UpdateDetail, which assigns Detail and so raises
 * PropertyChanged for it. The base UpdateDetail does nothing, so category, switch and button rows
 * keep whatever Detail is set directly. Many subclasses share CellType.Text and differ only in
 * EntryType and formatting. NordelixCellDataGroup collects rows under a header, and DataMatrix is
 * a plain column list plus per-row dictionaries.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using NORDELIX.Params;
using NORDELIX.Sys;
using NORDELIX.Soft.App;

namespace NORDELIX.Cells
{
    public class NordelixCellData : INotifyPropertyChanged
    {
        //Data
        public int ID { get; set; }
        public int GroupID { get; set; }
        public CellType CellType { get; set; }
        public EntryType EntryType { get; set; }

        //Properties an Title
        private bool editable;
        /// <summary>
        /// Setting Editable also sets DetailStyle: bold detail for read-only rows, normal for
        /// editable ones. No change event is raised for Editable itself.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                DetailStyle = editable ? FontAttributes.None : FontAttributes.Bold;
            }
        }

        private String title;
        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Title"));
            }
        }

        /// <summary>
        /// Rows start with the list's standard title color until TitleColor is set.
        /// </summary>
        private Color titlecolor = AppColor.ListItemTitle;
        public Color TitleColor
        {
            get { return titlecolor; }
            set
            {
                titlecolor = value;
                PropertyChanged(this, new PropertyChangedEventArgs("TitleColor"));
            }
        }

        //Detail
        private String detail;
        public String Detail
        {
            get { return detail; }
            set
            {
                detail = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Detail"));
            }
        }
        /// <summary>
        /// Hook called by each value setter. Because the base constructor assigns Unit,
        /// SelectedIndex, IntVal, FloatVal and DateTime, overrides already run during base
        /// construction, before any subclass constructor body. NordelixCellDataRangeEdit therefore
        /// sets its separator afterwards, which triggers a fresh update.
        /// </summary>
        protected virtual void UpdateDetail()
        {
        }

        private FontAttributes detailstyle;
        public FontAttributes DetailStyle
        {
            get { return detailstyle; }
            set
            {
                detailstyle = value;
                PropertyChanged(this, new PropertyChangedEventArgs("DetailStyle"));
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
            }
        }

        private bool isToogled;
        /// <summary>
        /// The event and OnChanged fire only when the value actually changes, so setting the
        /// current value again notifies nobody.
        /// </summary>
        public virtual bool IsToogled
        {
            get { return isToogled; }
            set
            {
                if (isToogled != value)
                {
                    isToogled = value; PropertyChanged(this, new PropertyChangedEventArgs("IsToogled")); OnChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Option texts for picker rows. Editing the list does not refresh Detail; setting
        /// SelectedIndex afterwards does.
        /// </summary>
        public List<String> TextList;

        //extended detail
        private String unit;
        /// <summary>
        /// Like the value properties below, Unit raises no change event of its own; its visible
        /// effect comes from UpdateDetail rewriting Detail.
        /// </summary>
        public String Unit
        {
            get { return unit; }
            set
            {
                unit = value;
                UpdateDetail();
            }
        }

        private String textval;
        public String TextVal
        {
            get { return textval; }
            set { textval = value; UpdateDetail(); }
        }

        private int intval;
        public int IntVal
        {
            get { return intval; }
            set { intval = value; UpdateDetail(); }
        }

        private Double floatval1;
        /// <summary>
        /// RangeStart shares its storage with FloatVal, so a single-value row and the start of a
        /// range read and write the same field.
        /// </summary>
        public Double RangeStart
        {
            get { return floatval1; }
            set { floatval1 = value; UpdateDetail(); }
        }

        private Double floatval2;
        public Double RangeEnd
        {
            get { return floatval2; }
            set { floatval2 = value; UpdateDetail(); }
        }

        public Double FloatVal
        {
            get { return RangeStart; }
            set { RangeStart = value; }
        }

        /// <summary>
        /// The getter builds a new tuple on each read. The setter writes both ends and formats
        /// once, whereas setting RangeStart and RangeEnd separately formats twice; a null tuple
        /// throws.
        /// </summary>
        public Tuple<Double, Double> Range
        {
            get { return new Tuple<Double, Double>(floatval1, floatval2); }
            set { floatval1 = value.Item1; floatval2 = value.Item2; UpdateDetail(); }
        }

        private int selectedindex;
        /// <summary>
        /// -1 means nothing is selected, which the picker row shows as an empty detail.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedindex; }
            set { selectedindex = value; UpdateDetail(); }
        }

        private DateTime datetime;
        public DateTime DateTime
        {
            get { return datetime; }
            // Unlike the other value setters, DateTime also raises its own change event before
            // reformatting.
            set { datetime = value; PropertyChanged(this, new PropertyChangedEventArgs("DateTime")); UpdateDetail(); }
        }


        //Events
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public Action<NordelixCellData> OnSelected;
        /// <summary>
        /// Within this file only IsToogled invokes OnChanged, passing the row itself.
        /// </summary>
        public Action<NordelixCellData> OnChanged;

        /// <summary>
        /// Defaults: no selection, zero values, the current time, editable (normal detail style)
        /// and visible. Subclass constructors then overwrite CellType and EntryType.
        /// </summary>
        public NordelixCellData(int AID, int AGroupID = -1)
        {
            ID = AID;
            GroupID = AGroupID;
            EntryType = EntryType.Invalid;
            CellType = CellType.Empty;

            Title = "";
            Detail = "";
            Unit = "";
            Editable = true;
            IsVisible = true;

            TextList = new List<String>();

            SelectedIndex = -1;
            IntVal = 0;
            FloatVal = 0;
            DateTime = DateTime.Now;

            OnSelected = null;
            OnChanged = null;
        }
    }

    public class NordelixCellDataCategory : NordelixCellData
    {
        public NordelixCellDataCategory(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Title;
            EntryType = EntryType.Category;
        }
    }

    public class NordelixCellDataText : NordelixCellData
    {
        public NordelixCellDataText(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.Text;
        }
        protected override void UpdateDetail()
        {
            Detail = TextVal;
        }
    }

    public class NordelixCellDataPassword : NordelixCellData
    {
        public NordelixCellDataPassword(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.Password;
        }
        protected override void UpdateDetail()
        {
            // Any non-empty value shows as four asterisks whatever its length, so the detail does
            // not reveal the password length.
            Detail = (String.IsNullOrEmpty(TextVal)) ? "" : "****";
        }
    }

    public class NordelixCellDataPicker : NordelixCellData
    {
        public NordelixCellDataPicker(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.Picker;
        }
        protected override void UpdateDetail()
        {
            try
            {
                // Out-of-range indexes give an empty detail; for example, with TextList ["A", "B"]
                // and SelectedIndex 2 the detail is "". The catch turns any other failure during
                // the lookup into "" as well.
                Detail = ((TextList != null) && (SelectedIndex >= 0) && (SelectedIndex < TextList.Count)) ? TextList[SelectedIndex] : "";
            }
            catch
            {
                Detail = "";
            }
        }
    }

    public class NordelixCellDataTextAndPicker : NordelixCellData
    {
        public NordelixCellDataTextAndPicker(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.TextAndPicker;
        }
        protected override void UpdateDetail()
        {
            Detail = TextVal;
        }
    }

    public class NordelixCellDataIntEdit : NordelixCellData
    {
        public NordelixCellDataIntEdit(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.IntEdit;
        }
        protected override void UpdateDetail()
        {
            // Example: IntVal 5, Unit "kg" and TextVal "max" give "5 kg max". A blank or
            // whitespace-only TextVal adds nothing.
            Detail = (Unit == "") ? IntVal.ToString() : IntVal.ToString() + " " + Unit;

            if (!String.IsNullOrWhiteSpace(TextVal))
                Detail += " " + TextVal;
        }
    }

    public class NordelixCellDataFloatEdit : NordelixCellData
    {
        public NordelixCellDataFloatEdit(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.FloatEdit;
        }
        protected override void UpdateDetail()
        {
            // Values that Core.IsValid rejects show an empty detail. IntVal is passed as
            // FloatToStr's second argument here, so it is not itself displayed.
            if (Core.IsValid(FloatVal))
            {
                String tmp = Text.FloatToStr(FloatVal, IntVal, "");
                Detail = (Unit == "") ? tmp : tmp + " " + Unit;
            }
            else
                Detail = "";
        }
    }

    public class NordelixCellDataRangeEdit : NordelixCellData
    {
        public NordelixCellDataRangeEdit(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.Range;
            TextVal = "...";
        }
        protected override void UpdateDetail()
        {
            // An end that fails Core.IsValid shows as "-", and TextVal (default "...") is the
            // separator. For example, with a valid start s1, an invalid end and Unit "m", the
            // detail is s1 + "...- m".
            String s1 = (Core.IsValid(RangeStart)) ? Text.FloatToStr(RangeStart, IntVal, "") : "-";
            String s2 = (Core.IsValid(RangeEnd)) ? Text.FloatToStr(RangeEnd, IntVal, "") : "-";
            Detail = (Unit == "") ? s1 + TextVal + s2 : s1 + TextVal + s2 + " " + Unit;
        }
    }

    public class NordelixCellDataSwitch : NordelixCellData
    {
        public NordelixCellDataSwitch(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Switch;
            EntryType = EntryType.Switch;
        }
    }

    public class NordelixCellDataSwitchAndText : NordelixCellData
    {
        public NordelixCellDataSwitchAndText(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.SwitchAndText;
            EntryType = EntryType.Switch;
        }
    }

    public class NordelixCellDataDate : NordelixCellData
    {
        public NordelixCellDataDate(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.Date;
        }
        protected override void UpdateDetail()
        {
            // "d" is the current culture's short date pattern, so the time part is not shown.
            Detail = DateTime.ToString("d");
        }
    }

    public class NordelixCellDataDateAndTime : NordelixCellData
    {
        public NordelixCellDataDateAndTime(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.DateAndTime;
        }
        protected override void UpdateDetail()
        {
            // "G" is the current culture's short date plus long time.
            Detail = DateTime.ToString("G");
        }
    }

    public class NordelixCellDataTimeSpan : NordelixCellData
    {
        public NordelixCellDataTimeSpan(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.TimeSpan;
        }
        protected override void UpdateDetail()
        {
            // IntVal is read as a count of seconds here, and as hours and minutes in the
            // time-frame row below.
            Detail = Text.SecondsToStr(IntVal, TimeFormat.Default);
        }
    }

    public class NordelixCellDataTimeFrame : NordelixCellData
    {
        public NordelixCellDataTimeFrame(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Text;
            EntryType = EntryType.TimeFrame;
        }
        protected override void UpdateDetail()
        {
            Detail = Text.SecondsToStr(IntVal, TimeFormat.hhmm);
        }
    }

    public class NordelixCellDataImage : NordelixCellData
    {
        public NordelixCellDataImage(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.Image;
            EntryType = EntryType.Image;
        }
        protected override void UpdateDetail()
        {
            Detail = TextVal;
        }
    }

    public class NordelixCellDataRightButton : NordelixCellData
    {
        public NordelixCellDataRightButton(int AID, int AGroupID = -1) : base(AID, AGroupID)
        {
            CellType = CellType.RightButton;
            EntryType = EntryType.Button;
        }
    }

    //data group
    public class NordelixCellDataGroup : ObservableCollection<NordelixCellData>
    {
        /// <summary>
        /// The header names raise through ObservableCollection's OnPropertyChanged so that list
        /// header bindings update. Nothing here ties ID to the rows' GroupID values.
        /// </summary>
        public int ID { get; set; }

        private String longname;
        public String LongName
        {
            get { return longname; }
            set
            {
                longname = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LongName"));
            }
        }

        private String shortname;
        public String ShortName
        {
            get { return shortname; }
            set
            {
                shortname = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ShortName"));
            }
        }

    }

    public class MatrixColumn
    {
        // Name of the column
        public string Name { get; set; }
    }

    /// <summary>
    /// Nothing keeps Columns in step with the keys used in the row dictionaries; callers must keep
    /// them consistent themselves.
    /// </summary>
    public class DataMatrix
    {
        public List<MatrixColumn> Columns { get; set; }
        // Rows: key is row identifier, value is dictionary of column -> value
        public Dictionary<string, Dictionary<string, object>> Rows { get; set; }

        public DataMatrix()
        {
            Columns = new List<MatrixColumn>();
            Rows = new Dictionary<string, Dictionary<string, object>>();
        }
    }
}
