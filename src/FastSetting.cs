/*
 * A window with one toggle button: each click flips Common.C_ReadoutSpeed between 0 and 1,
 * repaints the button red for 1 or green for 0, and sets FastSettingChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.GALDANIA
{
    public partial class FastSetting : Form
    {
        public FastSetting()
        {
            InitializeComponent();
        }

        // Switches the readout speed between Normal (0) and High (1); the next CCDTemperature read saves it.
        private void button1_Click(object sender, EventArgs e)
        {
            // Only 0 counts as Normal, so any other value, not just 1, resets to 0 on the click.
            if (Common.C_ReadoutSpeed == 0)
            {
                Common.C_ReadoutSpeed = 1;
                button1.BackColor = Color.FromArgb(255, 128, 128);
                button1.Text = "High Speed";
            }
            else
            {
                Common.C_ReadoutSpeed = 0;
                button1.BackColor = Color.FromArgb(128, 255, 128);
                button1.Text = "Normal Speed";
            }
            Common.FastSettingChanged = true;
        }
    }
}
