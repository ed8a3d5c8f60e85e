/*
 * Holds one stage's target values, four measured-value entries and a rating, and converts them to
 * and from the blob that Data stores for each stage. The blob holds a version Int32, the two
 * target values, the rating and the entry count, then four doubles for each entry. Reading starts
 * from Reset, so values the blob does not supply stay at their reset state.
 */
using NORDELIX.Sys;
using System;
using System.IO;

namespace NORDELIX.DORREVAN.Base
{
    public class TestStage
    {
        public TestStageParameter Vorgabe;
        public TestMeasValue[] Wert;
        public int Bewertung;

        /// <summary>
        /// Only allocates the four entries; the NaN defaults come from Reset, which the Blob setter
        /// and CopyFrom call.
        /// </summary>
        public TestStage()
        {
            Wert = new TestMeasValue[4];
        }

        public void Reset()
        {
            Vorgabe.Dauer = 0;
            Vorgabe.Druck = double.NaN;
            for (int i=0; i<Wert.Length; i++)
            {
                Wert[i].Beginn = double.NaN;
                Wert[i].Ende = double.NaN;
                Wert[i].Aenderung = double.NaN;
                Wert[i].Zulaessig = double.NaN;
            }
            Bewertung = 0;
        }

        /// <summary>
        /// Copies by a blob round trip; a null source resets.
        /// </summary>
        public void CopyFrom(TestStage source)
        {
            if (source == null) Reset(); else Blob = source.Blob;
        }

        public DataStruct Blob
        {
            get
            {
                using (var ms = new MemoryStream())
                {
                    using (var bwrt = new BinaryWriter(ms))
                    {
                        Int32 v = 1;
                        bwrt.Write(v);
                        bwrt.Write(Vorgabe.Dauer);
                        bwrt.Write(Vorgabe.Druck);
                        bwrt.Write(Bewertung);
                        // The entry count is written so the reader can cope with a different array
                        // length.
                        bwrt.Write(Wert.Length);
                        for (int i=0; i<Wert.Length; i++)
                        {
                            var z = Wert[i];
                            bwrt.Write(z.Beginn);
                            bwrt.Write(z.Ende);
                            bwrt.Write(z.Aenderung);
                            bwrt.Write(z.Zulaessig);
                        }
                    }
                    return new DataStruct(ms.ToArray(), false);
                }
            }
            set
            {
                Reset();
                if (value == null) return;

                var blob = new DataStructReader(value);
                // A negative version leaves the stage in its reset state.
                if (blob.ReadInt32(-1) < 0) return;

                Vorgabe.Dauer = blob.ReadInt32(0);
                Vorgabe.Druck = blob.ReadDouble(double.NaN);
                Bewertung = blob.ReadInt32(0);

                var count = blob.ReadInt32(0);
                // Reads min(count, 4) entries; for example count 6 reads four and leaves the rest
                // unread, and count 2 leaves entries 2 and 3 at NaN.
                for (int i=0; i<Math.Min(count, Wert.Length); i++)
                {
                    Wert[i].Beginn = blob.ReadDouble(double.NaN);
                    Wert[i].Ende = blob.ReadDouble(double.NaN);
                    Wert[i].Aenderung = blob.ReadDouble(double.NaN);
                    Wert[i].Zulaessig = blob.ReadDouble(double.NaN);
                }
            }
        }
    }
}
