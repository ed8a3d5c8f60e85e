/*
 * Holds one hint with a cell id, title and detail, and appends it as a line to an accumulated hint
 * string.
 */
using NORDELIX.Sys;
using System;


namespace NORDELIX.DORREVAN.Base
{
    public class TestHint
    {
        public int CellId = -1;
        public string Title = "";
        public string Detail = "";

        /// <summary>
        /// Adds a newline only when text already exists, then a space, "Title: " if Title is set,
        /// and Detail; for example "" with Title "A" and Detail "b" gives " A: b".
        /// </summary>
        public string AddHintLine(string hints)
        {
            if (!(string.IsNullOrEmpty(hints))) hints += Environment.NewLine;
            hints += " ";
            if (!string.IsNullOrEmpty(Title)) hints += Title + ": ";
            hints += Detail;
            return hints;
        }
    }
}
