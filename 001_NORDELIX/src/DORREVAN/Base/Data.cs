/*
 * Holds one test's general settings, stage entries, sensor numbers, extra values, flags, texts,
 * section entries and time marks, and converts all of them to and from one binary blob. The Blob
 * getter writes a version Int32 and then tagged records. There is one general record and one flags
 * record. There is one record for each stage, sensor, extra value, non-empty text, section and
 * time mark. The stage, section and time-mark types supply their own payloads. The setter calls
 * Reset, then walks the records and fills slots in the order that records with each tag arrive.
 * CopyFrom relies on this round trip, so a field the getter does not write is not copied.
 */
using NORDELIX.DORREVAN.Pipe;
using NORDELIX.DL;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.IO;
using PipeData = NORDELIX.DORREVAN.Pipe.Data;

namespace NORDELIX.DORREVAN.Base
{
    public class Data
    {
        /// <summary>
        /// Tag written before each record; the setter also sizes its per-tag counters from the
        /// largest value, so a new tag needs both a write in the getter and a case in the setter.
        /// </summary>
        private enum BlobID : int
        {
            Allgemein = 0,
            Pruefung = 1,
            Sensor = 2,
            Zusatzwert = 3,
            Flags = 4,
            Text = 5,
            Abschnitt = 6,
            Zeitmarke = 7,
        }

        public Variation Variante;
        public TestType Typ;
        public int Vorschrift;
        public int Pruefart;
        /// <summary>
        /// Only assigned through Datum, so it holds a date without time of day.
        /// </summary>
        private DateTime datum;
        public DL.TimeRange Messung;
        public TestGPS GPS;

        public List<TestStage> Pruefungen;
        public int[] Sensor;
        public double[] Zusatzwert;
        public bool[] Flags;
        public Texts Texte;
        public List<PipeData> Abschnittdaten;
        public List<TestTimeMark> Zeitmarken;

        public Data()
        {
            Variante = Variation.None;
            Reset();
        }

        /// <summary>
        /// Only year, month and day are passed to Sys.Core.EncodeDate on both get and set, so a
        /// time of day assigned here is not kept.
        /// </summary>
        public DateTime Datum
        {
            get => Sys.Core.EncodeDate(datum.Year, datum.Month, datum.Day);
            set => datum = Sys.Core.EncodeDate(value.Year, value.Month, value.Day);
        }

        /// <summary>
        /// The collections are replaced with new instances rather than cleared, so a reference to
        /// an old list or array held elsewhere keeps its old contents.
        /// </summary>
        public void Reset()
        {
            Typ = TestType.None;
            Vorschrift = -1;
            Pruefart = 0;
            Datum = Sys.Core.NullTime;
            Messung.Reset();
            GPS.Reset();

            Pruefungen = new List<TestStage>();
            // Slot counts are fixed here: eight stages, four sensors, eight extra values with NaN
            // meaning unset, 32 flags, eight sections and sixteen time marks. The Blob setter
            // fills these slots by position and, apart from sections, drops records beyond them.
            for (int i=0; i<8; i++) Pruefungen.Add(new TestStage());
            Sensor = new int[4];
            for (int i = 0; i < Sensor.Length; i++) Sensor[i] = 0;
            Zusatzwert = new double[8];
            for (int i = 0; i < Zusatzwert.Length; i++) Zusatzwert[i] = double.NaN;
            Flags = new bool[32];
            Texte = new Texts();

            Abschnittdaten = new List<PipeData>();
            for (int i = 0; i < 8; i++) Abschnittdaten.Add(new PipeData());
            Zeitmarken = new List<TestTimeMark>();
            for (int i = 0; i < 16; i++) Zeitmarken.Add(new TestTimeMark());
        }

        /// <summary>
        /// Copies by serializing source and reading the result back, so this object shares no list
        /// or array with source; a null source resets instead.
        /// </summary>
        public void CopyFrom(Data source)
        {
            if (source == null) Reset(); else Blob = source.Blob;
        }

        public DataStruct Blob
        {
            get
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bwrt = new BinaryWriter(ms);

                // Format version; the setter only checks that it is not negative.
                Int32 v = 1;
                bwrt.Write(v);

                // General record; its field order must match the reads in the Allgemein case of
                // the setter.
                DataStructWriter dat = new DataStructWriter(64);
                DataStruct blob;

                dat.Write((Int32)Variante);
                dat.Write((Int32)Typ);
                dat.Write(Vorschrift);
                dat.Write(Pruefart);
                dat.Write(S104.DateTimeToTicks(Datum));
                dat.Write((Int32)Messung.Kind);
                dat.Write(Messung.From.Ticks);
                dat.Write(Messung.Until.Ticks);
                dat.Write(GPS.Tauglich);
                dat.Write(GPS.Latitude);
                dat.Write(GPS.Longitude);

                // Layout of every record: Int32 tag, Int32 payload length, then the payload bytes.
                bwrt.Write((Int32)BlobID.Allgemein);
                bwrt.Write((Int32)dat.Size);
                bwrt.Write((byte[])dat.Data.Data, 0, (int)dat.Size);

                for (int i=0; i< Pruefungen.Count; i++)
                {
                    blob = Pruefungen[i].Blob;
                    bwrt.Write((Int32)BlobID.Pruefung);
                    bwrt.Write((Int32)blob.Size);
                    bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);
                }

                // One 4-byte buffer is reused and each sensor gets its own record without an
                // index, so the reader restores sensors by arrival order.
                blob = new DataStruct(4);
                for (Int32 i = 0; i < Sensor.Length; i++)
                {
                    blob.SetInt32(0, Sensor[i]);
                    bwrt.Write((Int32)BlobID.Sensor);
                    bwrt.Write((Int32)blob.Size);
                    bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);
                }

                blob = new DataStruct(8);
                for (int i = 0; i < Zusatzwert.Length; i++)
                {
                    blob.SetDouble(0, Zusatzwert[i]);
                    bwrt.Write((Int32)BlobID.Zusatzwert);
                    bwrt.Write((Int32)blob.Size);
                    bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);
                }

                // All flags go into a single record, one position per flag.
                blob = new DataStruct(Flags.Length);
                for (int i=0; i< Flags.Length; i++) blob.SetBool(i, Flags[i]);
                bwrt.Write((Int32)BlobID.Flags);
                bwrt.Write((Int32)blob.Size);
                bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);

                for (int i = 0; i < Texte.Count; i++)
                {
                    var t = Texte.GetText(i);
                    // Empty texts are skipped, so each text record carries its slot index first;
                    // for example "Ab" in slot 3 gives 4 + 2 × 2 = 8 bytes, the index 3 followed
                    // by two UTF-16 characters.
                    if (!string.IsNullOrEmpty(t))
                    {
                        blob = new DataStruct(4 + (2 * t.Length));
                        blob.SetInt32(0, i);
                        blob.SetUnicodeText(4, t.Length, t);

                        bwrt.Write((Int32)BlobID.Text);
                        bwrt.Write((Int32)blob.Size);
                        bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);
                    }
                }

                for (int i=0; i< Abschnittdaten.Count; i++)
                {
                    blob = Abschnittdaten[i].Blob;
                    bwrt.Write((Int32)BlobID.Abschnitt);
                    bwrt.Write((Int32)blob.Size);
                    bwrt.Write((byte[])blob.Data, 0 , (int)blob.Size);
                }

                for (int i = 0; i < Zeitmarken.Count; i++)
                {
                    blob = Zeitmarken[i].Blob;
                    bwrt.Write((Int32)BlobID.Zeitmarke);
                    bwrt.Write((Int32)blob.Size);
                    bwrt.Write((byte[])blob.Data, 0, (int)blob.Size);
                }

                return new DataStruct(ms.ToArray(), false);
            }
            set
            {
                // A null blob leaves the current contents untouched; any other value starts from
                // Reset, so slots absent from the blob keep their defaults.
                if (value == null) return;

                Reset();
                if (value == null) return;

                DataStructReader blob = new DataStructReader(value);
                // The leading version must be non-negative, otherwise no record is read.
                Boolean b = blob.ReadInt32(-1) >= 0;
                Int32 id, n = 0;
                DataStruct dat;

                // One past the largest tag value, 8 here, so count can be indexed directly by tag.
                foreach (BlobID i in Enum.GetValues(typeof(BlobID))) n = Math.Max(n, (Int32)i + 1);
                Int32[] count = new Int32[n];
                for (Int32 i = 0; i < count.Length; i++) count[i] = 0;

                // A record is attempted while at least four bytes remain.
                while (b && (blob.CheckSize(4)))
                {
                    try
                    {
                        // A negative tag stops the loop after this record. For a tag past the
                        // enum, no case matches and the count[id] increment throws, which the
                        // catch turns into the end of parsing.
                        id = blob.ReadInt32(-1);
                        b = id >= 0;
                        n = blob.ReadInt32(0);

                        // A zero-length record is skipped without advancing the count for its tag.
                        if (n == 0) continue;
                        dat = blob.ReadData(n);

                        DataStructReader dat2;
                        BlobID ID = (BlobID)id;

                        switch (ID)
                        {
                            case BlobID.Allgemein:
                                // Reads the fields in the getter's write order, passing 0 or false
                                // as each default.
                                dat2 = new DataStructReader(dat);
                                Variante = (Variation)dat2.ReadInt32(0);
                                Typ = (TestType)dat2.ReadInt32(0);
                                Vorschrift = dat2.ReadInt32(0);
                                Pruefart = dat2.ReadInt32(0);
                                Datum = S104.TicksToDateTime(dat2.ReadInt64(0));
                                Messung.Kind = (TimeRangeKind)dat2.ReadInt32(0);
                                Messung.From = new S104(dat2.ReadInt64(0));
                                Messung.Until = new S104(dat2.ReadInt64(0));
                                GPS.Tauglich = dat2.ReadBool(false);
                                GPS.Latitude = dat2.ReadUInt32(0);
                                GPS.Longitude = dat2.ReadUInt32(0);
                                break;

                            case BlobID.Pruefung:
                                // count[id] is the number of earlier records with this tag, so the
                                // k-th stage record fills stage k; records past the eighth are
                                // ignored.
                                if (count[id] < Pruefungen.Count) Pruefungen[count[id]].Blob = dat;
                                break;

                            case BlobID.Sensor:
                                // A payload too short for its value is ignored but still advances
                                // the count, so later sensors keep their positions.
                                if ((count[id] < Sensor.Length) && (dat.Size >= 4)) Sensor[count[id]] = dat.GetInt32(0);
                                break;

                            case BlobID.Zusatzwert:
                                if ((count[id] < Zusatzwert.Length) && (dat.Size >= 8)) Zusatzwert[count[id]] = dat.GetDouble(0);
                                break;

                            case BlobID.Flags:
                                // Copies at most 32 flags, fewer if the payload is shorter.
                                for (int i=0; i< Math.Min(dat.Size, Flags.Length); i++) Flags[i] = dat.GetBool(i);
                                break;

                            case BlobID.Text:
                                // Needs more than the four index bytes; SetText ignores indices
                                // outside the text slots.
                                if (dat.Size > 4) Texte.SetText(dat.GetInt32(0), dat.GetUnicodeText(4, -1));
                                break;

                            case BlobID.Abschnitt:
                                // Unlike the other lists, sections grow: a ninth section record
                                // appends a new entry.
                                if (count[id] < Abschnittdaten.Count) Abschnittdaten[count[id]].Blob = dat;
                                else Abschnittdaten.Add(new PipeData() { Blob = dat });
                                break;

                            case BlobID.Zeitmarke:
                                if (count[id] < Zeitmarken.Count) Zeitmarken[count[id]].Blob = dat;
                                break;
                        }

                        count[id]++;
                    }
                    catch
                    {
                        // Any read error ends the parse and keeps whatever was filled so far.
                        b = false;
                    }
                }
            }
        }
    }
}
