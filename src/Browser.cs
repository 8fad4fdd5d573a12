using System;
using System.Windows.Forms;

namespace Codriver
{
    /// <summary>
    /// Help window: the web site's index page
    /// </summary>
    public partial class Browser : Form
    {
        public Browser(string serverIpa)
        {
            InitializeComponent();
            webBrowser1.Navigate(String.Format("http://{0}/codriver/index.php", serverIpa));
        }

        /// <summary>
        /// Hides the window before it is destroyed: under Mono the destroy reaches the X server
        /// only with a later call on the display, which the program's threads may never make.
        /// </summary>
        private void Browser_FormClosed(object sender, FormClosedEventArgs e)
        {
            Hide();
        }
    }
}
