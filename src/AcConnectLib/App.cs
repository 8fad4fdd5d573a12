namespace AcConnectLib
{
    /// <summary>
    /// The app's window inside the game
    /// </summary>
    public class App
    {
        /// <summary>
        /// Connection
        /// </summary>
        private readonly AcConnect _acConnect;
        /// <summary>
        /// Window name
        /// </summary>
        private readonly string _name;

        public App(AcConnect acConnect, string name)
        {
            _acConnect = acConnect;
            _name = name;
        }

        public void SetSize(double width, double height)
        {
            _acConnect.Send(new AcData { method = (int)AcMethod.SetSize, control = _name, doubles = new[] { width, height } });
        }

        public void SetTitle(string title)
        {
            _acConnect.Send(new AcData { method = (int)AcMethod.SetTitle, control = _name, text = title });
        }

        /// <summary>
        /// The game-side app answers with event 6
        /// </summary>
        public void GetTrackConfiguration()
        {
            _acConnect.Send(new AcData { method = (int)AcMethod.GetTrackConfiguration, control = _name });
        }
    }
}
