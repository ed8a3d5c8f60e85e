/*
 * One step on the time axis: its time, its X position, and the date and time labels that
 * UpdateText formats from that time, adding milliseconds on request.
 */
using DL = NORDELIX.DL;
using DLEvaluation = NORDELIX.DL.Evaluation;
using DLDevice = NORDELIX.DL.Device;

namespace NORDELIX.Soft.App.Evaluation
{
    public struct XAxisStep
    {
        public DL.S104 Time;
        public float X;
        public string DateText;
        public string TimeText;

        public void UpdateText(bool milliseconds)
        {
            DateText = Time.ToString("d");
            TimeText = Time.ToString("T");
            if (milliseconds)
            {
                TimeText += "."+Time.ToString("fff");
            }
        }
    }
}
