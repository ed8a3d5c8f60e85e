/*
 * Maps one channel record of 0xE00 bytes, held in the DeviceStruct buffer, to and from an
 * Evaluation.Channels.Channel. Each property reads or writes fixed offsets: Unicode and ANSI
 * texts, flag bytes, integers, doubles and two embedded 0x100-byte blocks (device parameters and
 * evaluation settings). A length-prefixed options block is used for data version 4. ConvertTo
 * builds or refills a logger channel from the buffer, and ConvertFrom writes such a channel back
 * into it. The sub-block properties copy bytes in and out, so an edited block only reaches this
 * record once it is assigned back.
 */
using System;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Kanal in NORDELIX-Gerät
    /// </summary>
    public class Channel : DeviceStruct
    {
        /// <summary>
        /// Neues Kanalobjekt anlegen
        /// </summary>
        public Channel() : base(0xE00)
        {
        }

        /// <summary>
        /// Kanalname (immer der Originalname)
        /// </summary>
        public string Name
        {
            // The offsets line up if lengths count two-byte characters: 0x40 characters fill
            // 0x00–0x7F, so Einheit1 starts at 0x80, and its 0xC characters end at 0x97, where
            // Einheit2 begins.
            get { return GetUnicodeText(0, 0x40); }
            set { SetUnicodeText(0, 0x40, value, false); }
        }

        /// <summary>
        /// Einheit 1
        /// </summary>
        public string Einheit1
        {
            get { return GetUnicodeText(0x80, 0xC); }
            set { SetUnicodeText(0x80, 0xC, value, false); }
        }

        /// <summary>
        /// Einheit 2
        /// </summary>
        public string Einheit2
        {
            get { return GetUnicodeText(0x98, 0xC); }
            set { SetUnicodeText(0x98, 0xC, value, false); }
        }

        /// <summary>
        /// Kanalnummer. 0 = nicht belegt, 1-n = eingetragen
        /// </summary>
        public int Nummer
        {
            get { return GetInt32(0xB0); }
            set { SetInt32(0xB0, value); }
        }

        /// <summary>
        /// Kanal aktiv
        /// </summary>
        public bool Aktiv
        {
            // Any nonzero byte reads as true, and the setter always writes exactly 0x01 or 0x00;
            // the other flag bytes at 0xB5 and 0xB7 follow the same rule.
            get { return Data[0xB4] > 0; }
            set { Data[0xB4] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Kanal sichtbar
        /// </summary>
        public bool Sichtbar
        {
            get { return Data[0xB5] > 0; }
            set { Data[0xB5] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Sensortyp. TSensorTyp-Enumerationstypenkonstante.
        /// </summary>
        public SensorType Sensortyp
        {
            // The raw byte is cast without checking, so a byte with no matching SensorType member
            // comes back as an unnamed enum value.
            get { return (SensorType)Data[0xB6]; }
            set { Data[0xB6] = (byte)value; }
        }

        /// <summary>
        /// Kanal ist auswertbar
        /// </summary>
        public bool Auswertbar
        {
            get { return Data[0xB7] > 0; }
            set { Data[0xB7] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Kanal-Ursprung. FALSE=Gerät, TRUE=Berechnet.
        /// </summary>
        public Evaluation.Origin Ursprung
        {
            // Any nonzero byte means Calculated; the setter writes 0 only for Device and 1 for
            // every other Origin value.
            get { return Data[0xB8] != 0x00 ? Evaluation.Origin.Calculated : Evaluation.Origin.Device; }
            set { Data[0xB8] = (byte)((value == Evaluation.Origin.Device) ? 0x00 : 0x01); }
        }

        /// <summary>
        /// Geräteklasse  TDeviceClass-Enumerationstypenkonstante.
        /// </summary>
        public  DeviceClass Klasse
        {
            get { return (DeviceClass)Data[0xB9]; }
            set { Data[0xB9] = (byte)value; }
        }

        /// <summary>
        /// Seriennummer
        /// </summary>
        public string Seriennummer
        {
            get { return GetAnsiText(0xC0, 8); }
            set { SetAnsiText(0xC0, 8, value); }
        }

        /// <summary>
        /// Kanalparameter
        /// </summary>
        public ChannelParameterData Parameter
        {
            // Returns a fresh ChannelParameterData filled from bytes 0xD0–0x1CF; changing the
            // returned object does not touch this record until it is assigned back through the
            // setter.
            get { var r = new ChannelParameterData(); System.Array.Copy(Data, 0xD0, r.Data, 0, 0x100); return r; }
            set { System.Array.Copy(value.Data, 0, Data, 0xD0, 0x100); }
        }

        /// <summary>
        /// Typ der Berechnungsmöglichkeit (falls z=7, wird Hilfswert1 benutzt, falls c=8, wird auch Hilfswert2 benutzt).
        /// </summary>
        public byte Berechnungstyp
        {
            // Berechnungstyp, Konstantenttyp, the constant fields and Formula lie inside the same
            // 0xD0–0x1CF region as Parameter: that region is read as device parameters for device
            // channels and as calculation data for calculated ones.
            get { return Data[0xD0]; }
            set { Data[0xD0] = value; }
        }

        /// <summary>
        /// Typ der Konstante.
        /// </summary>
        public byte Konstantenttyp
        {
            get { return Data[0xD1]; }
            set { Data[0xD1] = value; }
        }

        /// <summary>
        /// Gebrochener Teil der Konstante.
        /// </summary>
        public double Dezimalkonstante
        {
            // The double at 0xD8 and the two Int32 values at 0xE0 and 0xE4 all fall inside the
            // Parameter region described above.
            get { return GetDouble(0xD8); }
            set { SetDouble(0xD8, value); }
        }

        /// <summary>
        /// Zähler der Konstante.
        /// </summary>
        public int Konstantenzaehler
        {
            get { return GetInt32(0xE0); }
            set { SetInt32(0xE0, value); }
        }

        /// <summary>
        /// Nenner der Konstante.
        /// </summary>
        public int Konstantennenner
        {
            get { return GetInt32(0xE4); }
            set { SetInt32(0xE4, value); }
        }

        /// <summary>
        /// Formelstring für nachgerechneten Kanal.
        /// </summary>
        public string Formula
        {
            // If the length counts bytes, the 0xE8-byte formula field runs from 0xE8 to 0x1CF and
            // ends where the evaluation block starts.
            get { return GetAnsiText(0xE8, 0xE8); }
            set { SetAnsiText(0xE8, 0xE8, value); }
        }

        /// <summary>
        /// Kanalauswertung
        /// </summary>
        public ChannelEvaluationData Auswertung
        {
            // Copies the evaluation block at 0x1D0–0x2CF; as with Parameter, edits need a set to
            // reach this record.
            get { var r = new ChannelEvaluationData(); System.Array.Copy(Data, 0x1D0, r.Data, 0, 0x100); return r; }
            set { System.Array.Copy(value.Data, 0, Data, 0x1D0, 0x100); }
        }

        /// <summary>
        /// Alte Alarmoptionen (ab NORDELIX-Version 4 durch NORDELIX4_Options-Block ersetzt)
        /// </summary>
        public uint AlteAlarmoptionen
        {
            get { return GetUInt32(0x2D0); }
            set { SetUInt32(0x2D0, value); }
        }

        /// <summary>
        /// Größe des NORDELIX4_Options Block.
        /// </summary>
        public ushort NORDELIX4_Size
        {
            // This 16-bit length at 0x2D4 is followed directly by the option bytes at 0x2D6.
            get { return GetUInt16(0x2D4); }
            set { SetUInt16(0x2D4, value); }
        }

        /// <summary>
        /// Alarmoptionen im NORDELIX4-Format
        /// </summary>
        /// <remarks>
        /// Wird im NORDELIX-Controller noch nicht verwendet
        /// </remarks>
        public Sys.DataStruct NORDELIX4_Options
        {
            // The stored size is clamped to 0..570 before copying, so a stored size of 1000 yields
            // a 570-byte struct, and the copy never runs past 0x2D6 + 570 = 0x510.
            get {var s = (ushort)Sys.Core.RangeInt(NORDELIX4_Size, 0, 570); var ds = new Sys.DataStruct(s); System.Array.Copy(Data, (0x2D4 + 2), ds.Data, 0, s); return ds; }
            // The setter stores the clamped size and copies that many bytes, so a struct larger
            // than 570 bytes is cut off at 570.
            set { ushort s = (ushort)Sys.Core.RangeInt(value.Size, 0, 570); SetUInt16(0x2D4, s); System.Array.Copy(value.Data, 0, Data, (0x2D4 + 2), s); }
        }

        /// <summary>
        /// Aktuelle Messwert, aktualisiert nicht von selber
        /// </summary>
        public double AktuellerWert
        {
           // 3448 is 0xD78, the same offset the setter writes.
           get { return GetDouble(3448); }
            set { SetDouble(0xD78, value); }
        }


        /// <summary>
        /// Convert from logger channel to NORDELIX3 channel
        /// </summary>
        /// <param name="pwbversion"></param>
        /// <param name="channel">Channel, load into if provided (updates channel to NULL params), create new if null</param>
        /// <returns></returns>
        public Evaluation.Channels.Channel ConvertTo(int pwbversion, Evaluation.Channels.Channel channel)
        {
            // With a null argument a new channel is created; otherwise the given channel is filled
            // in place and returned.
            if (channel == null)
                channel = new Evaluation.Channels.Channel();

            // The device info is edited in a local and assigned back to channel.Device after each
            // round of edits; the else branch reads it again before making its own changes.
            var chnInfo = channel.Device;
            // The evaluation block is copied once and used by both branches and by the shared
            // tail.
            var ev = Auswertung;

            // data for all channels

            channel.ID.Number = Nummer;
            channel.ID.Origin = Ursprung;

            chnInfo.Name = Name;
            chnInfo.Unit1 = Einheit1;
            chnInfo.Unit2 = Einheit2;
            chnInfo.SensorSerialNumber = Seriennummer;
            channel.Device = chnInfo;

            // The general name stays empty when the evaluation name equals the device name
            // ignoring case, e.g. "Temp" against "TEMP" gives "".
            channel.General.Name = string.Compare(Name, ev.Name, StringComparison.OrdinalIgnoreCase) == 0 ? "" : ev.Name;
            // A formula is taken only for calculated channels; device channels get an empty
            // string.
            channel.General.Formula = (channel.ID.Origin == Evaluation.Origin.Device ? "" : Formula);

            channel.MeasVal.Unit = Einheit1;

            // For data version 4 only the packed options are loaded; number, sensor type, ranges,
            // axis states, colours and alert flags are set only in the other branch, while info
            // and auxiliary values are set in both.
            if (pwbversion == 4)
            {
                //// load the datastruct from NORDELIX4
                channel.PackedOptions = NORDELIX4_Options;
            }
            else
            {
                // extract device channel data

                chnInfo = channel.Device;

                chnInfo.Number = Nummer;
                chnInfo.SensorType = Sensortyp;
                chnInfo.Active = Aktiv;
                chnInfo.IsVisibleForCustomer = Sichtbar;

                // convert device data in this channel

                if (Ursprung == Evaluation.Origin.Device)
                {
                    // The measuring and display ranges come only from the parameter block of
                    // device channels; calculated channels keep whatever ranges the target channel
                    // already had.
                    var p = Parameter;

                    chnInfo.MeasRange.Start = p.MBA;
                    chnInfo.MeasRange.End = p.MBE;
                    chnInfo.MeasRange.Digits = p.KommasMB;
                    chnInfo.DisplayRange.Start = p.ABA;
                    chnInfo.DisplayRange.End = p.ABE;
                    chnInfo.DisplayRange.Digits = p.KommasAB;
                    // Flow, Status and Counter map one to one; every other sensor type becomes
                    // Analog.
                    switch (Sensortyp)
                    {
                        case SensorType.Flow: chnInfo.MeasValType = MeasValType.Flow; break;
                        case SensorType.Status: chnInfo.MeasValType = MeasValType.Status; break;
                        case SensorType.Counter: chnInfo.MeasValType = MeasValType.Counter; break;
                        default: chnInfo.MeasValType = MeasValType.Analog; break;
                    }
                    chnInfo.SetToZeroAllowed = p.NullsetzenErlaubt;
                    // NummerImGeraet counts from 1 and DevIndex from 0, so device number 3 gives
                    // index 2, and a stored 0 gives -1.
                    chnInfo.DevIndex = p.NummerImGeraet - 1;
                }

                // convert evaluation data for this channel

                channel.Device = chnInfo;

                // The digit count comes from the evaluation block, not from the parameter block's
                // KommasMB or KommasAB.
                channel.MeasVal.Digits = ev.Kommas;
                channel.MeasVal.RangeMode = Evaluation.Channels.RangeMode.Display;

                //Show data only for active and visible channels
                //vgl. TFormMain.ChannelsToChannelsPropertiesBlock, Auswertbar darf nur bei aktiven und sichtbaren Kanälen aktiv sein
                channel.Table.ShowState = Auswertbar;
                channel.Table.ColWidth = ev.Spaltenbreite;

                // Each of the four axes gets Auswertbar as its show state, while the draw state
                // comes from that axis's own Gezeichnet flag.
                channel.SetShowState(Evaluation.DisplayYAxis.Left, Auswertbar);
                channel.SetDrawState(Evaluation.DisplayYAxis.Left, ev.GezeichnetL1);
                channel.SetShowState(Evaluation.DisplayYAxis.Left2, Auswertbar);
                channel.SetDrawState(Evaluation.DisplayYAxis.Left2, ev.GezeichnetL2);
                channel.SetShowState(Evaluation.DisplayYAxis.Right, Auswertbar);
                channel.SetDrawState(Evaluation.DisplayYAxis.Right, ev.GezeichnetR1);
                channel.SetShowState(Evaluation.DisplayYAxis.Right2, Auswertbar);
                channel.SetDrawState(Evaluation.DisplayYAxis.Right2, ev.GezeichnetR2);

                channel.Graphic.Color = Sys.Core.DelphiColorToColor(ev.Farbe);

                // Online takes over the Graphic show and draw states as they stand after the axis
                // calls above.
                channel.Online.ShowState = channel.Graphic.ShowState;
                channel.Online.DrawState = channel.Graphic.DrawState;

                // Bit 0x1000 marks chart highlighting and bit 0x2000 table highlighting, so a
                // value of 0x3000 sets both; ConvertFrom writes the same bits.
                channel.AlertValues.HighlightInChart = (ev.Alarmoptionen & 0x1000) != 0;
                channel.AlertValues.HighlightInTable = (ev.Alarmoptionen & 0x2000) != 0;
                channel.AlertValues.Color = Sys.Core.DelphiColorToColor(ev.Alarmfarbe);
            }

            channel.ValidateFormat();

            //Read data for all channels

            channel.InfoValues.Minimum = ev.Minimalwert;
            channel.InfoValues.Maximum = ev.Maximalwert;
            channel.InfoValues.Medium = ev.Medialwert;

            // The option bytes are cast straight to the enum, so any byte value passes through
            // unchecked.
            channel.AuxiliaryValues[0].Value = ev.Hilfswert1;
            channel.AuxiliaryValues[0].Options = (Evaluation.Channels.AuxiliaryValueOptions)ev.Hilfswertoptionen1;
            channel.AuxiliaryValues[1].Value = ev.Hilfswert2;
            channel.AuxiliaryValues[1].Options = (Evaluation.Channels.AuxiliaryValueOptions)ev.Hilfswertoptionen2;

            return channel;
        }

        /// <summary>
        /// Create Common logger channel from NORDELIX3 channel
        /// </summary> 
        /// <param name="channel">Channel, reset if null</param>
        /// <returns></returns>
        public void ConvertFrom(Logger logger, Evaluation.Channels.Channel channel)
        {
            // A null channel clears the whole record and stamps only the logger's device class,
            // leaving an empty slot.
            if (channel == null)
            {
                Reset();
                Klasse = logger.DevClass;
                return;
            }

            var chnInfo = channel.Device;

            Name = chnInfo.Name;
            Einheit1 = chnInfo.Unit1;
            Einheit2 = chnInfo.Unit2;

            // The number is taken from channel.ID and not from the device info, which ConvertTo
            // fills separately.
            Nummer = channel.ID.Number;
            Sensortyp = chnInfo.SensorType;
            Aktiv = chnInfo.Active;
            Sichtbar = chnInfo.IsVisibleForCustomer;
            // Auswertbar is derived and not copied: an active but hidden channel gets false.
            Auswertbar = chnInfo.Active && chnInfo.IsVisibleForCustomer;
            Seriennummer = chnInfo.SensorSerialNumber;

            if (channel.ID.Origin == Evaluation.Origin.Device)
            {
                // The logger's device fills a fresh ChannelParameterData from the device info;
                // that constructor presets OffsetImGeraet to -1.
                Parameter = logger.Device.FillTemplate(chnInfo, new ChannelParameterData());
            }
            else
            {
                // Calculated channels get calculation type 7 and constant type 0 and have their
                // formula written into the region Parameter would occupy.
                Berechnungstyp = 7;
                Konstantenttyp = 0;
                Formula = channel.General.Formula;
            }

            // The current value is stored as NaN and is never taken from the source channel.
            AktuellerWert = double.NaN;

            // Min and max are flagged unknown only for calculated channels; the column width is
            // rounded with Math.Round's default to-even rule, so 2.5 becomes 2.
            var ev = new ChannelEvaluationData()
            {
                Name = channel.Name,
                UnbekanntesMax = (channel.ID.Origin != Evaluation.Origin.Device),
                UnbekanntesMin = (channel.ID.Origin != Evaluation.Origin.Device),
                GezeichnetL1 = channel.GetDrawState(Evaluation.DisplayYAxis.Left),
                GezeichnetL2 = channel.GetDrawState(Evaluation.DisplayYAxis.Left2),
                GezeichnetR1 = channel.GetDrawState(Evaluation.DisplayYAxis.Right),
                GezeichnetR2 = channel.GetDrawState(Evaluation.DisplayYAxis.Right2),
                IstDifferenz = false,
                IstDummy = false,
                WBA = channel.Device.DisplayRange.Start,
                WBE = channel.Device.DisplayRange.End,
                Minimalwert = channel.InfoValues.Minimum,
                Maximalwert = channel.InfoValues.Maximum,
                Medialwert = channel.InfoValues.Medium,
                Deltawert = double.NaN,
                Spaltenbreite = (int)Math.Round(channel.Table.ColWidth),
                Farbe = Sys.Core.ColorToDelhiColor(channel.Graphic.Color),
                Kommas = channel.Digits,
                Hilfswert1 = channel.AuxiliaryValues[0].Value,
                Hilfswertoptionen1 = (byte)channel.AuxiliaryValues[0].Options,
                Hilfswert2 = channel.AuxiliaryValues[1].Value,
                Hilfswertoptionen2 = (byte)channel.AuxiliaryValues[1].Options,
                Momentanknopf = -1,
                Glaettung = 0,
                Infomodus = 0,
                Alarmoptionen = 0,
                Alarmfarbe = Sys.Core.ColorToDelhiColor(channel.AlertValues.Color),
                Alarmzeit = 0
            };

            // Alarmoptionen starts at 0 in the initializer, so only these two highlight bits can
            // end up set.
            if (channel.AlertValues.HighlightInChart) ev.Alarmoptionen |= 0x1000;
            if (channel.AlertValues.HighlightInTable) ev.Alarmoptionen |= 0x2000;

            switch (channel.Device.MeasValType)
            {
                case MeasValType.Counter: //IsPulseMeasurement
                    ev.Wertdarstellung = 1;
                    // Counter channels get a fixed nine-digit zero-padded pattern: 1 digit gives
                    // "00000000.0", and 0 or more than 3 digits fall back to "000000000".
                    switch (channel.Digits)
                    {
                        case 1: ev.Wertformatstring = "00000000.0"; break;
                        case 2: ev.Wertformatstring = "0000000.00"; break;
                        case 3: ev.Wertformatstring = "000000.000"; break;
                        default: ev.Wertformatstring = "000000000"; break;
                    }
                    break;

                case MeasValType.Status: //IsStatusMeasurement
                    ev.Wertdarstellung = 2;
                    ev.Wertformatstring = "";
                    break;

                default:
                    ev.Wertdarstellung = 0;
                    // Other channel types get a printf-style pattern, e.g. 2 digits gives "%.2f".
                    ev.Wertformatstring = "%."+channel.Digits+"f";
                    break;
            }

            // The finished evaluation block is copied into 0x1D0–0x2CF only here, so setting
            // fields on ev after this line would not change the record.
            Auswertung = ev;

            AlteAlarmoptionen = 0;
            // The packed options are written through the setter, which also stores their clamped
            // size at 0x2D4.
            NORDELIX4_Options = channel.PackedOptions;

            //Gerätereferenz einsetzen, weil sonst beim Kommunizieren Gefahr besteht, 
            //dass nicht eingetragene Geräte noch als ESC- oder Systeminterne gepflegt werden.
            //Da Kommunikation bei den Funktionen immer mit der Geräteklasse geführt wird auch nur die Klasse des Cpntrollers zu tragen
            Klasse = logger.DevClass;
        }
    }
}
