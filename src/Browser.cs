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
    }
}
