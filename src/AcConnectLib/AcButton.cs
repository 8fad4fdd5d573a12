namespace AcConnectLib
{
    /// <summary>
    /// A button; a press arrives as event 3 with its name
    /// </summary>
    public class AcButton : AcControl
    {
        public AcButton(AcConnect acConnect, string window, string name, string text)
            : base(acConnect, AcMethod.AddButton, window, name, text)
        {
        }
    }
}
