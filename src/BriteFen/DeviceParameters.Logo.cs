using System;
using System.Drawing;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class DeviceParameters
    {
        /// <summary>
        /// Shows the logo dialog with the version text, without waiting for it; it closes itself
        /// after three seconds while the host's message loop runs, or when clicked. The logo is a
        /// blank placeholder.
        /// </summary>
        public void ShowLogoDialog(string p_Message)
        {
            Form dialog = new Form();
            PictureBox logo = new PictureBox();
            Label message = new Label();
            Timer closeTimer = new Timer();

            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterScreen;
            dialog.ClientSize = new Size(320, 160);
            dialog.ShowInTaskbar = false;
            dialog.Text = p_Message;
            logo.SetBounds(10, 10, 300, 100);
            logo.BackColor = Color.White;
            message.SetBounds(10, 120, 300, 30);
            message.TextAlign = ContentAlignment.MiddleCenter;
            message.Text = p_Message;
            dialog.Controls.Add(logo);
            dialog.Controls.Add(message);
            dialog.Click += delegate { dialog.Close(); };
            closeTimer.Interval = 3000;
            closeTimer.Tick += delegate { closeTimer.Dispose(); dialog.Close(); };
            closeTimer.Start();
            dialog.Show();
            Application.DoEvents();
        }
    }
}
