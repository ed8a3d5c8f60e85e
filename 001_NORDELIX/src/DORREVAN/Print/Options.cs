/*
 * Holds one flag, ShowResult, which both the constructor and Reset set to false.
 */
using System;

namespace NORDELIX.DORREVAN.Print
{
    public struct Options
    {
        public Boolean ShowResult;

        public Options()
        {
            ShowResult = false;
            Reset();
        }

        public void Reset()
        {
            ShowResult = false;
        }

    }
}
