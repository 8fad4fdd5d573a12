namespace AcConnectLib
{
    /// <summary>
    /// One call to the game-side app, sent as one JSON object
    /// </summary>
    public class AcData
    {
        /// <summary>
        /// Method code, see AcMethod
        /// </summary>
        public int method;
        /// <summary>
        /// Name of the control called
        /// </summary>
        public string control;
        /// <summary>
        /// Window a new control is added to
        /// </summary>
        public string window;
        /// <summary>
        /// Text, title or texture file
        /// </summary>
        public string text;
        /// <summary>
        /// Integer arguments
        /// </summary>
        public int[] ints;
        /// <summary>
        /// Real arguments
        /// </summary>
        public double[] doubles;
    }
}
