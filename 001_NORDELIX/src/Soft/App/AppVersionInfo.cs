/*
 * Holds fixed version constants and builds display strings from them: AppTitle joins the name with
 * major.minor, and AppBuild returns the dotted four-part number without the name.
 */
namespace NORDELIX.Soft.App
{
    public static class AppVersionInfo
    {
        public const string Name = @"NORDELIX-Soft";
        public const string Major = @"3";
        public const string Minor = @"1";
        public const string Build = @"23";
        public const string Revision = @"1";
        public const bool DebugMode = false;
        public const bool ForceSaveable = false;

        public static string AppTitle(bool complete = false)
        {
            string result = Name + " " + Major + "." + Minor;
            if (complete) { result += "." + Build + "." + Revision; }
            return $"{result}";
        }

        public static string AppBuild()
        {
            return $"{Major}.{Minor}.{Build}.{Revision}";
        }
    }
}
