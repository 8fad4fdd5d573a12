namespace AcConnectLib
{
    /// <summary>
    /// A control of the app's window; each call sends one AcData
    /// </summary>
    public abstract class AcControl
    {
        /// <summary>
        /// Connection
        /// </summary>
        private readonly AcConnect _acConnect;
        /// <summary>
        /// Control name
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Adds the control to the window
        /// </summary>
        protected AcControl(AcConnect acConnect, AcMethod add, string window, string name, string text)
        {
            _acConnect = acConnect;
            _name = name;
            _acConnect.Send(new AcData { method = (int)add, control = name, window = window, text = text });
        }

        public void SetPosition(double x, double y)
        {
            Send(new AcData { method = (int)AcMethod.SetPosition, doubles = new[] { x, y } });
        }

        public void SetSize(double width, double height)
        {
            Send(new AcData { method = (int)AcMethod.SetSize, doubles = new[] { width, height } });
        }

        public void SetBackgroundTexture(string file)
        {
            Send(new AcData { method = (int)AcMethod.SetBackgroundTexture, text = file });
        }

        /// <summary>
        /// Sends a call to this control
        /// </summary>
        protected void Send(AcData acData)
        {
            acData.control = _name;
            _acConnect.Send(acData);
        }
    }
}
