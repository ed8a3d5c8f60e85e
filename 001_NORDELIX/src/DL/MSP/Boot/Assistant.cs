/*
 * Boot assistant for the MSP family. It reports a fixed title unless a subversion is asked for,
 * and it picks binary or text update files depending on whether a flash mode is set.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using NORDELIX.Sys;

namespace NORDELIX.DL.MSP.Boot
{
    public class Assistant : DL.Boot.Assistant
    {
        public Assistant(DL.Boot.Parameter parameter) : base(parameter) { }

        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            if (subversion != -1)
                return base.VersionTitle(bootclass, subversion);
            return "MSP";
        }

        public override string DetermineFileName()
        {
            // Any flash mode other than None selects binary images. FileFilter below applies the
            // same test, so the dialog filter and the default file pattern always agree.
            return Parameter.FlashMode != FlashMode.None ? "*.bin" : "*.txt";
        }
        public override string FileFilter()
        {
            return Parameter.FlashMode != FlashMode.None ? Localization.Text(IDS.Binaerdateien) + "|*.bin" : Localization.Text(IDS.Textdateien) + "|*.txt";
        }
    }
}
