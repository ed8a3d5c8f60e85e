/*
 * Supplies the reader the ELS logbook calls after the record count: it keeps the control and a
 * firmware version, and ReadData hands back one result object that was preset to ErrorCode.OK in
 * the constructor.
 */
using System;
using NORDELIX.Sys;
using ResultPar = NORDELIX.DL.ReadData.Result;
using ErrorCode = NORDELIX.DL.ReadData.ErrorCode;

namespace NORDELIX.DL.ELS.ReadData
{
    class Parameter
    {
        public Parameter()
        {
        }
    }

    /// <summary>
    /// Read ELS device data class
    /// </summary>
    class Assistant
    {
        private Control Control;
        public Version Firmware;
        private ResultPar Result;

        public Assistant(Control control)
        {
            Control = control;
            Firmware = new Version(0, 0, 0, 0);
            Result = new ResultPar() { ErrorCode = ErrorCode.OK };
        }

        public NORDELIX.DL.ReadData.Result ReadData(Parameter parameter)
        {
            return Result;
        }

    }
}
