/*
 * Boot support for the DCU device class: the constructor sets the class, VersionTitle names the
 * default and standard boot versions, FileSizeCheck accepts only 49152-byte (48 × 1024) files, and
 * MonitorCodeLength picks the monitor code size from the firmware version.
 */
using NORDELIX.DL.Boot;
using System;

namespace NORDELIX.DL.DCU.Boot
{
    public class Assistant : NX.Boot.Assistant
    {
        public Assistant(Parameter parameter) : base(parameter)
        {
            DevClass = DeviceClass.DCU;
        }

        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            switch (subversion)
            {
                case -1: return "DCU 3";
                case 0: return "Standard";
                default: return "-";
            }
        }

        public override bool FileSizeCheck(long size)
        {
            return (size == 48 * 1024);
        }

        protected override long MonitorCodeLength(Version vers)
        {
            // Example: version 2.2.1 or later gives 1024, while 2.2.0 compares lower and gives
            // 2048.
            return (vers.CompareTo(new Version(2, 2, 1)) >= 0) ? 1024 : 2048;
        }
    }
}
