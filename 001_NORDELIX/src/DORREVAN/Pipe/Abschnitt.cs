/*
 * Models one pipe section. PipeValue is a fixed 20-byte record of an index and two values. Data
 * holds the flags, four dimensions, surface, volume and eight PipeValue slots, and Blob saves and
 * restores it as a versioned byte layout. Section exposes Data to the parameter system, derives
 * surface and volume from length and diameter, and converts to and from ProtocolSectionData.
 */
using System;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.Specialization;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.Params;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Pages;

namespace NORDELIX.DORREVAN.Pipe
{

    /// <summary>
    /// The record is an Int32 Index at offset 0 followed by doubles at 4 and 12. Index -1 with NaN
    /// values marks an empty slot.
    /// </summary>
    public class PipeValue
    {
        public const int DataSize = 20;
        public int Index;
        public double Wert1;
        public double Wert2;

        public PipeValue() { Reset(); }

        public void Reset()
        {
            Index = -1;
            Wert1 = double.NaN;
            Wert2 = double.NaN;
        }

        public void CopyFrom(PipeValue source)
        {
            if (source == null) { Reset(); return; }
            Index = source.Index;
            Wert1 = source.Wert1;
            Wert2 = source.Wert2;
        }

        public DataStruct Data
        {
            get
            {
                var result = new DataStruct(DataSize);
                result.SetInt32(0, Index);
                result.SetDouble(4, Wert1);
                result.SetDouble(12, Wert2);
                return result;
            }
            // The setter resets first, so a null record or one shorter than 20 bytes leaves the
            // empty state instead of partial values.
            set
            {
                Reset();
                if (value == null || value.Size < DataSize) return;
                Index = value.GetInt32(0);
                Wert1 = value.GetDouble(4);
                Wert2 = value.GetDouble(12);
            }
        }
    }

    /// <summary>
    /// The constructor leaves Abmessung as zeros, while Reset fills it with NaN. A fresh Data and a
    /// reset one therefore differ in their dimensions until values are assigned or loaded.
    /// </summary>
    public class Data
    {
        public bool Benutzt;
        public ushort Optionen;
        public double[] Abmessung = new double[4];
        public double Oberflaeche = Double.NaN;
        public double Volumen = Double.NaN;
        public System.Collections.Generic.List<PipeValue> Werte;

        public Data()
        {
            Benutzt = false;
            Optionen = 0;
            Abmessung = new double[4];
            Oberflaeche = Double.NaN;
            Volumen = Double.NaN;
            Werte = new System.Collections.Generic.List<PipeValue>();
            for (int i = 0; i < 8; i++)
            {
                Werte.Add(new PipeValue());
            }
        }

        public void Reset()
        {
            Benutzt = false;
            Optionen = 0;
            for (int i = 0; i < Abmessung.Length; i++) { Abmessung[i] = Double.NaN; }
            Oberflaeche = Double.NaN;
            Volumen = Double.NaN;
            for (int i = 0; i < Werte.Count; i++)
            {
                Werte[i].Reset();
            }
        }

        /// <summary>
        /// Copies by serializing source through Blob and reading it back. The target keeps its own
        /// array and PipeValue objects and only takes over their values.
        /// </summary>
        public void CopyFrom(Data source)
        {
            if (source == null) { Reset(); return; }
            Blob = source.Blob;
        }

        public DataStruct Blob
        {
            get
            {
                using (var ms = new System.IO.MemoryStream())
                using (var bw = new System.IO.BinaryWriter(ms))
                {
                    // The layout is an Int32 version, a 24-byte header (bool at 0, UInt16 at 2,
                    // Oberflaeche at 4, Volumen at 12), then an Int32 dimension count with the
                    // doubles. After that come an Int32 value count, an Int32 record size and the
                    // records. With 4 dimensions and 8 values this is 4 + 24 + 4 + 32 + 4 + 4 +
                    // 160 = 232 bytes.
                    int version = 1; // Data-Version

                    bw.Write(version);

                    DataStruct result = new DataStruct(24);

                    result.SetBool(0, Benutzt);
                    result.SetUInt16(2, Optionen);
                    result.SetDouble(4, Oberflaeche);
                    result.SetDouble(12, Volumen);
                    bw.Write(result.Data, 0, result.Size);

                    bw.Write(Abmessung.Length);
                    for (int i = 0; i < Abmessung.Length; i++)
                    {
                        bw.Write(Abmessung[i]);
                    }

                    bw.Write(Werte.Count);
                    bw.Write(PipeValue.DataSize);
                    for (int i = 0; i < Werte.Count; i++)
                    {
                        result = Werte[i].Data;
                        bw.Write(result.Data, 0, result.Size);
                    }

                    return new DataStruct(ms.ToArray(), false);
                }
            }
            set
            {
                // Resetting before reading means a null blob, or a version of 0 or less, leaves a
                // fully reset Data.
                Reset();

                if (value == null) { return; }

                DataStructReader reader = new DataStructReader(value);
                int version = reader.ReadInt32(0);
                if (version <= 0) { return; }

                DataStruct data = reader.ReadData(24);

                Benutzt = data.GetBool(0);
                Optionen = data.GetUInt16(2);
                Oberflaeche = data.GetDouble(4);
                Volumen = data.GetDouble(12);

                // At most as many dimensions are read as the four slots hold. Slots beyond a
                // smaller stored count keep NaN from Reset.
                int anzahl = reader.ReadInt32(0);
                for (int i = 0; i < Math.Min(anzahl, Abmessung.Length); i++)
                {
                    Abmessung[i] = reader.ReadDouble(Double.NaN);
                }

                anzahl = reader.ReadInt32(0);
                // Each record is read with the size stored in the stream. A record shorter than 20
                // bytes leaves its PipeValue reset through the PipeValue setter.
                int size = reader.ReadInt32(0);
                for (int i = 0; i < Math.Min(anzahl, Werte.Count); i++)
                {
                    Werte[i].Data = reader.ReadData(size);
                }                
            }
        }
    }


    /// <summary>
    /// Page collects the parameter ids shown for this section. Index is the zero-based position
    /// used in the title and starts at -1.
    /// </summary>
    public class Section : ParamFuncBase
    {
        public Data Data;
        public ParamPage Page;
        public int Index;

        public Section(Data data)
        {
            Data = data;
            Page = new ParamPage();
            Index = -1;
        }

        public void AddToPage(int paramid)
        {
            Page.Add(paramid, GetType(paramid));
        }

        public void AddToPage(int paramid, ParamPage page)
        {
            page.Add(paramid, GetType(paramid));
        }

        public virtual bool Benutzt
        {
            get { return Data.Benutzt; }
            set { Data.Benutzt = value; }
        }

        public virtual string Abmessungstext
        {
            get
            {
                string slaenge = Sys.Core.IsPositiveFloat(Laenge, false) ? Text.FloatToStr(Laenge, -1, "") + " m" : "-";
                string sdurchmesser = Sys.Core.IsPositiveFloat(Durchmesser, false) ? "Ø " + Text.FloatToStr(Durchmesser, -1, "") + " mm" : "-";
                return slaenge + " / " + sdurchmesser;
            }
        }

        public virtual string Detailtext { get { return Abmessungstext; } }

        /// <summary>
        /// Only id 3009 is answered here: it is a category, visible when Page holds it, and titled
        /// with the localized section word and Index + 1, so Index 0 shows 1. Every other request
        /// goes to the base handler.
        /// </summary>
        public override void ParamFunc(ParamArgs args)
        {
            if (args.ID == 3009)
            {
                switch (args.Func)
                {
                    case PFCT.Type: args.Type = ParamType.Category; break;
                    case PFCT.Visible: args.StateVal = Page.Contains(args.ID); break;
                    case PFCT.Title: args.TextVal = Localization.Text(IDS.Abschnitt, true, "") + " " + (Index + 1).ToString(); break;
                    default: base.ParamFunc(args); break;
                }
            }
            else
            {
                base.ParamFunc(args);
            }
        }

        #region IDS

        /// <summary>
        /// Laenge and Durchmesser are slots 0 and 1 of Data.Abmessung. Slots 2 and 3 are only
        /// carried through serialization and conversion here.
        /// </summary>
        public virtual double Laenge { get { return Data.Abmessung[0]; } set { Data.Abmessung[0] = value; } }
        public virtual double Durchmesser { get { return Data.Abmessung[1]; } set { Data.Abmessung[1] = value; } }
        public virtual double Oberflaeche { get { return Data.Oberflaeche; } set { Data.Oberflaeche = value; } }
        public virtual double Volumen { get { return Data.Volumen; } set { Data.Volumen = value; } }

        #endregion

        /// <summary>
        /// Call this after changing length or diameter, because the stored Oberflaeche and Volumen
        /// are not updated otherwise.
        /// </summary>
        public virtual void ValidiereDaten()
        {
            BerechneOberflaeche();
            BerechneVolumen();
        }

        /// <summary>
        /// The diameter is converted from millimetres, and a rejected length or diameter counts as
        /// 0, giving 0 rather than NaN. For Laenge 10 and Durchmesser 200 the result is 10 × 0.2 ×
        /// π ≈ 6.283. NaN remains only if an exception is thrown.
        /// </summary>
        public virtual double BerechneOberflaeche()
        {
            Oberflaeche = Double.NaN;
            try
            {
                double dlaenge = Sys.Core.IsPositiveFloat(Laenge, true) ? Laenge : 0;
                double ddurchmesser = Sys.Core.IsPositiveFloat(Durchmesser, true) ? Durchmesser / 1000.0 : 0;
                Oberflaeche = dlaenge * ddurchmesser * Math.PI;
            }
            catch { }

            return Oberflaeche;
        }

        /// <summary>
        /// Uses π/4 · d² · L with the same millimetre conversion and zero fallback. Laenge 10 and
        /// Durchmesser 200 give 0.7854 × 0.04 × 10 ≈ 0.314.
        /// </summary>
        public virtual double BerechneVolumen()
        {
            Volumen = Double.NaN;
            try
            {
                double dlaenge = Sys.Core.IsPositiveFloat(Laenge, true) ? Laenge : 0;
                double ddurchmesser = Sys.Core.IsPositiveFloat(Durchmesser, true) ? Durchmesser / 1000.0 : 0;
                Volumen = Math.PI / 4.0 * ddurchmesser * ddurchmesser * dlaenge;
            }
            catch { }

            return Volumen;
        }

        #region Konvertierung

        /// <summary>
        /// The SectionRLBK4 conversions do nothing in this class.
        /// </summary>
        public virtual void ConvertFrom(SectionRLBK4 pipe) { }
        public virtual void ConvertTo(SectionRLBK4 pipe) { }

        public virtual void ConvertFrom(ProtocolSectionData pipe)
        {
            Data.Optionen = pipe.Optionen;
            // Bit 128 of the protocol options is the used flag. The full option word is kept in
            // Data.Optionen so that ConvertTo can restore the other bits. Only the first of the
            // eight value slots is filled from the protocol record.
            Benutzt = (pipe.Optionen & 128) > 0;
            for (int i = 0; i < 4; i++)
            {
                Data.Abmessung[i] = pipe.GetAbmessung(i);
            }
            Oberflaeche = pipe.Oberflaeche;
            Volumen = pipe.Volumen;
            Data.Werte[0].Index = pipe.Sensor;
            Data.Werte[0].Wert1 = pipe.Startwert;
            Data.Werte[0].Wert2 = pipe.Endwert;
        }

        public virtual void ConvertTo(ProtocolSectionData pipe)
        {
            // Art and Schachttyp are always written as 0 and 1, whatever the section holds.
            pipe.Art = 0;
            pipe.Schachttyp = 1;

            // For example, stored options 193 become 65 when Benutzt is false and stay 193 when it
            // is true.
            pipe.Optionen = (ushort)(Data.Optionen & ~128);
            // Bit 128 is cleared from the stored options and set again only when the section is
            // used.
            if (Benutzt) { pipe.Optionen |= 128; }
            for (int i = 0; i < 4; i++)
            {
                pipe.SetAbmessung(i, Data.Abmessung[i]);
            }
            pipe.Oberflaeche = Oberflaeche;
            pipe.Volumen = Volumen;
            pipe.Sensor = Data.Werte[0].Index;
            pipe.Startwert = Data.Werte[0].Wert1;
            pipe.Endwert = Data.Werte[0].Wert2;
        }

        #endregion
    }
}
