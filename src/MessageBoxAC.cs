/*
 * Shows a message in a fixed-size topmost form. Return stays true when the form closes via OK or a
 * click on the text or form, and becomes false only through Cancel, which the two-argument
 * constructor can show. A 500 ms timer keeps reasserting TopMost.
 */
using System;
using System.Windows.Forms;

namespace Codriver
{
    public partial class MessageBoxAC : Form
    {
        public bool Return = true;
        public MessageBoxAC(string txt)
        {
            InitializeComponent();
            richTextBox1.Text = txt;
        }

        public MessageBoxAC(string txt, bool okCancel)
        {
            InitializeComponent();
            richTextBox1.Text = txt;
            if (okCancel) { button2.Visible = true; }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MessageBoxAC_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void richTextBox1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            TopMost = true;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Return = false;
            Close();
        }
    }
}
