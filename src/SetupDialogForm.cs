/*
 * Setup window for gain and offset: each track bar's ValueChanged handler copies the bar's integer
 * value into its own label, so the number shown follows the slider as it moves.
 */
using System;
using System.Windows.Forms;

namespace ASCOM.GALDANIA
{
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm()
        {
            InitializeComponent();
        }

        private void trackBarGain_ValueChanged(object sender, EventArgs e)
        {
            labelGainNum.Text = trackBarGain.Value.ToString();
        }

        private void trackBarOffset_ValueChanged(object sender, EventArgs e)
        {
            labelOffsetNum.Text = trackBarOffset.Value.ToString();
        }
    }
}
