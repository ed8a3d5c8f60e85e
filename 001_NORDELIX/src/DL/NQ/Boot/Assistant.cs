/*
 * Boot assistant for NQ devices. It supplies readable titles for the N1, N3 and N4 boot classes
 * and their subversions, tells how many subversions each class has, and accepts only update files
 * of exactly 16384 bytes. The constructor fixes the device class to NQ. VersionTitle and
 * SubVersionCount must stay in step, so that each subversion index from 0 to count minus 1 has a
 * title.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using NORDELIX.Sys;

namespace NORDELIX.DL.NQ.Boot
{
    public class Assistant : DL.Boot.Assistant
    {
        public Assistant(DL.Boot.Parameter parameter) : base(parameter)
        {
            DevClass = DeviceClass.NQ;
        }

        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            // Subversion -1 asks for the title of the class itself. A subversion with no case here
            // leaves the inner switch through its break and ends up in the base implementation.
            switch(bootclass)
            {
                case DeviceBootClass.N1:
                    switch(subversion)
                    {
                        case -1: return "DL N1/x - MSP-Controller";
                        case 0: return  "0 alte BF";
                        case 1: return "1 alte BF, Drucken";
                        case 2: return "2 neue BF";
                        case 3: return "3 neue BF, Drucken";
                    }
                    break;
                case DeviceBootClass.N3:
                    switch(subversion)
                    {
                        case -1: return "DL N3/x - MSP-Controller";
                        case 0: return "0 alte BF";
                        case 1: return "1 alte BF, Drucken";
                        case 2: return "2 neue BF";
                        case 3: return "3 neue BF, Drucken";
                    }
                    break;
                case DeviceBootClass.N4:
                    switch(subversion)
                    {
                        case -1: return "DL N4/x - HC12-Controller";
                        case 0: return "0 Standard (Numerikdruck)";
                        case 1: return "1 Erweitert (Grafikdruck)";
                        case 2: return "2 Erweitert (P/T-Kompensation)";
                        case 3: return "3 Ex1";
                        case 4: return "4 GDF-Gerät";
                        case 5: return "5 Verkürztes Menü (DORREVAN)";
                        case 6: return "6 DSfG-Schnittstelle";
                        case 7: return "7 ms-Abtastung";
                        case 8: return "8 Simulation N3/7";
                        case 9: return "9 Ohne Display und Tastatur";
                    }
                    break;
            }
            return base.VersionTitle(bootclass, subversion);
        }

        /// <summary>
        /// Any boot class other than N1, N3 and N4 returns 0, so such classes report no
        /// subversions.
        /// </summary>
        public override int SubVersionCount(DeviceBootClass bootclass)
        {
            switch (bootclass)
            {
                case DeviceBootClass.N1: return 4;
                case DeviceBootClass.N3: return 4;
                case DeviceBootClass.N4: return 10;
            }
            return 0;
        }

        public override bool FileSizeCheck(long size)
        {
            // Only an exact size of 16384 bytes passes, so both smaller and larger images are
            // rejected.
            return size == 16384;
        }
    }
}
