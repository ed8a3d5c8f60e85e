/*
 * Holds the details kept with one report: the logger identity, two flags, and a battery state with
 * its date. Reset puts the state at -1 and the date at S104.BaseDateTime, and CopyFrom either
 * copies every field or resets.
 */
using System;

using NORDELIX.Com;
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;
using NORDELIX.Sys;

namespace NORDELIX.DL.IEC {
    public class ReportInfo {
        public LoggerID LoggerID;
        public bool SavedInDataLib;
        public bool OnlineValuesOnly;

        public short    iModemBatteryState;
        public DateTime iModemBatteryDate;

        public ReportInfo() {
            Reset();
        }

        public void Reset() {
            LoggerID = DL.LoggerID.EmptyID;
            SavedInDataLib = false;
            OnlineValuesOnly = false;
            iModemBatteryState = -1;
            iModemBatteryDate = S104.BaseDateTime;
        }

        /// <summary>
        /// A null source resets this object instead of leaving its current values.
        /// </summary>
        public void CopyFrom(ReportInfo source) {
            if (source == null) {
                Reset();
                return;
            }

            LoggerID = source.LoggerID;
            SavedInDataLib = source.SavedInDataLib;
            OnlineValuesOnly = source.OnlineValuesOnly;
            iModemBatteryState = source.iModemBatteryState;
            iModemBatteryDate = source.iModemBatteryDate;
        }
    }
}
