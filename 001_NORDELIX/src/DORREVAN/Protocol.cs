/*
 * Holds one protocol object per supported test type, all built with the same Base.Data and
 * Base.Device, and forwards most calls to whichever of them is held in Current. Current starts as
 * a base protocol placeholder and is switched by test type when Testnorm is set, when a
 * specialization is loaded through Init, or when NORDELIX3 protocol data is read. Init resets the
 * shared data and rebuilds SupportedNorms for the specialization's variation, and Fill writes the
 * current protocol's settings back into a specialization. PrepareEvaluation hands channels,
 * measurement records and phases to the device and runs the selected protocol's evaluation steps
 * before pages and hints are produced.
 */
using System;
using System.Collections.Generic;
using NORDELIX;
using NORDELIX.DORREVAN.Print;

namespace NORDELIX.DORREVAN
{
    public class Protocol
    {
        /// <summary>
        /// The same Data and Device instances are handed to every protocol built in Create, and
        /// Data.Typ is what NormIstAusgewaehlt, Testtyp and PrepareEvaluation read.
        /// </summary>
        public Base.Data Data;
        public Base.Device Device;
        /// <summary>
        /// Fallback protocol, assigned to Current whenever no specific type matches, so Current is
        /// non-null from Create on.
        /// </summary>
        Base.Protocol Dummy;

        public Base.Protocol Current;

        public LWA.Protocol LWA;
        public W400.Protocol W400;
        public G469.Protocol G469;
        public GE101.Protocol GE101;
        public GW321.Protocol GW321;
        public PNM.Protocol PNM;
        public STIGG.Protocol STIGG;
        public ZOI.Protocol ZOI;

        /// <summary>
        /// Norms offered for selection; Init and the ConvertFrom methods clear and rebuild it, and
        /// only some paths start it with the entry for Core.Norminfo(-1).
        /// </summary>
        public List<Norminfo> SupportedNorms;

        /// <summary>
        /// Starts with fresh Data and, when spec is non-null, loads it through Init.
        /// </summary>
        public Protocol(DL.Device.Datalogger device, DL.Specialization.Specialization spec)
        {
            Create(device, null, spec);
        }

        /// <summary>
        /// Uses the given Data; no specialization is loaded, so SupportedNorms stays empty until
        /// Init is called.
        /// </summary>
        public Protocol(DL.Device.Datalogger device, Base.Data data)
        {
            Create(device, data, null);
        }

        void Create(DL.Device.Datalogger device, Base.Data data, DL.Specialization.Specialization spec)
        {
            // Device and its sensors are set up before the protocols, because every protocol
            // constructor receives this Device.
            Device = new Base.Device();
            Device.Sensoren.Init(device);

            Data = data == null ? new Base.Data() : data;
            // Dummy is created before any other protocol so Current has a value from here on.
            Dummy = new Base.Protocol(Data, Device);
            Current = Dummy;

            LWA = new LWA.Protocol(Data, Device);
            W400 = new W400.Protocol(Data, Device);
            G469 = new G469.Protocol(Data, Device);
            GE101 = new GE101.Protocol(Data, Device);
            GW321 = new GW321.Protocol(Data, Device);
            PNM = new PNM.Protocol(Data, Device);
            STIGG = new STIGG.Protocol(Data, Device);
            ZOI = new ZOI.Protocol(Data, Device);

            SupportedNorms = new List<Norminfo>();

            if (spec != null)
            {
                Init(spec);
            }
        }

        /// <summary>
        /// Only TestType.None counts as not selected, so TestType.unknown reports true.
        /// </summary>
        public bool NormIstAusgewaehlt
        {
            get
            {
                return Data.Typ != TestType.None;
            }
        }

        /// <summary>
        /// Luft, Wasser and Abscheider all share the LWA protocol; None, unknown and any other
        /// value fall back to Dummy.
        /// </summary>
        void SetCurrent(TestType protocoltype)
        {
            switch(protocoltype)
            {
                case TestType.Luft:
                    Current = LWA;
                    break;
                case TestType.Wasser:
                    Current = LWA;
                    break;
                case TestType.Abscheider:
                    Current = LWA;
                    break;
                case TestType.W400:
                    Current = W400;
                    break;
                case TestType.G469:
                    Current = G469;
                    break;
                case TestType.STIGG:
                    Current = STIGG;
                    break;
                case TestType.GW321:
                    Current = GW321;
                    break;
                case TestType.GE101:
                    Current = GE101;
                    break;
                case TestType.ZOI:
                    Current = ZOI;
                    break;
                case TestType.PNM:
                    Current = PNM;
                    break;
                default:
                    Current = Dummy;
                    break;
            }
        }

        /// <summary>
        /// Reads and writes parameter 101 of the current protocol.
        /// </summary>
        public int Testnorm
        {
            get
            {
                return Current.GetIntVal(101);
            }
            set
            {
                // The norm's type is looked up first and Current switched before the value is
                // written, so the new protocol receives it; for example a norm whose Norminfo.Typ
                // is Wasser selects LWA, which then gets 101 and updates its dependent values.
                Norminfo info = Core.Norminfo(value);
                SetCurrent(info.Typ);
                Current.SetIntVal(101, value);
                Current.UpdateDependecies(101);
            }
        }

        public TestType Testtyp
        {
            get
            {
                return Data.Typ;
            }
        }

        public int TestSensor
        {
            get
            {
                if (Current != null)
                {
                    return Current.TestSensor;
                }
                // -1 signals that no protocol is active.
                return -1;
            }
        }

        public void AktualisiereBewertung()
        {
            Current?.AktualisiereBewertung();
        }

        /// <summary>
        /// Maps a specialization to a TestType without touching any instance; a null spec, an
        /// unhandled variation or an unlisted subtype yields unknown, while the explicit None
        /// subtypes yield None.
        /// </summary>
        public static TestType DetermineTestType(DL.Specialization.Specialization spec)
        {
            if (spec != null)
            {
                switch (spec.Variation)
                {
                    case DL.Specialization.Variation.W400V1:
                        return TestType.W400;
                    case DL.Specialization.Variation.RLBK2:
                        switch(spec.RLBK2.SubTyp)
                        {
                            case DL.Specialization.TestTypeRLBK2.None:
                                return TestType.None;
                            case DL.Specialization.TestTypeRLBK2.DORREVAN:
                            case DL.Specialization.TestTypeRLBK2.Schacht:
                                // For these subtypes the type depends on further settings, so the
                                // whole RLBK2 data goes to LWA to decide.
                                return NORDELIX.DORREVAN.LWA.Protocol.DetermineTestType(spec.RLBK2);
                            case DL.Specialization.TestTypeRLBK2.W400:
                                return TestType.W400;
                            case DL.Specialization.TestTypeRLBK2.G469:
                                return TestType.G469;
                        }
                        break;
                    case DL.Specialization.Variation.RLBK4:
                        switch (spec.RLBK4.Typ)
                        {
                            case DL.Specialization.TestTypeRLBK4.None:
                                return TestType.None;
                            case DL.Specialization.TestTypeRLBK4.W400:
                                return TestType.W400;
                            case DL.Specialization.TestTypeRLBK4.DORREVAN1:
                            case DL.Specialization.TestTypeRLBK4.Schacht:
                                // RLBK4 passes only its Verfahren value, as an int, to the LWA
                                // overload.
                                return NORDELIX.DORREVAN.LWA.Protocol.DetermineTestType((int)spec.RLBK4.Verfahren);
                            case DL.Specialization.TestTypeRLBK4.G469:
                                return TestType.G469;
                            case DL.Specialization.TestTypeRLBK4.STIGG:
                                return TestType.STIGG;
                            case DL.Specialization.TestTypeRLBK4.GE101:
                                return TestType.GE101;
                            case DL.Specialization.TestTypeRLBK4.ZOI:
                                return TestType.ZOI;
                            case DL.Specialization.TestTypeRLBK4.PNM:
                                return TestType.PNM;
                        }
                        break;
                }
            }
            return TestType.unknown;
        }

        /// <summary>
        /// Resets Data and SupportedNorms before loading spec; a null spec returns after the reset
        /// and leaves Current as it was.
        /// </summary>
        public void Init(DL.Specialization.Specialization spec)
        {
            Data.Variante = Base.Variation.None;
            Data.Reset();

            SupportedNorms.Clear();
            // The -1 entry is seeded here and survives only when no converter below clears the
            // list.
            SupportedNorms.Add(Core.Norminfo(-1));

            if (spec == null)
            {
                return;
            }

            // A variation other than these three leaves Current unchanged and SupportedNorms with
            // just the -1 entry.
            switch (spec.Variation)
            {
                case DL.Specialization.Variation.W400V1:
                    ConvertFromW400V1(spec.W400V1);
                    break;
                case DL.Specialization.Variation.RLBK2:
                    ConvertFromRLBK2(spec.RLBK2);
                    break;
                case DL.Specialization.Variation.RLBK4:
                    ConvertFromRLBK4(spec.RLBK4);
                    break;
            }
            // Runs for every non-null spec, including unhandled variations, on whichever protocol
            // is then current.
            Current.ValidiereLeitungsdaten();
        }

        /// <summary>
        /// Writes the current protocol into the part of spec chosen by spec.Variation; does nothing
        /// if spec or Current is null.
        /// </summary>
        public void Fill(DL.Specialization.Specialization spec)
        {
            if (spec == null)
            {
                return;
            }

            if (Current == null)
            {
                return;
            }

            // The variation read here is assigned back after the conversion, so spec keeps the
            // variation it came in with whatever the converter does.
            var variation = spec.Variation;
            switch (variation)
            {
                case DL.Specialization.Variation.W400V1:
                    Current.ConvertTo_W400V1(spec.W400V1);
                    break;
                case DL.Specialization.Variation.RLBK2:
                    Current.ConvertTo_RLBK2(spec.RLBK2);
                    break;
                case DL.Specialization.Variation.RLBK4:
                    Current.ConvertTo_RLBK4(spec.RLBK4);
                    break;
            }

            spec.Variation = variation;
        }

        /// <summary>
        /// Lists every visible W400 norm by walking the TestnormID enum, not Core.Normen, and adds
        /// no -1 entry, then makes W400 current.
        /// </summary>
        void ConvertFromW400V1(DL.Specialization.W400V1 spec)
        {
            SupportedNorms.Clear();

            Norminfo ninfo;
            foreach (var normid in Enum.GetValues(typeof(TestnormID)))
            {
                ninfo = Core.Norminfo((int)(TestnormID)normid);
                if (ninfo.Typ == TestType.W400 && ninfo.Sichtbar)
                {
                    SupportedNorms.Add(ninfo);
                }
            }

            Current = W400;
            Current.ConvertFrom_W400V1(spec);
        }

        /// <summary>
        /// Current is chosen from the subtype before ConvertFrom_RLBK2 runs, so the matching
        /// protocol reads the data; Dummy receives it for None and unknown subtypes.
        /// </summary>
        void ConvertFromRLBK2(DL.Specialization.RLBK2 spec)
        {
            Norminfo ninfo;
            switch (spec.SubTyp)
            {
                case DL.Specialization.TestTypeRLBK2.DORREVAN:
                case DL.Specialization.TestTypeRLBK2.Schacht:
                    Current = LWA;
                    break;
                case DL.Specialization.TestTypeRLBK2.W400:
                    Current = W400;
                    break;
                case DL.Specialization.TestTypeRLBK2.G469:
                    Current = G469;
                    break;
                default:
                    Current = Dummy;
                    break;
            }

            Current.ConvertFrom_RLBK2(spec);

            // Offers the -1 entry plus every visible Luft, Wasser, Abscheider, W400 and G469 norm
            // from Core.Normen.
            SupportedNorms.Clear();
            SupportedNorms.Add(Core.Norminfo(-1));
            for (int i = 0; i < Core.Normen.Count; i++)
            {
                ninfo = Core.Norminfo((int)Core.Normen[i]);
                if ((ninfo.Typ == TestType.Luft || ninfo.Typ == TestType.Wasser || ninfo.Typ == TestType.Abscheider || ninfo.Typ == TestType.W400 || ninfo.Typ == TestType.G469) && ninfo.Sichtbar)
                {
                    SupportedNorms.Add(ninfo);
                }
            }
        }

        /// <summary>
        /// Selects the protocol for the RLBK4 type, lets it read the data, then lists every visible
        /// norm in Core.Normen whose type is neither STIGG nor GW321, without a -1 entry.
        /// </summary>
        void ConvertFromRLBK4(DL.Specialization.RLBK4 spec)
        {
            Norminfo ninfo;
            switch (spec.Typ)
            {
                case DL.Specialization.TestTypeRLBK4.W400:
                    Current = W400;
                    break;
                case DL.Specialization.TestTypeRLBK4.DORREVAN1:
                case DL.Specialization.TestTypeRLBK4.Schacht:
                    Current = LWA;
                    break;
                case DL.Specialization.TestTypeRLBK4.G469:
                    Current = G469;
                    break;
                case DL.Specialization.TestTypeRLBK4.STIGG:
                    Current = STIGG;
                    break;
                case DL.Specialization.TestTypeRLBK4.GE101:
                    Current = GE101;
                    break;
                case DL.Specialization.TestTypeRLBK4.ZOI:
                    Current = ZOI;
                    break;
                case DL.Specialization.TestTypeRLBK4.PNM:
                    Current = PNM;
                    break;
                default:
                    Current = Dummy;
                    break;
            }

            Current.ConvertFrom_RLBK4(spec);

            SupportedNorms.Clear();
            for (int i = 0; i < Core.Normen.Count; i++)
            {
                ninfo = Core.Norminfo((int)Core.Normen[i]);
                if (ninfo.Typ != TestType.STIGG && ninfo.Typ != TestType.GW321 && ninfo.Sichtbar)
                {
                    SupportedNorms.Add(ninfo);
                }
            }
        }

        /// <summary>
        /// Null data selects Dummy through TestType.None; otherwise the protocol for the stored
        /// type is selected before it reads the data.
        /// </summary>
        public void ConvertFrom_NORDELIX3(DL.NORDELIX3.ProtocolData protocoldata)
        {
            if (protocoldata == null)
            {
                SetCurrent(TestType.None);
            }
            else
            {
                SetCurrent(protocoldata.Typ);
                Current?.ConvertFrom_NORDELIX3(protocoldata);
            }
        }

        /// <summary>
        /// Fills the given object or a new one and returns it, so callers can pass null and use the
        /// result.
        /// </summary>
        public DL.NORDELIX3.ProtocolData ConvertTo_NORDELIX3(DL.NORDELIX3.ProtocolData protocoldata = null)
        {
            if (protocoldata == null)
            {
                protocoldata = new DL.NORDELIX3.ProtocolData();
            }
            Current?.ConvertTo_NORDELIX3(protocoldata);

            return protocoldata;
        }

        public bool IstAuswertung
        {
            get
            {
                return Current != null && Current.IstAuswertung;
            }
        }

        /// <summary>
        /// Requires both that the current protocol is in evaluation and that it can be rated.
        /// </summary>
        public bool IstBewertbar
        {
            get
            {
                return Current == null ? false : (Current.IstAuswertung && Current.IstBewertbar);
            }
        }

        /// <summary>
        /// Prepares the protocol for evaluating recorded measurements; if Data was never loaded
        /// (Variante None) and spec is given, Init runs first.
        /// </summary>
        public void PrepareEvaluation(DL.Evaluation.Channels.ChannelList channels, DL.TimeRange timerange, DL.MeasRecords measrecord, List<DL.TestPhase> phases, DL.Specialization.Specialization spec)
        {
            if (Data.Variante == Base.Variation.None && spec != null)
            {
                Init(spec);
            }

            // Sensors are initialized again, this time from the evaluation channels.
            Device.Sensoren.Init(channels);
            Device.Channels = channels;
            Device.Messdaten = measrecord;
            Device.Phasen = phases;

            // Current is reselected from Data.Typ so it matches the type held in the shared data.
            SetCurrent(Data.Typ);
            Current.ValidiereLeitungsdaten();

            // The evaluation setup runs only while Current does not report itself as an
            // evaluation: the variant is marked Auswertung, the measurement range stored, then
            // time marks, test settings and rating are computed in that order.
            if (!Current.IstAuswertung)
            {
                Data.Variante = Base.Variation.Auswertung;
                Data.Messung = timerange;

                Current.ErmittleZeitmarken();
                Current.AktualisierePruefungsvorgaben(false);
                Current.AktualisiereBewertung();
            }

            // Corrections, pages and hints run on every call, whether or not the block above ran.
            Current.Auswertungskorrekturen();

            Current.FillPages();

            Current.AktualisiereHinweise();
        }

        public List<Base.TestTimeMark> Zeitmarken
        {
            get
            {
                return Data.Zeitmarken;
            }
        }

        public string Zeitmarkentitel(int index)
        {
            if (Current != null)
            {
                return Current.Zeitmarkentitel(index);
            }
            // Empty title when no protocol is active.
            return "";
        }

        public int ZeitmarkenParamID(int index)
        {
            if (Current != null)
            {
                return Current.ZeitmarkenParamID(index);
            }
            // -1 when no protocol is active.
            return -1;
        }

        /// <summary>
        /// Only W400 and G469 have a print assistant; for any other type of Current nothing is
        /// printed.
        /// </summary>
        public void PrintProtocol(Sys.Printer.Printer printer, Options options)
        {
            Assistant prnassistant = null;
            switch (Current.Testtyp)
            {
                case TestType.W400:
                    prnassistant = new W400.PrintAssistant();
                    break;
                case TestType.G469:
                    prnassistant = new G469.PrintAssistant();
                    break;
            }
            prnassistant?.PrintProtocol(printer, options, Current);
        }
    }
}
