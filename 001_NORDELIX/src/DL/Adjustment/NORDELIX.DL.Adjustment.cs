/*
 * Bit-flag drawing options for sensor values and the choices of value range used in adjustment.
 */
using System;

namespace NORDELIX.DL.Adjustment
{
    [Flags]
    public enum SensorUserOptions
    {
        None = 0,
        DrawTargetValue = 1,
        DrawActualValue = 2,
        DrawCalibValue = 4,
    }

    public enum ValueRangeMode
    {
        MeasRange,
        DisplayRange,
        MeasPoints,
    }
}
