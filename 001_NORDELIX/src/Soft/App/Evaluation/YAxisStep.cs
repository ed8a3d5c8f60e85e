namespace NORDELIX.Soft.App.Evaluation
{
    /// <summary>
    /// Die Y-Achsenschritte für das Milliliniengitter in Standard-Darstellung
    /// </summary>
    public struct YAxisStep
    {
        /// <summary>
        /// Y is the pixel position of the grid line, Value the measured value at it, and Text its
        /// label.
        /// </summary>
        public float Y;
        public double Value;
        public string Text;
    }
}
