using System;
using System.Collections.Generic;

namespace NORDELIX.Params
    {
    /// <summary>
    /// Carries an entry event from a parameter to whoever handles it. Result is always false on
    /// creation, so a handler has to set it explicitly to report a return value.
    /// </summary>
    public class EntryEventArgs : EventArgs
        {
        public int ID;                      // int,      ItemData

        public EFCT  Func;                  // EFCT,     Function; if != None, the event has been created by the parameter and should therefore be handled
        public bool Result;                 // bool,     Transfer of a return value
        public EntryEventArgs(int id, EFCT func)
            {
            ID = id; Func = func; Result = false;
            }
        }


    /// <summary>
    /// Only pairs an ID with a type. Values are never stored here; they are fetched through
    /// ParamFuncBase.ParamFunc.
    /// </summary>
    public class Param
        {
        public int ID;                      // ID of the parameter
        public ParamType Type;              // type of parameter

        public Param()
            {
            }
        }


    /// <summary>
    /// Event arguments used for querying and setting parameter values.
    /// </summary>
    public class ParamArgs
        {
        /// <summary>
        /// The same fields serve as input for PFCT.Set and output for every query. The field
        /// defaults are what a caller receives when ParamFunc does not handle the request.
        /// </summary>
        public int ID;                      // ID of the parameter (int), ItemData
        public ParamType Type;              // type of parameter

        public PFCT Func;                   // Function, EFCT, Output variable1, Result
        public string TextVal = "";         // string, Output variable1, Input value
        public bool StateVal;               // bool, Output variable2, Input value
        /// <summary>
        /// NaN marks "no value", so an unhandled Get yields NaN rather than zero.
        /// </summary>
        public double FloatVal1 = double.NaN; // double, Output variable3, Input value
        public double FloatVal2 = double.NaN; // double, Output variable4, Input value
        public uint UIntVal;                // uint, Output variable
        /// <summary>
        /// -1 is the "not provided" result for integer queries such as Digits and Layout.
        /// </summary>
        public int IntVal = -1;             // int, Output variable5
        /// <summary>
        /// Zero ticks (DateTime.MinValue) is what an unhandled date query returns.
        /// </summary>
        public DateTime DateTimeVal1 =      // DateTime, Output variable6, Input value
            new DateTime(0);
        public DateTime DateTimeVal2 =      // DateTime, Output variable7, Input value
            new DateTime(0);

        public object Item;                 // object to be transferred
        public List<string> Options;        // list of strings

        public ParamArgs()
            {
            }


        public ParamArgs(int id, PFCT func)
            {
            ID = id; Func = func;
            }


        /// <summary>
        /// Alias of FloatVal1. A single float value and the start of a range share the same field,
        /// so GetFloatVal and GetRangeStart read the same thing.
        /// </summary>
        public double FloatVal
            {
            get { return FloatVal1; }
            set { FloatVal1 = value; }
            }


        public DateTime DateTimeVal
            {
            get { return DateTimeVal1; }
            set { DateTimeVal1 = value; }
            }
        }


    /// <summary>
    /// Base class for the derived implementation of accessor methods.
    /// Derived objects implement the ParamFunc method, which is called with a ParamArgs object.
    /// </summary>
    public class ParamFuncBase
        {
        /// <summary>
        /// Optional receiver for the Update helpers below. While it is null, every notification is
        /// dropped silently.
        /// </summary>
        public EntryNotificationDelegate EntryNotification;

        protected void UpdateEntry(int id)
            {
            EntryNotification?.Invoke(id, EFCT.Update);
            }


        protected void UpdateEntry(int id, bool complete)
            {
            EntryNotification?.Invoke(id, complete ? EFCT.UpdateComplete : EFCT.Update);
            }


        /// <summary>
        /// Sends the same EFCT.Update code as UpdateEntry, only with a page ID. The receiver must
        /// tell page IDs apart from parameter IDs itself.
        /// </summary>
        protected void UpdatePage(int pageid)
            {
            EntryNotification?.Invoke(pageid, EFCT.Update);
            }


        protected void UpdateCaption(int id)
            {
            EntryNotification?.Invoke(id, EFCT.SetCaptions);
            }


        /// <summary>
        /// Derived classes override this, switch on args.Func and fill in args. Any request they
        /// leave unhandled should fall back to this base. It reports not visible, and -1 for Digits
        /// and Layout. Every other Func leaves args at its defaults.
        /// </summary>
        public virtual void ParamFunc(ParamArgs args)
            {
            switch (args.Func)
                {
                case PFCT.Visible:
                {
                args.StateVal = false;
                return;
                }


                case PFCT.Digits:
                {
                args.IntVal = -1;
                return;
                }


                case PFCT.Layout:
                args.IntVal = -1;
                return;
                };
            }


        /// <summary>
        /// Each accessor builds a fresh ParamArgs, runs it through ParamFunc and reads back one
        /// field. Unhandled IDs therefore yield the ParamArgs defaults: -1, 0, NaN, "", false, or
        /// zero ticks.
        /// </summary>
        public int GetIntVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.IntVal;
            }


        public void SetIntVal(int id, int value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, IntVal = value };
            ParamFunc(Args);
            }


        public uint GetUIntVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.UIntVal;
            }


        public void SetUIntVal(int id, uint value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, UIntVal = value };
            ParamFunc(Args);
            }


        /// <summary>
        /// Decimal places come from the parameter's own Digits answer, which is -1 when not
        /// overridden.
        /// </summary>
        protected string FloatAsText(int id)
            {
            string Format = NORDELIX.Sys.Text.FloatFormat(GetDigits(id));
            return FloatAsText(id, Format);
            }


        protected string FloatAsText(int id, string format)
            {
            double value = GetFloatVal(id);
            // Invalid values, for example the NaN from an unhandled Get, become an empty string
            // and never "NaN".
            return !NORDELIX.Sys.Core.IsValid(value) ? "" : value.ToString(format);
            }


        /// <summary>
        /// Value plus unit, separated by one space only when a unit exists. With positiveonly set,
        /// only values accepted by IsPositiveFloat(val, true) are shown. Anything else gives "".
        /// </summary>
        protected string FloatAsDetail(int id, bool positiveonly = false)
            {
            string Format = NORDELIX.Sys.Text.FloatFormat(GetDigits(id));
            string Unit = GetUnit(id);
            if (Unit != "") Unit = " " + Unit;

            double val = GetFloatVal(id);
            if (!positiveonly)
                return !NORDELIX.Sys.Core.IsValid(val) ? "" : val.ToString(Format) + Unit;
            return !NORDELIX.Sys.Core.IsPositiveFloat(val, true) ? "" : val.ToString(Format) + Unit;
            }


        public double GetFloatVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.FloatVal;
            }


        public void SetFloatVal(int id, double value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, FloatVal = value };
            ParamFunc(Args);
            }


        public double GetRangeStart(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.FloatVal1;
            }


        public double GetRangeEnd(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.FloatVal2;
            }


        /// <summary>
        /// A range uses one Get request, with FloatVal1 as start and FloatVal2 as end.
        /// </summary>
        public Tuple<double, double> GetRange(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return new Tuple<double, double>(Args.FloatVal1, Args.FloatVal2);
            }


        /// <summary>
        /// range must not be null; its items are dereferenced directly.
        /// </summary>
        public void SetRange(int id, Tuple<double, double> range)
            {
            SetRange(id, range.Item1, range.Item2);
            }


        public void SetRange(int id, double start, double end)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, FloatVal1 = start, FloatVal2 = end };
            ParamFunc(Args);
            }


        /// <summary>
        /// Set always transmits both bounds. The current end is read first, so that changing the
        /// start leaves the end as it was. This costs one extra ParamFunc call.
        /// </summary>
        public void SetRangeStart(int id, double value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, FloatVal1 = value, FloatVal2 = GetRangeEnd(id) };
            ParamFunc(Args);
            }


        /// <summary>
        /// Mirrors SetRangeStart: the current start is read back and sent along with the new end.
        /// </summary>
        public void SetRangeEnd(int id, double value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, FloatVal1 = GetRangeStart(id), FloatVal2 = value };
            ParamFunc(Args);
            }


        /// <summary>
        /// Each bound is checked on its own, and a failed check shows "-" in its place. The unit is
        /// appended once, after the end. With start 2, end NaN and unit "m", the result is the
        /// formatted 2, then "...-", then " m".
        /// </summary>
        protected string RangeAsDetail(int id, string separator = "...", bool positiveonly = false)
            {
            string Format = NORDELIX.Sys.Text.FloatFormat(GetDigits(id));
            string Unit = GetUnit(id);
            if (Unit != "") Unit = " " + Unit;

            Tuple<double, double> Val = GetRange(id);
            string Start = positiveonly ? NORDELIX.Sys.Core.IsPositiveFloat(Val.Item1, true) ? Val.Item1.ToString(Format) : "-" : NORDELIX.Sys.Core.IsValid(Val.Item1) ? Val.Item1.ToString(Format) : "-";
            string End = positiveonly ? NORDELIX.Sys.Core.IsPositiveFloat(Val.Item2, true) ? Val.Item2.ToString(Format) : "-" : NORDELIX.Sys.Core.IsValid(Val.Item2) ? Val.Item2.ToString(Format) : "-";

            return Start + separator + End + Unit;
            }


        public bool GetBoolVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.StateVal;
            }


        public void SetBoolVal(int id, bool value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, StateVal = value };
            ParamFunc(Args);
            }


        public string GetTextVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.TextVal;
            }


        public void SetTextVal(int id, string value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, TextVal = value };
            ParamFunc(Args);
            }


        public DateTime GetDateTimeVal(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Get };
            ParamFunc(Args);
            return Args.DateTimeVal;
            }


        public void SetDateTimeVal(int id, DateTime value)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Set, DateTimeVal = value };
            ParamFunc(Args);
            }


        /// <summary>
        /// Asks the parameter to recompute whatever depends on it. Nothing is returned.
        /// </summary>
        public void UpdateDependecies(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Consequence };
            ParamFunc(Args);
            }


        /// <summary>
        /// This hides object.GetType() for the int overload only. GetType() without arguments still
        /// returns the CLR type.
        /// </summary>
        public ParamType GetType(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Type };
            ParamFunc(Args);
            return Args.Type;
            }


        public string GetTitle(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Title };
            ParamFunc(Args);
            return Args.TextVal;
            }


        public string GetDetail(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Detail };
            ParamFunc(Args);
            return Args.TextVal;
            }


        public string GetUnit(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Unit };
            ParamFunc(Args);
            return Args.TextVal;
            }


        /// <summary>
        /// Without an override this is false, because the base ParamFunc answers Visible with
        /// false.
        /// </summary>
        public bool GetVisible(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Visible };
            ParamFunc(Args);
            return Args.StateVal;
            }


        public bool GetEditable(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Editable };
            ParamFunc(Args);
            return Args.StateVal;
            }


        public int GetDigits(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Digits };
            ParamFunc(Args);
            return Args.IntVal;
            }


        /// <summary>
        /// The handler receives an empty list to fill. An unhandled request therefore returns an
        /// empty list, never null.
        /// </summary>
        public List<string> GetOptions(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Options, Options = new List<string>() };
            ParamFunc(Args);
            return Args.Options;
            }


        /// <summary>
        /// null when the parameter does not supply an object.
        /// </summary>
        public object GetItem(int id)
            {
            var Args = new ParamArgs { ID = id, Func = PFCT.Item };
            ParamFunc(Args);
            return Args.Item;
            }


        /// <summary>
        /// -1 when no layout is defined.
        /// </summary>
        public int GetLayout(int id)
            {
            var Args = new ParamArgs(id, PFCT.Layout);
            ParamFunc(Args);
            return Args.IntVal;
            }
        }


    /// <summary>
    /// List of parameters the shall be displayed on a screen side.
    /// </summary>
    public class ParamPage
        {
        public int ID { get; set; }                             // ID of the screen side, used to connect the frame with the screen side
        public string Title { get; set; }

        /// <summary>
        /// Keeps insertion order. Duplicate IDs are not rejected; lookups find the first match.
        /// </summary>
        public List<Param> Items;                               // list of parameters


        /// <summary>
        /// Create a screen side the contains parameters.
        /// </summary>
        public ParamPage()
            {
            Items = new List<Param>();
            }


        /// <summary>
        /// Add a parameter to the screen side
        /// </summary>
        /// <param name="param">Param (type, ID)</param>
        public void Add(Param param)
            {
            Items.Add(param);
            }


        /// <summary>
        /// Add a parameter to the screen side
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <param name="type">Typ of the parameter</param>
        public void Add(int paramid, ParamType type)
            {
            var Item = new Param { ID = paramid, Type = type };
            Add(Item);
            }


        /// <summary>
        /// Checks whether the screen side contains a specific parameter
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <returns></returns>
        public bool Contains(int paramid)
            {
            // Linear scan; pages are expected to hold few parameters.
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].ID == paramid) return true;
            return false;
            }


        /// <summary>
        /// Find the parameter with a specific ID.
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <returns>Param object; null when ID has not been found</returns>
        public Param GetParam(int paramid)
            {
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].ID == paramid)
                    return Items[I];
            return null;
            }
        }


    /// <summary>
    /// List of all screen sides with parameters
    /// </summary>
    public class Pages
        {
        public List<ParamPage> Items;


        public Pages()
            {
            Items = new List<ParamPage>();
            }


        /// <summary>
        /// Items is a public field and may be replaced with null. In that case the count reads as 0
        /// instead of throwing.
        /// </summary>
        public int Count
            {
            get
                {
                if (Items != null) return Items.Count;
                return 0;
                }
            }


        /// <summary>
        /// Create a new screen side.
        /// </summary>
        /// <param name="pageid">ID of the page; used to connect the page with the displayed frame</param>
        /// <param name="title"></param>
        /// <returns>The screen side that has just been created</returns>
        public ParamPage CreatePage(int pageid, string title = "")
            {
            // The page ID is not checked for uniqueness. FindPage and PageTitle return the first
            // page with a matching ID.
            var Page = new ParamPage { ID = pageid, Title = title };
            Items.Add(Page);
            return Page;
            }


        /// <summary>
        /// Find the screen side with a specific ID.
        /// </summary>
        /// <param name="pageid">ID of the screen side</param>
        /// <returns>Screen side (object)</returns>
        public ParamPage FindPage(int pageid)
            {
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].ID == pageid)
                    return Items[I];
            return null;
            }


        /// <summary>
        /// Determines the screen title of the screen side with the specified ID.
        /// </summary>
        /// <param name="pageid">ID of the screen side</param>
        /// <returns>Screen title</returns>
        public string PageTitle(int pageid)
            {
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].ID == pageid)
                    return Items[I].Title;
            // An unknown page yields an empty title, not null.
            return "";
            }


        /// <summary>
        /// Add a parameter to the list of parameters of the screen side with the specified ID.
        /// </summary>
        /// <param name="pageid">ID of the screen side</param>
        /// <param name="param">Parameter</param>
        public void Add(int pageid, Param param)
            {
            // The parameter is added to every page with this ID, not only the first. If no page
            // matches, it is dropped without notice.
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].ID == pageid) Items[I].Add(param);
            }


        /// <summary>
        /// Add a parameter to the list of parameters of the screen side with the specified ID.
        /// </summary>
        /// <param name="pageid">ID of the screen side</param>
        /// <param name="paramid">ID of the parameter</param>
        /// <param name="type">Type of the parameter</param>
        public void Add(int pageid, int paramid, ParamType type)
            {
            var Item = new Param { ID = paramid, Type = type };
            Add(pageid, Item);
            }


        public void AddFixedList(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.FixedList };
            Add(pageid, Item);
            }


        public void AddEditableList(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.EditableList };
            Add(pageid, Item);
            }


        public void AddText(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.Text };
            Add(pageid, Item);
            }


        public void AddFloat(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.Float };
            Add(pageid, Item);
            }


        public void AddDuration(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.Duration };
            Add(pageid, Item);
            }


        public void AddState(int pageid, int paramid)
            {
            var Item = new Param { ID = paramid, Type = ParamType.State };
            Add(pageid, Item);
            }


        /// <summary>
        /// Checks whether a screen side contains the parameter with the specified ID
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <returns></returns>
        public bool Contains(int paramid)
            {
            // True if any page holds the parameter. The same ID may sit on several pages.
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].Contains(paramid)) return true;
            return false;
            }


        /// <summary>
        /// Remove all screen sides from the list.
        /// </summary>
        public void Clear()
            {
            Items.Clear();
            }


        /// <summary>
        /// Find the parameter with the specified ID.
        /// Searches all screen sides.
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <returns>param object; null when ID has not been found</returns>
        public Param GetParam(int paramid)
            {
            // Pages are searched in list order; the first page containing the ID wins.
            for (int I = 0; I < Items.Count; I++)
                {
                Param Item = Items[I].GetParam(paramid);
                if (Item != null) return Item;
                }
            return null;
            }


        /// <summary>
        /// Find the screen side that contains a specific parameter.
        /// </summary>
        /// <param name="paramid">ID of the parameter</param>
        /// <returns></returns>
        public ParamPage FindParamPage(int paramid)
            {
            for (int I = 0; I < Items.Count; I++)
                if (Items[I].GetParam(paramid) != null)
                    return Items[I];
            return null;
            }
        }


    /// <summary>
    /// Base class for classes that read parameters from collections and display them on the screen.
    /// </summary>
    public class ParamPageBase : ParamFuncBase
        {
        public ParamPage Page;

        /// <summary>
        /// Starts with an empty page, so derived classes can insert their parameters once.
        /// </summary>
        public ParamPageBase()
            {
            Page = new ParamPage(); // Create page. This is used to insert all parameters that belong to the page once.
            }
        }
    }
