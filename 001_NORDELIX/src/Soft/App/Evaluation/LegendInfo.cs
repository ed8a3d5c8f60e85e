/*
 * Holds one legend entry: the Y axis it belongs to, its title and its color, which start empty.
 */
using SkiaSharp.Views.Forms;

using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Channels;

namespace NORDELIX.Soft.App.Evaluation
{
    public class LegendInfo
    {
        public DisplayYAxis Axis;
        public string Title= "";
        public SkiaSharp.SKColor Color= SkiaSharp.SKColor.Empty;
    }
}
