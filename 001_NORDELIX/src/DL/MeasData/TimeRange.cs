/*
 * A time window that can be stored and edited. Both ends are inclusive. ID -1 and the Used and
 * Changed flags are there for whoever keeps the list.
 */
using System;

namespace NORDELIX.DL.MeasData
{
    public class TimeRange
    {
        #region Public

        public int ID = -1;

        public S104 From = new S104(0);

        public S104 Until = new S104(0);

        public Boolean Used = true;

        public Boolean Changed = false;

        /// <summary>
        /// Compares raw ticks, so a time equal to From or to Until counts as inside.
        /// </summary>
        public Boolean TimeIsInRange(S104 time)
        {
            return (time.Ticks >= this.From.Ticks) && (time.Ticks <= this.Until.Ticks);
        }

        #endregion Public

    }
}
