/*
 * Groups a device's sensor list with its channel list, measurement records and phases, and looks
 * up single values by sensor number and time. HoleWert and HoleWerttext map the sensor number to a
 * channel position and find the record for the time. They take the value at that channel position
 * from the record and pass it through the channel's AdjustValue. Missing data or any exception
 * yields the caller's default.
 */
using NORDELIX.DL;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;



namespace NORDELIX.DORREVAN.Base
{
    public class Device
    {
        public TestSensors Sensoren;
        public ChannelList Channels;
        public MeasRecords Messdaten;
        public List<TestPhase> Phasen;

        /// <summary>
        /// Only the sensor list is created; the others stay null, so the Vorhanden checks report no
        /// data until they are assigned.
        /// </summary>
        public Device()
        {
            Sensoren = new TestSensors();
            Channels = null;
            Messdaten = null;
            Phasen = null;
        }

        public bool PhasenVorhanden => (Phasen != null) && (Phasen.Count > 0);
        public bool MesswerteVorhanden => (Messdaten != null) && (Messdaten.Count > 0);
        /// <summary>
        /// Times of the first and last record in list order, or Sys.Core.NullTime when there are no
        /// records.
        /// </summary>
        public DateTime Messwertanfang => MesswerteVorhanden ? Messdaten[0].Time.DateTime : Sys.Core.NullTime;
        public DateTime Messwertende => MesswerteVorhanden ? Messdaten[Messdaten.Count - 1].Time.DateTime : Sys.Core.NullTime;

        /// <summary>
        /// Returns the times of non-empty records marked as stamps, in record order; an empty list
        /// when there are no records.
        /// </summary>
        public List<S104> HoleMessdatenmarken()
        {
            List<S104> lst = new List<S104>();
            if (MesswerteVorhanden)
            {
                foreach (MeasRecord i in Messdaten)
                {
                    if ((!i.IsEmpty) && i.IsStamp) lst.Add(i.Time);
                }
            }
            return lst;
        }

        /// <summary>
        /// Linear search by channel ID number; the first match wins, -1 if none or Channels is
        /// null.
        /// </summary>
        public int ChannelindexOfNumber(int number)
        {
            if (Channels != null)
            {
                for (int i = 0; i < Channels.Count; i++)
                {
                    if (Channels[i].ID.Number == number) return i;
                }
            }
            return -1;
        }

        public double HoleWert(int sensor, DateTime time, double def = double.NaN)
        {
            if (!(MesswerteVorhanden)) return def;
            int idch = ChannelindexOfNumber(sensor);
            if (idch < 0) return def;
            int idrec = Messdaten.IndexOf(time, true);
            if (idrec < 0) return def;

            try
            {
                Channel channel = Channels[idch];
                MeasRecord record = Messdaten[idrec];
                // The channel's position in Channels is also used as the value position in the
                // record, so records must hold values in the same order as Channels.
                return channel.AdjustValue(record.GetVal(idch));
            }
            catch
            {
            }

            // Errors from indexing or conversion fall through to def.
            return def;
        }

        public String HoleWerttext(int sensor, S104 time, Boolean withunit, String def = "")
        {
            if (!(MesswerteVorhanden)) return def;

            int idch = ChannelindexOfNumber(sensor);
            if (idch < 0) return def;
            int idrec = Messdaten.IndexOf(time, true);
            if (idrec < 0) return def;

            try
            {
                Channel channel = Channels[idch];
                MeasRecord record = Messdaten[idrec];

                double v = channel.AdjustValue(record.GetVal(idch));
                // Formats the adjusted value, with or without the unit as requested.
                return channel.ValToText(v, withunit);
            }
            catch
            {
            }

            return def;
        }
    }
}
