/*
 * Mutable value type bundling time bounds, x positions, an index pair, channel index, value range
 * and y scaling; assignment copies it, so edits to a copy don't reach the caller.
 */
using NORDELIX.DL;
using NORDELIX.DL.Evaluation;

namespace NORDELIX.Soft.App.Evaluation
{
    /// <summary>
    /// Infos f체r PaintGraph
    /// </summary>
    public struct PaintGraphInfo
    {
        public S104 t1;
        public S104 t2;
        public long dt;
        public long tstart;
        public float x1;
        public float x2;
        public float xincrease;
        public float xstart;
        public int i1;
        public int i2;
        public int channelindex;
        public DisplayValueRange valrange;
        public float ybottom;
        public double yfactor;
    }
}
