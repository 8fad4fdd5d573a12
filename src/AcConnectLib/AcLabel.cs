/*
 * Label control: the constructor sends AddLabel to its window, and each setter sends one AcData
 * through the inherited Send, which stamps the label's name as the control.
 */
namespace AcConnectLib
{
    /// <summary>
    /// A label
    /// </summary>
    public class AcLabel : AcControl
    {
        /// <summary>
        /// The AddLabel call is sent from the base constructor, before any setter can run.
        /// </summary>
        public AcLabel(AcConnect acConnect, string window, string name, string text)
            : base(acConnect, AcMethod.AddLabel, window, name, text)
        {
        }

        /// <summary>
        /// Red, green, blue and alpha from 0 to 1
        /// </summary>
        public void SetFontColor(double r, double g, double b, double a)
        {
            // The colour goes as four doubles in r, g, b, a order; opaque red is 1, 0, 0, 1.
            Send(new AcData { method = (int)AcMethod.SetFontColor, doubles = new[] { r, g, b, a } });
        }

        public void SetFontSize(int size)
        {
            // The size is the only element of ints.
            Send(new AcData { method = (int)AcMethod.SetFontSize, ints = new[] { size } });
        }

        public void SetText(string text)
        {
            Send(new AcData { method = (int)AcMethod.SetText, text = text });
        }

        /// <summary>
        /// 1 shows, 0 hides
        /// </summary>
        public void SetVisible(int visible)
        {
            Send(new AcData { method = (int)AcMethod.SetVisible, ints = new[] { visible } });
        }
    }
}
