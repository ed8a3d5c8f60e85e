using SkiaSharp;

namespace NORDELIX.Soft.App.Evaluation
{
    /// <summary>
    /// Art der Berührung für Finger bzw. Gesture
    /// </summary>
    public enum TouchMode
    {
        /// <summary>
        /// None is the default value of the enum, so an uninitialised mode means no touch is
        /// active.
        /// </summary>
        None,
        Move,
        Zoom,
    }

    /// <summary>
    /// Infos für Bewegung
    /// </summary>
    public struct TouchMoveInfo
    {
        /// <summary>
        /// Previous and Current together give the move delta; Previous must be updated after each
        /// handled move or the delta accumulates.
        /// </summary>
        public SKPoint Previous;
        public SKPoint Current;
    }

    /// <summary>
    /// Infos für Zoom
    /// </summary>
    public struct TouchZoomInfo
    {
        public SKRect Previous;
        public SKRect Current;
    }
}
