/*
 * Maps a 1024-byte evaluation block onto the settings of a table and chart view: titles, display
 * ranges per Y axis, the selected chapter and page, chart layout, axis widths and online display
 * options. All properties read and write fixed offsets of the shared Data buffer. Several
 * properties work on the same bytes: SelectedPage and ChartPosition both go through
 * TableAndChartFlags in byte 439, and the bit helpers read, change and store the whole flag value.
 * Offsets must match the stored layout exactly, including the unaligned integers from 443 onward.
 */
using System;
using NORDELIX.Sys;
using NORDELIX.DL.Evaluation;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Auswertung Datenstruktur
    /// </summary>
    public class LoggerDataEvaluation : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataEvaluation() : base(1024) { }

        /// <summary>
        /// Diagrammtitel
        /// </summary>
        public string ChartTitle
        {
            // Holds up to 64 two-byte characters at bytes 0 to 127, read until the first zero; the
            // setter cuts the text to 64 characters and zero-fills the rest.
            get
            {
                string RetVal = "";
                for (int i = 0; i < 64; i++)
                {
                    char Chr = GetChar(2 * i);
                    if (Chr == 0) break;
                    RetVal += Chr.ToString();
                }
                return RetVal;
            }
            set
            {
                int n = string.IsNullOrEmpty(value) ? 0 : Math.Min(64, value.Length);
                for (int i = 0; i < n; i++) SetChar(2 * i, value[i]);
                for (int i = n; i < 64; i++) SetChar(2 * i, (char)0);
            }
        }

        /// <summary>
        /// Tabellentitel
        /// </summary>
        public string TableTitle
        {
            // Uses the same scheme directly after ChartTitle, at bytes 128 to 255.
            get
            {
                string RetVal = "";
                for (int i = 0; i < 64; i++)
                {
                    char Chr = GetChar(128 + 2 * i);
                    if (Chr == 0) break;
                    RetVal += Chr.ToString();
                }
                return RetVal;
            }
            set
            {
                int n = string.IsNullOrEmpty(value) ? 0 : Math.Min(64, value.Length);
                for (int i = 0; i < n; i++) SetChar(128 + 2 * i, value[i]);
                for (int i = n; i < 64; i++) SetChar(128 + 2 * i, (char)0);
            }
        }

        /// <summary>
        /// Anzeigebereiche
        /// </summary>
        public DisplayRanges DisplayRanges
        {
            // From byte 256 the layout is: From and Until ticks (eight bytes each), then Start and
            // End doubles for Left, Right, Left2 and Right2 in that order, ending at byte 335.
            // Each axis range is applied with UpdateValueRange on a new DisplayRanges.
            get
            {
                DisplayRanges DisplayRanges = new DisplayRanges() { From = new S104(GetInt64(256)), Until = new S104(GetInt64(264)) };
                DisplayRanges.UpdateValueRange(DisplayYAxis.Left, GetDouble(272), GetDouble(280));
                DisplayRanges.UpdateValueRange(DisplayYAxis.Right, GetDouble(288), GetDouble(296));
                DisplayRanges.UpdateValueRange(DisplayYAxis.Left2, GetDouble(304), GetDouble(312));
                DisplayRanges.UpdateValueRange(DisplayYAxis.Right2, GetDouble(320), GetDouble(328));
                return DisplayRanges;
            }
            set
            {
                // Writes the same slots in the same order, fetching each axis range with
                // GetValueRange so each Start/End pair lands where the getter reads it back.
                SetInt64(256, value.From.Ticks); SetInt64(264, value.Until.Ticks);
                DisplayValueRange ValueRange = value.GetValueRange(DisplayYAxis.Left);
                SetDouble(272, ValueRange.Start); SetDouble(280, ValueRange.End);
                ValueRange = value.GetValueRange(DisplayYAxis.Right);
                SetDouble(288, ValueRange.Start); SetDouble(296, ValueRange.End);
                ValueRange = value.GetValueRange(DisplayYAxis.Left2);
                SetDouble(304, ValueRange.Start); SetDouble(312, ValueRange.End);
                ValueRange = value.GetValueRange(DisplayYAxis.Right2);
                SetDouble(320, ValueRange.Start); SetDouble(328, ValueRange.End);
            }
        }

        /// <summary>
        /// Ausgewähltes Messintervall
        /// </summary>
        public Evaluation.ID SelectedChapter
        {
            // Number is a four-byte integer at 400, but Origin is kept far away in byte 717: 0
            // reads as Device and any other value as Calculated. The setter writes 1 for every
            // origin other than Device.
            get {
                return new ID()
                {
                    Number = GetInt32(400),
                    Origin = Data[717] == 0 ? Evaluation.Origin.Device : Evaluation.Origin.Calculated
                }; }
            set { SetInt32(400, value.Number); Data[717] = (byte)(value.Origin == Evaluation.Origin.Device ? 0 : 1); }
        }
        /// <summary>
        /// Intervall
        /// </summary>
        public Interval Interval
        {
            // The interval ticks take eight bytes at 404 to 411.
            get { return new Interval(GetInt64(404)); }
            set { SetInt64(404, value.Ticks); }
        }
        /// <summary>
        /// Relativer Zeitverlauf
        /// </summary>
        public bool RelativeTime
        {
            // The two bytes at 428 form a bit field: bit value 1 is RelativeTime and bit value 2
            // is OnlineAscendingTime.
            get { return (GetUInt16(428) & 1) > 0; }
            // The read-modify-write keeps the other bits intact; 65534 has every bit set except
            // bit value 1, so the AND clears only that bit (for example, 3 becomes 2).
            set { ushort Value = GetUInt16(428); if (value) Value |= 1; else Value &= 65534; SetUInt16(428, Value); }
        }
        /// <summary>
        /// Live aufsteigende Zeitachse
        /// </summary>
        public bool OnlineAscendingTime
        {
            get { return (GetUInt16(428) & 2) > 0; }
            // Follows the same pattern for bit value 2: masking with 65533 turns 3 into 1.
            set { ushort Value = GetUInt16(428); if (value) Value |= 2; else Value &= 65533; SetUInt16(428, Value); }
        }
        /// <summary>
        /// YAxes
        /// </summary>
        public DisplayYAxis YAxes
        {
            get
            {
                // Byte 438 uses its own bit assignment: 16 is Left, 32 is Left2, 8 is Right and 4
                // is Right2. Other bits are ignored on read.
                DisplayYAxis RetVal = DisplayYAxis.None;
                if ((Data[438] & 16) > 0) RetVal |= DisplayYAxis.Left;
                if ((Data[438] & 32) > 0) RetVal |= DisplayYAxis.Left2;
                if ((Data[438] & 8) > 0) RetVal |= DisplayYAxis.Right;
                if ((Data[438] & 4) > 0) RetVal |= DisplayYAxis.Right2;
                return RetVal;
            }
            set
            {
                // The byte is rebuilt from zero, so any other bits stored at 438 are cleared on
                // write; for example, Left plus Right gives 16 + 8 = 24.
                byte Value = 0;
                if ((value & DisplayYAxis.Left) > 0) Value |= 16;
                if ((value & DisplayYAxis.Left2) > 0) Value |= 32;
                if ((value & DisplayYAxis.Right) > 0) Value |= 8;
                if ((value & DisplayYAxis.Right2) > 0) Value |= 4;
                Data[438] = Value;
            }
        }
        /// <summary>
        /// Flags
        /// </summary>
        public TableAndChartFlag TableAndChartFlags
        {
            get { return (TableAndChartFlag)Data[439]; }
            set { Data[439] = (byte)value; }
        }
        /// <summary>
        /// Info-Flag lesen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <returns>true = gesetzt</returns>
        public bool GetTableAndChartFlag(TableAndChartFlag flag)
        {
            // Returns true if any bit of flag is set, so a mask of several bits reports true when
            // just one of them is set.
            return (TableAndChartFlags & flag) > 0;
        }
        /// <summary>
        /// Info-Flag setzen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <param name="value">true = setzen</param>
        public void SetTableAndChartFlag(TableAndChartFlag flag, bool value)
        {
            // Setting ORs the bits in; clearing ANDs with the byte complement of flag, which
            // leaves every other bit as it was.
            if (value) TableAndChartFlags |= flag;
            else TableAndChartFlags = (TableAndChartFlag)((byte)TableAndChartFlags & ~(byte)flag);
        }
        /// <summary>
        /// Ausgewählte Seite
        /// </summary>
        public Page SelectedPage
        {
            get {
                // Byte 442 selects the page: 2 is Protocol and 4 is LimitViolations. Any other
                // value falls back to the ShowTable and ShowGraphic flags in byte 439, giving
                // Table when neither flag is set.
                switch(Data[442])
                {
                    case 2: return Evaluation.Page.Protocol;
                    case 4: return Evaluation.Page.LimitViolations;
                    default:
                        if (GetTableAndChartFlag(TableAndChartFlag.ShowTable) && GetTableAndChartFlag(TableAndChartFlag.ShowGraphic)) return Evaluation.Page.TableAndGraphic;
                        else if (GetTableAndChartFlag(TableAndChartFlag.ShowTable)) return Evaluation.Page.Table;
                        else if (GetTableAndChartFlag(TableAndChartFlag.ShowGraphic)) return Evaluation.Page.Graphic;
                        else return Evaluation.Page.Table;
                }
            }
            set {
                // Table, Graphic and TableAndGraphic write 0 to byte 442 and set both show flags.
                // Protocol and LimitViolations change only byte 442, so the show flags still hold
                // the earlier table or graphic choice.
                switch (value)
                {
                    case Evaluation.Page.Table:
                        Data[442] = 0;
                        SetTableAndChartFlag(TableAndChartFlag.ShowTable, true);
                        SetTableAndChartFlag(TableAndChartFlag.ShowGraphic, false);
                        break;

                    case Evaluation.Page.Graphic:
                        Data[442] = 0;
                        SetTableAndChartFlag(TableAndChartFlag.ShowTable, false);
                        SetTableAndChartFlag(TableAndChartFlag.ShowGraphic, true);
                        break;

                    case Evaluation.Page.TableAndGraphic:
                        Data[442] = 0;
                        SetTableAndChartFlag(TableAndChartFlag.ShowTable, true);
                        SetTableAndChartFlag(TableAndChartFlag.ShowGraphic, true);
                        break;

                    case Evaluation.Page.Protocol:
                        Data[442] = 2;
                        break;

                    case Evaluation.Page.LimitViolations:
                        Data[442] = 4;
                        break;

                    // Any page value not listed is stored the same way as Table.
                    default:
                        Data[442] = 0;
                        SetTableAndChartFlag(TableAndChartFlag.ShowTable, true);
                        SetTableAndChartFlag(TableAndChartFlag.ShowGraphic, false);
                        break;
                }
            }
        }
        /// <summary>
        /// Diagrammposition
        /// </summary>
        public ChartPosition ChartPosition
        {
            get
            {
                // Only the bits under the ChartPosition mask are compared: None is Top,
                // ChartBottom is Bottom, ChartLeft is Left and the whole mask is Right. Any other
                // combination reads as Auto.
                switch (TableAndChartFlags & TableAndChartFlag.ChartPosition)
                {
                    case TableAndChartFlag.None: return ChartPosition.Top;
                    case TableAndChartFlag.ChartBottom: return ChartPosition.Bottom;
                    case TableAndChartFlag.ChartLeft: return ChartPosition.Left;
                    case TableAndChartFlag.ChartPosition: return ChartPosition.Right;
                    default: return ChartPosition.Auto;
                }
            }
            set
            {
                // The position bits are cleared first so that the new position replaces the old
                // one instead of combining with it. Right sets the whole mask, and Auto has no
                // case, so its bits stay cleared.
                SetTableAndChartFlag(TableAndChartFlag.ChartPosition, false);
                switch (value)
                {
                    case ChartPosition.Left: SetTableAndChartFlag(TableAndChartFlag.ChartLeft, true); break;
                    case ChartPosition.Right: SetTableAndChartFlag(TableAndChartFlag.ChartPosition, true); break;
                    case ChartPosition.Top: SetTableAndChartFlag(TableAndChartFlag.None, true); break;
                    case ChartPosition.Bottom: SetTableAndChartFlag(TableAndChartFlag.ChartBottom, true); break;
                }
            }
        }
        /// <summary>
        /// Optionen
        /// </summary>
        public EvaluationShowFlag ShowFlags
        {
            // The show flags are a two-byte value at 440 and 441, just before the page byte at
            // 442.
            get { return (EvaluationShowFlag)GetUInt16(440); }
            set { SetUInt16(440, (ushort)value); }
        }
        /// <summary>
        /// Info-Flag lesen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <returns>true = gesetzt</returns>
        public bool GetShowFlag(EvaluationShowFlag flag)
        {
            // Like the table flags, this returns true when any bit of flag is set; SetShowFlag
            // clears through a ushort complement, so the remaining bits stay unchanged.
            return (ShowFlags & flag) > 0;
        }
        /// <summary>
        /// Info-Flag setzen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <param name="value">true = setzen</param>
        public void SetShowFlag(EvaluationShowFlag flag, bool value)
        {
            if (value) ShowFlags |= flag;
            else ShowFlags = (EvaluationShowFlag)((ushort)ShowFlags & ~(ushort)flag);
        }
        /// <summary>
        /// Diagrammgröße
        /// </summary>
        public int ChartSize
        {
            // ChartSize and LegendWidth are four-byte integers at the unaligned offsets 443 and
            // 447.
            get { return GetInt32(443); }
            set { SetInt32(443, value); }
        }
        /// <summary>
        /// Legendenbreite
        /// </summary>
        public int LegendWidth
        {
            get { return GetInt32(447); }
            set { SetInt32(447, value); }
        }
        /// <summary>
        /// Bereichsmodus.
        /// </summary>
        public Evaluation.OnlineRangeMode OnlineRangeMode
        {
            // The mode is stored as an integer at 485: 1 is ValueCount and any other stored value
            // reads as Timeline. The setter writes 0 for every mode other than ValueCount.
            get { int Value = GetInt32(485); if (Value == 1) return Evaluation.OnlineRangeMode.ValueCount; else return Evaluation.OnlineRangeMode.Timeline; }
            set { SetInt32(485, value == Evaluation.OnlineRangeMode.ValueCount ? 1 : 0); }
        }
        /// <summary>
        /// Wertebereich
        /// </summary>
        public int OnlineValueSpan
        {
            get { return GetInt32(489); }
            set { SetInt32(489, value); }
        }
        /// <summary>
        /// Online Intervall.
        /// </summary>
        public Interval OnlineInterval
        {
            // The online interval takes only four bytes at 493 to 496: Ticks is cast to int on
            // write and widened again on read. OnlineTimeSpan follows with eight bytes at 497 to
            // 504.
            get { return new Interval(GetInt32(493)); }
            set { SetInt32(493, (int)value.Ticks); }
        }
        /// <summary>
        /// Online Zeitbereich.
        /// </summary>
        public S104 OnlineTimeSpan
        {
            get { return new S104(GetInt64(497)); }
            set { SetInt64(497, value.Ticks); }
        }
        /// <summary>
        /// Achsen-Breite
        /// </summary>
        /// <param name="axis">Y achse</param>
        /// <returns>Breite oder -1</returns>
        public int GetAxisWidth(DisplayYAxis axis)
        {
            // Each of the four single axes has its own four-byte width at 541, 545, 549 or 553.
            // None, a combination of axes or any other value returns -1.
            switch(axis)
            {
                case DisplayYAxis.Left: return GetInt32(541);
                case DisplayYAxis.Right: return GetInt32(545);
                case DisplayYAxis.Left2: return GetInt32(549);
                case DisplayYAxis.Right2: return GetInt32(553);
                default: return -1;
            }
        }
        /// <summary>
        /// Achsen-Breite
        /// </summary>
        /// <param name="axis">Y achse</param>
        /// <param name="width">Breite</param>
        public void SetAxisWidth(DisplayYAxis axis, int width)
        {
            // Any value other than the four single axes matches no case, so nothing is written.
            switch (axis)
            {
                case DisplayYAxis.Left: SetInt32(541, width); break;
                case DisplayYAxis.Right: SetInt32(545, width); break;
                case DisplayYAxis.Left2: SetInt32(549, width); break;
                case DisplayYAxis.Right2: SetInt32(553, width); break;
            }
        }
    }
}
