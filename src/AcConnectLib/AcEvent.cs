namespace AcConnectLib
{
    /// <summary>
    /// One event from the game-side app, received as one JSON object
    /// </summary>
    public class AcEvent
    {
        /// <summary>
        /// Event code, see EventType
        /// </summary>
        public int eventtype;
        /// <summary>
        /// Name of the button pressed
        /// </summary>
        public string button;
        /// <summary>
        /// "configuration/track"
        /// </summary>
        public string trackconfiguration;
        /// <summary>
        /// Car position
        /// </summary>
        public double posX;
        /// <summary>
        /// Car position
        /// </summary>
        public double posY;
        /// <summary>
        /// Car position
        /// </summary>
        public double posZ;
        /// <summary>
        /// Car speed
        /// </summary>
        public double speed;
    }
}
