/*
 * Models one pipe section: its dimensions, laying type, volume and up to five ground temperature
 * readings. All of these are kept in the arrays and option bits of the shared Data record from the
 * base class. Typed properties map fixed slots of Data.Abmessung, Data.Werte and Data.Optionen,
 * and every other method reads and writes through them. ConvertFrom and ConvertTo copy these
 * values to and from two record layouts. ValidiereDaten and BerechneVolumen keep the derived
 * volume in step with the dimensions unless manual volume entry is set. ParamFunc exposes each
 * value as an editable parameter entry and, after edits, recalculates the volume and notifies the
 * attached Protokoll.
 */
using System;
using NORDELIX.DL;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;
using NORDELIX.DP;
using NORDELIX.Params;
using NORDELIX.DORREVAN.Base;
using NORDELIX.Sys;

namespace NORDELIX.DORREVAN.G469
{
    public class Section : NORDELIX.DORREVAN.Pipe.Section
    {
        /// <summary>
        /// Page whose entries decide the visibility of the five temperature categories, sensor
        /// choices and start/end values in ParamFunc; all other entries check Page instead.
        /// </summary>
        public ParamPage Erdtemperaturseite;
        //
        public Protocol Protokoll = null;

        public Section(NORDELIX.DORREVAN.Pipe.Data data) : base(data) { }

        /// <summary>
        /// True if any bit of flag is set in Data.Optionen; for a single-bit flag this is simply
        /// that bit's state.
        /// </summary>
        bool GetOption(PipeOption flag) => ((uint) Data.Optionen & (uint) flag) > 0;
        /// <summary>
        /// Sets or clears the flag's bits in Data.Optionen and writes the result back as a 16-bit
        /// value, leaving all other option bits untouched.
        /// </summary>
        void SetOption(PipeOption flag, bool value)
        {
            var options = (PipeOption) Data.Optionen;
            if (value) options |= flag;
            else options &= ~flag;
            Data.Optionen = (ushort) options;
        }

        /// <summary>
        /// Abmessung slots: 0 is length in metres, 1 is outer diameter in millimetres, 2 is wall
        /// thickness in millimetres, 3 is nominal width. The units are the ones the matching
        /// ParamFunc entries display.
        /// </summary>
        public override double Laenge { get => Data.Abmessung[0]; set => Data.Abmessung[0] = value; }
        public double Aussendurchmesser { get => Data.Abmessung[1]; set => Data.Abmessung[1] = value; }
        public double Wanddicke { get => Data.Abmessung[2]; set => Data.Abmessung[2] = value; }
        public double Nennweite { get => Data.Abmessung[3]; set => Data.Abmessung[3] = value; }
        /// <summary>
        /// Werte[0] belongs to the section itself. Werte[1] to Werte[5] hold the five ground
        /// temperature readings addressed in ParamFunc and averaged by
        /// BerechneMittlereErdtemperatur.
        /// </summary>
        public int Temperatursensor { get => Data.Werte[0].Index; set => Data.Werte[0].Index = value; }
        public double Temperaturstartwert { get => Data.Werte[0].Wert1; set => Data.Werte[0].Wert1 = value; }
        public double Temperaturendwert { get => Data.Werte[0].Wert2; set => Data.Werte[0].Wert2 = value; }
        /// <summary>
        /// Laying type held in the two lowest option bits and read back as 0 to 3, matching the
        /// Verlegearten constants.
        /// </summary>
        public int Verlegeart
        {
            get => Data.Optionen & 0x3;
            set
            {
                var options = (PipeOption) Data.Optionen;
                // 0xFFFC clears the two low bits first, so a previous type cannot stay combined
                // with the new one. Values other than 1 to 3, including 0, leave both bits clear
                // and read back as 0. The getter returns only those two bits, so a set value reads
                // back only if its flag lies within them.
                options &= (PipeOption) 0xFFFC;
                switch (value)
                {
                    case 1: options |= PipeOption.eingesandet; break;
                    case 2: options |= PipeOption.freiliegend; break;
                    case 3: options |= PipeOption.Verlegeart; break;
                }
                Data.Optionen = (ushort) options;
            }
        }
        /// <summary>
        /// When set, the stored volume stands as entered. ValidiereDaten,
        /// ConvertFrom(ProtocolSectionData) and the geometry entries in ParamFunc then skip
        /// BerechneVolumen.
        /// </summary>
        public bool ManuelleVolumeneingabe { get => GetOption(PipeOption.ManuellesVolumen); set => SetOption(PipeOption.ManuellesVolumen, value); }

        public override void ValidiereDaten()
        {
            // The surface is recalculated every time, but the volume only in automatic mode, so a
            // manually entered volume survives validation.
            BerechneOberflaeche();
            if (!ManuelleVolumeneingabe) BerechneVolumen();
        }

        /// <summary>
        /// Option bits of the record: 0x80 for Benutzt, 0x100 for manual volume, and the two low
        /// bits for laying type. The record stores nominal width in Wert3 and wall thickness in
        /// Wert4, the reverse of the Abmessung order. The volume is taken as stored even in
        /// automatic mode, and no surface is read.
        /// </summary>
        public override void ConvertFrom(SectionRLBK4 pipe)
        {
            Benutzt = (pipe.Optionen & 0x80) > 0;
            ManuelleVolumeneingabe = (pipe.Optionen & 0x100) > 0;
            Verlegeart = pipe.Optionen & 0x3;
            Laenge = Core.LongwordToDouble(pipe.Wert1);
            Aussendurchmesser = Core.LongwordToDouble(pipe.Wert2);
            Nennweite = Core.LongwordToDouble(pipe.Wert3);
            Wanddicke = Core.LongwordToDouble(pipe.Wert4);
            Volumen = Core.LongwordToDouble(pipe.Wert5);
        }

        public override void ConvertTo(SectionRLBK4 pipe)
        {
            // Options are rebuilt from zero, so any other bits already in pipe.Optionen are
            // dropped. Laying types 1 to 3 are written unchanged and anything else as 0.
            switch (Verlegeart)
            {
                case 1: pipe.Optionen = 0x01; break;
                case 2: pipe.Optionen = 0x02; break;
                case 3: pipe.Optionen = 0x03; break;
                default: pipe.Optionen = 0x00; break;
            }
            if (Benutzt) pipe.Optionen |= 0x80;
            if (ManuelleVolumeneingabe) pipe.Optionen |= 0x100;
            pipe.Wert1 = Core.DoubleToLongword(Laenge);
            pipe.Wert2 = Core.DoubleToLongword(Aussendurchmesser);
            pipe.Wert3 = Core.DoubleToLongword(Nennweite);
            pipe.Wert4 = Core.DoubleToLongword(Wanddicke);
            pipe.Wert5 = Core.DoubleToLongword(Volumen);
        }

        /// <summary>
        /// The surface is copied as stored. The volume is copied only for manual entry; otherwise
        /// it is recalculated from the dimensions, which must therefore be assigned before that
        /// call, as done above.
        /// </summary>
        public override void ConvertFrom(ProtocolSectionData pipe)
        {
            Benutzt = (pipe.Optionen & 0x80) > 0;
            ManuelleVolumeneingabe = (pipe.Optionen & 0x100) > 0;
            Verlegeart = pipe.Optionen & 0x3;
            Laenge = pipe.Laenge;
            Aussendurchmesser = pipe.Aussendurchmesser;
            Nennweite = pipe.Nennweite;
            Wanddicke = pipe.Wanddicke;
            Oberflaeche = pipe.Oberflaeche;
            if (ManuelleVolumeneingabe) Volumen = pipe.Volumen;
            else BerechneVolumen();
        }

        public override void ConvertTo(ProtocolSectionData pipe)
        {
            // Fixed values are written for Art and Schachttyp regardless of the section's data.
            pipe.Art = 3;
            pipe.Schachttyp = 1; // entfällt
            switch (Verlegeart)
            {
                case 1: pipe.Optionen = 0x01; break;
                case 2: pipe.Optionen = 0x02; break;
                case 3: pipe.Optionen = 0x03; break;
                default: pipe.Optionen = 0x00; break;
            }
            // Same bit layout as ConvertFrom, so a round trip keeps Benutzt, manual volume and
            // laying type.
            if (Benutzt) pipe.Optionen |= 0x80;
            if (ManuelleVolumeneingabe) pipe.Optionen |= 0x100;
            pipe.Laenge = Laenge;
            pipe.Aussendurchmesser = Aussendurchmesser;
            pipe.Nennweite = Nennweite;
            pipe.Wanddicke = Wanddicke;
            pipe.Oberflaeche = Oberflaeche;
            pipe.Volumen = Volumen;
        }

        /// <summary>
        /// Averages the valid readings of Werte[1] to Werte[5], using Wert1 for Start and Wert2 for
        /// End. Any other timestep reads nothing, and with no valid reading the result stays NaN.
        /// Example: Start readings 10, invalid, 12, 11, invalid give count 3, sum 33 and mean 11. A
        /// negative digits value, the default, leaves the mean unrounded.
        /// </summary>
        public double BerechneMittlereErdtemperatur(TestTimeStep timestep, int digits = -1)
        {
            var temperature = double.NaN;
            int count = 0;
            for (int i = 1; i <= 5; ++i)
            {
                var sensorTemp = double.NaN;
                switch (timestep)
                {
                    case TestTimeStep.Start: sensorTemp = Data.Werte[i].Wert1; break;
                    case TestTimeStep.End: sensorTemp = Data.Werte[i].Wert2; break;
                }
                if (sensorTemp.IsValid())
                {
                    ++count;
                    // Validate(0) on the running sum lets the first valid reading start from the
                    // NaN initial value.
                    temperature = temperature.Validate(0) + sensorTemp;
                }
            }
            if (temperature.IsValid() && count > 0)
            {
                temperature /= count;
                if (digits >= 0) temperature = Math.Round(temperature, digits);
            }
            return temperature;
        }

        /// <summary>
        /// Interior volume in cubic metres, computed as π·d²/4·l. The inner diameter d is the outer
        /// diameter minus twice the wall thickness, floored at 0 and converted from millimetres to
        /// metres. A length or diameter failing IsPositiveFloat counts as 0 and yields volume 0; a
        /// wall thickness failing it is ignored. Example: l = 100 m, outer 110 mm and wall 10 mm
        /// give d = 0.09 m and about 0.636 m³. The result is also stored in Volumen.
        /// </summary>
        public override double BerechneVolumen()
        {
            // Preset to NaN so the property holds NaN if the calculation throws.
            Volumen = double.NaN;
            try
            {
                var l = Laenge.IsPositiveFloat(true) ? Laenge : 0;
                var d = Aussendurchmesser.IsPositiveFloat(true) ? Aussendurchmesser : 0;
                if (Wanddicke.IsPositiveFloat(true)) d = Math.Max(0, d - 2 * Wanddicke);
                d /= 1000;
                Volumen = Math.PI * d * d / 4 * l;
            }
            catch { }
            return Volumen;
        }

        /// <summary>
        /// Percentage this section contributes to the total volume vges. Returns 0 when the section
        /// is not Benutzt, when vges is not positive or is NaN (CompareTo ranks NaN below 0), or
        /// when its own volume is not positive. Example: 0.636 m³ of 2.544 m³ gives 25.
        /// </summary>
        public double BerechneVolumenanteil(double vges)
        {
            if (Benutzt && vges.CompareTo(0) > 0)
            {
                var v = Volumen;
                if (v.CompareTo(0) > 0)
                {
                    try { return Volumen / vges * 100; }
                    catch { }
                }
            }
            return 0;
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void ParamFunc(ParamArgs args)
        {
            // Each ID case answers the request named by args.Func: type, visibility, editability,
            // title, detail text, digits, unit, get, set or the consequence of an edit. Unknown
            // IDs and most unhandled requests go to the base class.
            switch (args.ID)
            {
                case ParamID.U_GID_Benutzt:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.State; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Get: args.StateVal = Benutzt; break;
                        case PFCT.Set: Benutzt = args.StateVal; break;
                        // Consequence runs after an edit; for this entry only the attached
                        // Protokoll is notified.
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(true); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Verlegeart:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Verlegeart); break;
                        case PFCT.Detail: args.TextVal = Verlegearten.Text(Verlegeart); break;
                        case PFCT.Options:
                            // Options are listed from Verfuellt to Sonstiges in order, so a list
                            // position equals the laying type value passed through Get and Set.
                            for (int i = Verlegearten.Verfuellt; i <= Verlegearten.Sonstiges; ++i)
                                args.Options.Add(Verlegearten.Text(i));
                            break;
                        case PFCT.Get: args.IntVal = Verlegeart; break;
                        case PFCT.Set: Verlegeart = args.IntVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Laenge:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Laenge); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = "m"; break;
                        case PFCT.Get: args.FloatVal = Laenge; break;
                        case PFCT.Set: Laenge = args.FloatVal; break;
                        case PFCT.Consequence:
                            // In automatic mode a length change recalculates the volume and
                            // refreshes its entry before the Protokoll is notified, so the
                            // notification sees the new volume.
                            if (!ManuelleVolumeneingabe)
                            {
                                BerechneVolumen();
                                UpdateEntry(ParamID.U_GID_Volumen);
                            }
                            Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Durchmesser:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Aussendurchmesser); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Get: args.FloatVal = Aussendurchmesser; break;
                        case PFCT.Set: Aussendurchmesser = args.FloatVal; break;
                        case PFCT.Consequence:
                            // Same recalculation as for the length, since the outer diameter feeds
                            // the inner diameter.
                            if (!ManuelleVolumeneingabe)
                            {
                                BerechneVolumen();
                                UpdateEntry(ParamID.U_GID_Volumen);
                            }
                            Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Wanddicke:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Wanddicke); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = 2; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Get: args.FloatVal = Wanddicke; break;
                        case PFCT.Set: Wanddicke = args.FloatVal; break;
                        case PFCT.Consequence:
                            // Same recalculation, since the wall thickness reduces the inner
                            // diameter.
                            if (!ManuelleVolumeneingabe)
                            {
                                BerechneVolumen();
                                UpdateEntry(ParamID.U_GID_Volumen);
                            }
                            Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Nennweite:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Nennweite); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = 0; break;
                        case PFCT.Unit: args.TextVal = ""; break;
                        case PFCT.Get: args.FloatVal = Nennweite; break;
                        case PFCT.Set: Nennweite = args.FloatVal; break;
                        // Nominal width does not enter BerechneVolumen, so nothing is recalculated
                        // and, unlike the other entries, false is passed.
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(false); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Volumen:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        // The volume can be typed in only in manual mode; otherwise it is derived.
                        case PFCT.Editable: args.StateVal = ManuelleVolumeneingabe; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Volumen); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Unit: args.TextVal = "m³"; break;
                        case PFCT.Get: args.FloatVal = Volumen; break;
                        case PFCT.Set: Volumen = args.FloatVal; break;
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(true); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Berechnet:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.State; break;
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Berechnet); break;
                        // Shows the inverse of ManuelleVolumeneingabe: checked means the volume is
                        // calculated.
                        case PFCT.Get: args.StateVal = !ManuelleVolumeneingabe; break;
                        case PFCT.Set: ManuelleVolumeneingabe = !args.StateVal; break;
                        case PFCT.Consequence:
                            // Switching to automatic recalculates at once. The volume entry is
                            // refreshed in both directions because its editability changes too.
                            if (!ManuelleVolumeneingabe) BerechneVolumen();
                            UpdateEntry(ParamID.U_GID_Volumen);
                            Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Temperatur:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; break;
                        // Shown only with an attached Protokoll whose IstAuswertung and
                        // IstPraezisionsverfahren are both true.
                        case PFCT.Visible: args.StateVal = Page.Contains(args.ID) && Protokoll?.IstAuswertung == true && Protokoll.IstPraezisionsverfahren; break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Temperatur); break;
                        case PFCT.Get: case PFCT.Detail:
                            // Both means are rounded to 4 digits and then formatted with 2, joined
                            // as start/end followed by °C. Get and Detail return the same text.
                            var tempStart = BerechneMittlereErdtemperatur(TestTimeStep.Start, 4);
                            var tempEnd = BerechneMittlereErdtemperatur(TestTimeStep.End, 4);
                            args.TextVal = Text.FloatToStr(tempStart, 2, "-") + "/" + Text.FloatToStr(tempEnd, 2, "-") + "°C";
                            break;
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(true); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Kategorie_Temperatur_1:
                case ParamID.U_GID_Kategorie_Temperatur_2:
                case ParamID.U_GID_Kategorie_Temperatur_3:
                case ParamID.U_GID_Kategorie_Temperatur_4:
                case ParamID.U_GID_Kategorie_Temperatur_5:
                    // Zero-based offset from the first category ID, which needs the five IDs to be
                    // consecutive; the title shows it plus one, 1 to 5.
                    var ti0 = args.ID - ParamID.U_GID_Kategorie_Temperatur_1;
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Category; break;
                        case PFCT.Visible: args.StateVal = Erdtemperaturseite.Contains(args.ID); break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Temperatur) + " " + (ti0 + 1); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Sensor_Temperatur_1:
                case ParamID.U_GID_Sensor_Temperatur_2:
                case ParamID.U_GID_Sensor_Temperatur_3:
                case ParamID.U_GID_Sensor_Temperatur_4:
                case ParamID.U_GID_Sensor_Temperatur_5:
                    // Adding 1 maps sensor 1 to Werte[1] up to sensor 5 to Werte[5], keeping
                    // Werte[0] for the section's own sensor properties.
                    var ti1 = args.ID - ParamID.U_GID_Sensor_Temperatur_1 + 1;
                    var w1 = Data.Werte[ti1];
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Visible: args.StateVal = Erdtemperaturseite.Contains(args.ID); break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Sensor); break;
                        case PFCT.Detail: args.TextVal = Protokoll.Device.Sensoren.TitleOfNumber(w1.Index); break;
                        case PFCT.Options: args.Options = Protokoll.Device.Sensoren.Titles; break;
                        // The stored value is a sensor number. Get converts it to a position in
                        // the Titles list, and Set converts the chosen position back.
                        case PFCT.Get: args.IntVal = Protokoll.Device.Sensoren.IndexOfNumber(w1.Index); break;
                        case PFCT.Set: w1.Index = Protokoll.Device.Sensoren.NumberOfIndex(args.IntVal); break;
                        case PFCT.Digits: case PFCT.Unit: break;
                        // A new sensor can change the editability, digits and unit of the start
                        // and end values. All ten entries are therefore refreshed after the
                        // section temperatures and Protokoll are updated.
                        case PFCT.Consequence:
                            Protokoll?.AktualisiereAbschnitttemperaturen();
                            Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            for (int i = 0; i < 5; ++i)
                            {
                                UpdateEntry(ParamID.U_GID_Temperatur_1_Start + i);
                                UpdateEntry(ParamID.U_GID_Temperatur_1_Ende + i);
                            }
                            break;
                        // Requests not handled here are not passed on to the base class.
                        default: break;
                    }
                    break;

                case ParamID.U_GID_Temperatur_1_Start:
                case ParamID.U_GID_Temperatur_2_Start:
                case ParamID.U_GID_Temperatur_3_Start:
                case ParamID.U_GID_Temperatur_4_Start:
                case ParamID.U_GID_Temperatur_5_Start:
                    // Same mapping to Werte[1..5] as for the sensors. Start values go to Wert1,
                    // which BerechneMittlereErdtemperatur averages for Start.
                    var ti2 = args.ID - ParamID.U_GID_Temperatur_1_Start + 1;
                    var w2 = Data.Werte[ti2];
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Erdtemperaturseite.Contains(args.ID); break;
                        // Editable only when Sensoren.Available returns false for the assigned
                        // sensor number. Digits and unit come from that sensor, falling back to 2
                        // and °C.
                        case PFCT.Editable: args.StateVal = !Protokoll.Device.Sensoren.Available(w2.Index); break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Beginn); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = Protokoll.Device.Sensoren.DigitsOfNumber(w2.Index, 2); break;
                        case PFCT.Unit: args.TextVal = Protokoll.Device.Sensoren.UnitOfNumber(w2.Index, "°C"); break;
                        case PFCT.Get: args.FloatVal = w2.Wert1; break;
                        case PFCT.Set: w2.Wert1 = args.FloatVal; break;
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(true); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case ParamID.U_GID_Temperatur_1_Ende:
                case ParamID.U_GID_Temperatur_2_Ende:
                case ParamID.U_GID_Temperatur_3_Ende:
                case ParamID.U_GID_Temperatur_4_Ende:
                case ParamID.U_GID_Temperatur_5_Ende:
                    // End values use Wert2, averaged for End, with the same editability and
                    // formatting rules as the start values.
                    var ti3 = args.ID - ParamID.U_GID_Temperatur_1_Ende + 1;
                    var w3 = Data.Werte[ti3];
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Erdtemperaturseite.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = !Protokoll.Device.Sensoren.Available(w3.Index); break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Ende); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = Protokoll.Device.Sensoren.DigitsOfNumber(w3.Index, 2); break;
                        case PFCT.Unit: args.TextVal = Protokoll.Device.Sensoren.UnitOfNumber(w3.Index, "°C"); break;
                        case PFCT.Get: args.FloatVal = w3.Wert2; break;
                        case PFCT.Set: w3.Wert2 = args.FloatVal; break;
                        case PFCT.Consequence: Protokoll?.AktualisiereNachLeitungsdatenaenderung(true); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                default:
                    base.ParamFunc(args);
                    break;
            }
        }
    }

} // namespace
