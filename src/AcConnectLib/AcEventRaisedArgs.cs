using System;

namespace AcConnectLib
{
    /// <summary>
    /// Arguments of AcConnect.AcEventRaised
    /// </summary>
    public class AcEventRaisedArgs : EventArgs
    {
        /// <summary>
        /// Event received
        /// </summary>
        public readonly AcEvent AcEvent;

        public AcEventRaisedArgs(AcEvent acEvent)
        {
            AcEvent = acEvent;
        }
    }
}
