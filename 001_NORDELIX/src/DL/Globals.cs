namespace NORDELIX.DL
{
    /// <summary>
    /// Version bytes at the start of the data files (FileVersion.Main, Sub and Type).
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Main version: the file family. NORDELIX2 files have main version 2, NORDELIX3 files 3.
        /// </summary>
        public enum ChannelType : byte
        {
            Modem = 1,
            NORDELIX2 = 2,
            Combilog = 3
        }

        /// <summary>
        /// Sub version of the NORDELIX2 files; 0 and 1 are the ones the device classes read.
        /// </summary>
        public enum NORDELIX2File : byte
        {
            nordelix2Standard = 0,
            nordelix2Extended = 1,
            nordelix2Fixed84 = 2
        }

        /// <summary>
        /// Type byte of the NORDELIX2 files. The N5 types 0, 1, 2, 3, 5, 7 and 8, the N7 types 11,
        /// 12, 13 and 15 and the N6 type 14 are the codes the device classes accept.
        /// </summary>
        public enum NORDELIX2Type : byte
        {
            Mobile = 0,
            DruckLog = 1,
            RechLog = 2,
            BetaLog = 3,
            Radiation = 4,
            PumpLog = 5,
            Electro = 6,
            AquaLog = 7,
            RainLog = 8,
            BetaPlus = 9,
            LoraLog = 10,
            MKUser = 11,
            pRTD = 12,
            pAIR = 13,
            pMV100 = 14,
            pPMS = 15
        }

        /// <summary>
        /// Sub version of the NORDELIX3 files, written as 0.
        /// </summary>
        public enum Nordelix3File : byte
        {
            nordelix3Standard = 0
        }

        public enum ModemFileType : byte
        {
            Fixed = 0
        }

        public enum FixedFileType : byte
        {
            Kfg = 0,
            Csv = 1
        }

        /// <summary>
        /// Type byte of the NQ gamma files.
        /// </summary>
        public enum GammaType : byte
        {
            Single = 0,
            Grouped = 1,
            Virtual = 2
        }
    }
}
