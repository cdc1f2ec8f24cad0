/*
 * Drives the GALDANIA camera driver end to end through ICamera, as a client program does, and
 * checks what the driver writes to the ASCOM profile, the images it returns and the windows it
 * opens. xUnit builds a new CameraTests instance for each test. Its constructor re-registers the
 * driver so that no saved value carries over, and Dispose disconnects. The Saved and Save helpers
 * read and write the driver's profile values directly, so a test can preset a setting before
 * connecting or check what the driver wrote. Windows that block the test thread, such as the setup
 * dialog and a modal message, are handled by WinForms timers whose ticks run inside that window's
 * message loop on the same thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ASCOM.Helper;
using ASCOM.Interface;
using Xunit;

// The driver, its windows and the camera are one of each: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCOM.GALDANIA
{
    // Each test starts from a freshly registered driver with no saved settings, and drives it as a client does.
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Profile key of the driver; under the empty name it holds the description that
        /// registration stores, as the first test checks.
        /// </summary>
        private const string DriverID = "ASCOM.GALDANIA.Camera";
        private const int Black = 20 + 120; // default gain + offset
        /// <summary>
        /// Typed as ICamera so that the tests reach only the interface members a client can use.
        /// </summary>
        private readonly ICamera C_Camera;

        public CameraTests()
        {
            // Unregistering first removes values left by an earlier test, such as a saved LimitBIN
            // or TECProtect, because unregistering drops every value of the driver, as the first
            // test shows.
            Camera.UnregisterASCOM(typeof(Camera));
            Camera.RegisterASCOM(typeof(Camera));
            C_Camera = new Camera();
        }

        /// <summary>
        /// xUnit calls this after each test; disconnecting hides the fast-setting window, so the
        /// next test starts with none shown.
        /// </summary>
        public void Dispose()
        {
            C_Camera.Connected = false;
        }

        private static Profile CameraProfile()
        {
            // Profile values are kept per device type, so this must be "Camera" or every read
            // under DriverID gives "".
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";
            return P;
        }

        private static string Saved(string name)
        {
            return CameraProfile().GetValue(DriverID, name, "");
        }

        private static void Save(string name, string value)
        {
            CameraProfile().WriteValue(DriverID, name, value);
        }

        private static FastSetting ShownFastSetting()
        {
            // Gives null once the window is hidden, which the connect test relies on after
            // disconnecting; more than one visible window would throw.
            return Application.OpenForms.OfType<FastSetting>().SingleOrDefault(f => f.Visible);
        }

        private int[,] Expose(short bin, int startX, int startY, int numX, int numY)
        {
            // Binning is set before the subframe, and the image is read straight after
            // StartExposure without polling ImageReady; the asserts that follow rely on this read
            // returning the finished frame.
            C_Camera.BinX = bin;
            C_Camera.BinY = bin;
            C_Camera.StartX = startX;
            C_Camera.StartY = startY;
            C_Camera.NumX = numX;
            C_Camera.NumY = numY;
            C_Camera.StartExposure(0.1, true);
            return (int[,])C_Camera.ImageArray;
        }

        private int[,] ExposeFullFrame(short bin)
        {
            // A full frame in binned pixels, e.g. bin 2 on a 3328 x 2030 sensor gives 1664 x 1015.
            return Expose(bin, 0, 0, C_Camera.CameraXSize / bin, C_Camera.CameraYSize / bin);
        }

        // Reads the image on another thread, so that a read that never returns fails instead of hanging.
        private static Exception ImageReadError(Func<object> read)
        {
            Task<object> reading = Task.Run(read);
            // Waits at most 3 s. A faulted task's Exception is an AggregateException, so
            // InnerException is what the read threw; a read that succeeds gives null.
            Assert.True(((IAsyncResult)reading).AsyncWaitHandle.WaitOne(3000), "the image read did not return");
            return reading.Exception?.InnerException;
        }

        // Shows the setup dialog, lets "user" act on it once it is open, then clicks OK.
        private void RunSetupDialog(Action<SetupDialogForm> user)
        {
            // A WinForms timer ticks through the message loop of the thread that started it, so
            // its ticks still arrive while SetupDialog below runs its modal loop on this thread.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                SetupDialogForm form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopping before calling user makes it run only once, even though later ticks
                // keep firing until the dialog closes.
                timer.Stop();
                user(form);
                // The accept button carries DialogResult.OK, so the click closes the dialog and
                // lets SetupDialog return.
                form.AcceptButton.PerformClick();
            };
            timer.Start();
            C_Camera.SetupDialog();
            timer.Dispose();
        }

        [Fact]
        public void RegisterKeepsTheDriverAndUnregisterRemovesItWithItsValues()
        {
            Assert.Equal("GALDANIA-ValtaNor", Saved(""));
            // A value written after registration must also go when the driver is unregistered.
            Save("Gain", "50");

            Camera.UnregisterASCOM(typeof(Camera));

            Assert.Equal("", Saved(""));
            Assert.Equal("", Saved("Gain"));
        }

        [Fact]
        public void SetupDialogShowsTheDefaultsThenSavesAndAppliesTheChoice()
        {
            // This first run happens while disconnected. Setting the track bar raises ValueChanged
            // at once, so the number label already shows 42 on the next line.
            RunSetupDialog(form =>
            {
                Assert.Equal(125, form.trackBarOffset.Value);
                Assert.True(form.radioButtonNormalSpeed.Checked);
                form.trackBarGain.Value = 42;
                Assert.Equal("42", form.labelGainNum.Text);
                form.checkLimitBIN.Checked = true;
            });
            // The choices are saved as plain text, with booleans in lower case.
            Assert.Equal("42", Saved("Gain"));
            Assert.Equal("true", Saved("LimitBIN"));

            // With LimitBIN saved as true, the connected camera reports a maximum binning of 2
            // instead of 4.
            C_Camera.Connected = true;
            Assert.Equal(2, C_Camera.MaxBinX);
            // While connected, the dialog shows the firmware text and disables three options but
            // leaves TEC protection enabled.
            RunSetupDialog(form =>
            {
                Assert.Equal("Ver2.0 FW:2-1-7", form.label1.Text);
                Assert.False(form.checkBoxOnly.Enabled || form.checkShowBar.Enabled || form.checkLimitBIN.Enabled);
                Assert.True(form.checkBoxTEC.Enabled);
            });
        }

        [Fact]
        public void ConnectLoadsTheDefaultsAndShowsTheFastSettingWindowUntilDisconnect()
        {
            C_Camera.Connected = true;

            Assert.True(C_Camera.Connected);
            // Connecting writes the default gain and offset to an empty profile.
            Assert.Equal("20", Saved("Gain"));
            Assert.Equal("120", Saved("Offset"));
            Assert.Equal(4, C_Camera.MaxBinX);
            Assert.Equal(3328, C_Camera.CameraXSize);
            // Without ShowProgressBar the window is 62 high; with it, 88, as the fast-setting test
            // checks.
            Assert.Equal(62, ShownFastSetting().Height);

            C_Camera.Connected = false;

            Assert.False(C_Camera.Connected);
            Assert.Null(ShownFastSetting());
        }

        [Fact]
        public void ExposureGivesAnImageOfTheExposureTime()
        {
            C_Camera.Connected = true;
            int[,] image = ExposeFullFrame(1);

            Assert.True(C_Camera.ImageReady);
            Assert.Equal(CameraStates.cameraIdle, C_Camera.CameraState);
            Assert.Equal(3328, image.GetLength(0));
            Assert.Equal(2030, image.GetLength(1));
            // 100 ms less the driver's 30 ms gives 7; each raw line holds two image lines.
            Assert.Equal(Black + 7, image[0, 0]);
            Assert.Equal(Black + 7 + 1014, image[3327, 2029]);
            // Read again, the image is the same: line 1 ends with raw line 0.
            Assert.Equal(Black + 7, image[3327, 1]);
            Assert.Equal(Black + 7, ((int[,])C_Camera.ImageArrayVariant)[3327, 1]);
            Assert.Equal(Black + 7, ((int[,])C_Camera.ImageArray)[3327, 1]);
            // The duration comes back as requested. The start time has no fraction or zone, so
            // ParseExact with this pattern throws on any other form; 60 s allows for a slow run.
            Assert.Equal(0.1, C_Camera.LastExposureDuration);
            DateTime started = DateTime.ParseExact(C_Camera.LastExposureStartTime, "yyyy-MM-ddTHH:mm:ss",
                CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 0, 60);
        }

        /// <summary>
        /// skippedLines is the count difference that the subframe's StartY of 100 makes: 50 at bin
        /// 1 and 100 at bins 2 and 4.
        /// </summary>
        [Theory]
        [InlineData(1, 50)]
        [InlineData(2, 100)]
        [InlineData(4, 100)]
        public void FullFrameAndSubframeReadTheirLines(short bin, int skippedLines)
        {
            C_Camera.Connected = true;
            C_Camera.BinX = bin;
            C_Camera.BinY = bin;
            C_Camera.NumX = 3328 / bin;
            C_Camera.NumY = 2030 / bin;
            C_Camera.StartExposure(0.1, true);
            // The full frame is read before Expose starts the subframe, so both arrays come from
            // separate exposures.
            int[,] full = (int[,])C_Camera.ImageArrayVariant;
            int[,] sub = Expose(bin, 40, 100, 200, 100);

            Assert.Equal(new[] { 3328 / bin, 2030 / bin }, new[] { full.GetLength(0), full.GetLength(1) });
            Assert.Equal(new[] { 200, 100 }, new[] { sub.GetLength(0), sub.GetLength(1) });
            Assert.Equal(full[1, 2] + skippedLines, sub[1, 2]);
            // The sampled edge pixels of the subframe read 0: the first and last columns and the
            // first two and last two lines.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 },
                new[] { sub[0, 50], sub[199, 50], sub[100, 0], sub[100, 1], sub[100, 98], sub[100, 99] });
        }

        [Fact]
        public void EffectiveAreaOnlyGivesTheSmallerFrameFromItsOffset()
        {
            // Saved before connecting, because the later asserts rely on the setting taking effect
            // at connect.
            Save("EffectiveAreaOnly", "true");
            C_Camera.Connected = true;

            Assert.Equal(3040, C_Camera.CameraXSize);
            Assert.Equal(2016, C_Camera.CameraYSize);
            int[,] image = ExposeFullFrame(1);
            Assert.Equal(new[] { 3040, 2016 }, new[] { image.GetLength(0), image.GetLength(1) });
            // The effective area adds 6 counts at bin 1 and half that, 3, at bin 2.
            Assert.Equal(Black + 7 + 6, image[0, 0]);
            image = ExposeFullFrame(2);
            Assert.Equal(new[] { 1520, 1008 }, new[] { image.GetLength(0), image.GetLength(1) });
            Assert.Equal(Black + 7 + 3, image[0, 0]);
        }

        [Fact]
        public void BinningOutsideTheLimitIsRefusedAndBin3TakesNoExposure()
        {
            // Binning outside 1 to 4 is refused even while disconnected.
            Assert.Throws<ASCOM_Exception>(() => C_Camera.BinX = 0);
            Assert.Throws<ASCOM_Exception>(() => C_Camera.BinY = 5);

            C_Camera.Connected = true;
            C_Camera.BinX = 3;
            bool messageShown = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            // Each tick closes every modal form it finds, so the StartExposure call below, which
            // shows such a window for bin 3, returns; messageShown proves the window appeared.
            timer.Tick += (sender, e) =>
            {
                foreach (Form message in Application.OpenForms.OfType<Form>().Where(f => f.Modal).ToList())
                {
                    messageShown = true;
                    message.Close();
                }
            };
            timer.Start();
            C_Camera.StartExposure(0.1, true);
            timer.Dispose();
            Assert.True(messageShown);
            Assert.False(C_Camera.ImageReady);
            Assert.Equal(CameraStates.cameraIdle, C_Camera.CameraState);

            C_Camera.Connected = false;
            // Saved while disconnected, so the reconnect that follows applies the 2x2 limit: bin 4
            // is refused and bin 2 is accepted.
            Save("LimitBIN", "true");
            C_Camera.Connected = true;
            Assert.Throws<ASCOM_Exception>(() => C_Camera.BinX = 4);
            C_Camera.BinX = 2;
        }

        [Fact]
        public void SubframeAndImageNeedAConnection()
        {
            Assert.Throws<NotConnectedException>(() => C_Camera.StartX = 10);
            Assert.Throws<NotConnectedException>(() => C_Camera.StartY);
            Assert.Throws<NotConnectedException>(() => C_Camera.NumX = 10);
            Assert.Throws<NotConnectedException>(() => C_Camera.NumY);
            Assert.Throws<NotConnectedException>(() => C_Camera.ImageReady);
            Assert.Throws<NotConnectedException>(() => C_Camera.CCDTemperature);
            // The ASCOM prefix is needed because using System also brings
            // System.InvalidOperationException into scope.
            Assert.Throws<ASCOM.InvalidOperationException>(() => C_Camera.ImageArray);
        }

        [Fact]
        public void StopReadsOutNowAndAbortDiscards()
        {
            C_Camera.Connected = true;
            C_Camera.BinX = 4;
            C_Camera.BinY = 4;
            // 832 x 507 is the full sensor at bin 4: 3328 / 4 and 2030 / 4, with the remainder
            // dropped.
            C_Camera.NumX = 832;
            C_Camera.NumY = 507;
            // Before any exposure, reading the image throws within the 3 s wait.
            Assert.IsType<ASCOM.InvalidOperationException>(ImageReadError(() => C_Camera.ImageArrayVariant));
            Stopwatch watch = Stopwatch.StartNew();
            C_Camera.StartExposure(6, true);
            Thread.Sleep(500);
            C_Camera.StopExposure();
            int[,] image = (int[,])C_Camera.ImageArray;
            Assert.InRange(watch.ElapsedMilliseconds, 500, 1500);
            // Stopping at about 500 ms gives about 47 counts (500 ms less 30, at 10 ms per count),
            // inside the 40 to 100 range, and the whole call must take well under the 6 s asked
            // for.
            Assert.InRange(image[0, 0], Black + 40, Black + 100);

            // Left alone, a 4.5 s exposure would begin its readout after about 0.5 s.
            C_Camera.StartExposure(4.5, true);
            Thread.Sleep(200);
            C_Camera.AbortExposure();
            // The 600 ms wait passes the point where the readout would have begun, so the asserts
            // also show that the abort cancelled the readout.
            Thread.Sleep(600);
            Assert.Equal(CameraStates.cameraIdle, C_Camera.CameraState);
            Assert.False(C_Camera.ImageReady);
            Assert.IsType<ASCOM.InvalidOperationException>(ImageReadError(() => C_Camera.ImageArray));
            // After the abort, a fresh 0.1 s exposure works again and gives the usual 7 counts.
            Assert.Equal(Black + 7, ExposeFullFrame(4)[0, 0]);
        }

        [Fact]
        public void CoolingRefusesABadTargetAndRegulatesWithinTheTecCap()
        {
            // The target is refused and the default of -10 stays, even while disconnected.
            Assert.Throws<InvalidValueException>(() => C_Camera.SetCCDTemperature = -300);
            Assert.Equal(-10, C_Camera.SetCCDTemperature);

            C_Camera.Connected = true;
            C_Camera.CoolerOn = true;
            double temperature = 0;
            // Each CCDTemperature read advances the regulation, so 200 reads let the sensor settle
            // at the target.
            for (int i = 0; i < 200; i++)
                temperature = C_Camera.CCDTemperature;
            Assert.Equal(-10, temperature, 3);
            // Power is the TEC level over 255 as a percentage plus 0.5: 210 / 255 x 100 + 0.5 is
            // about 82.85.
            Assert.Equal(210 / 255.0 * 100 + 0.5, C_Camera.CoolerPower, 3);
            // Off, the cooler gets no power and the sensor warms by a degree at each regulation step.
            C_Camera.CoolerOn = false;
            for (int i = 0; i < 10; i++)
                temperature = C_Camera.CCDTemperature;
            Assert.Equal(-5, temperature, 3);
            Assert.Equal(0.5, C_Camera.CoolerPower, 3);

            C_Camera.Connected = false;
            // With TEC protection the level is capped at 200 (about 78.93 %), so the sensor
            // settles between -8.5 and -8, short of -10.
            Save("TECProtect", "true");
            C_Camera.Connected = true;
            C_Camera.CoolerOn = true;
            for (int i = 0; i < 200; i++)
                temperature = C_Camera.CCDTemperature;
            Assert.InRange(temperature, -8.5, -8);
            Assert.Equal(200 / 255.0 * 100 + 0.5, C_Camera.CoolerPower, 3);

            C_Camera.SetCCDTemperature = -20;
            Assert.Equal(-20, C_Camera.SetCCDTemperature);
        }

        [Fact]
        public void PulseGuideHoldsIsPulseGuidingForThePulse()
        {
            C_Camera.Connected = true;
            // The call runs on its own thread so that IsPulseGuiding can be read 150 ms into the
            // 400 ms pulse; after Join the pulse is over and the flag must be false.
            Thread guiding = new Thread(() => C_Camera.PulseGuide(GuideDirections.guideNorth, 400));
            guiding.Start();
            Thread.Sleep(150);
            Assert.True(C_Camera.IsPulseGuiding);
            guiding.Join();
            Assert.False(C_Camera.IsPulseGuiding);
        }

        [Fact]
        public void FastSettingSwitchesTheSpeedSavesItAndShowsProgress()
        {
            Save("ShowProgressBar", "true");
            C_Camera.Connected = true;
            FastSetting window = ShownFastSetting();
            Assert.Equal(88, window.Height);
            Assert.Equal("Normal Speed", window.button1.Text);

            // The click only changes the button. ReadoutSpeed stays "0" until the next
            // CCDTemperature read, which saves it as "1".
            window.button1.PerformClick();
            Assert.Equal("High Speed", window.button1.Text);
            Assert.Equal("0", Saved("ReadoutSpeed"));
            _ = C_Camera.CCDTemperature;
            Assert.Equal("1", Saved("ReadoutSpeed"));

            ExposeFullFrame(4);
            Assert.Equal(CameraStates.cameraIdle, C_Camera.CameraState);
            Assert.Equal("cameraIdle", window.label1.Text);
            // The exposure thread leaves the bars to the window's own thread, which moves them when it next runs.
            Assert.Equal(0, window.progressBarDownload.Value);
            Application.DoEvents();
            Assert.Equal(window.progressBarDownload.Maximum, window.progressBarDownload.Value);
            // A maximum above 1 keeps the full-bar check from passing on a bar with nothing to
            // count.
            Assert.True(window.progressBarDownload.Maximum > 1);
        }

        [Fact]
        public void CameraDescribesItsSensorAndCapabilities()
        {
            // Fixed values that the driver reports for its sensor and capabilities, checked
            // without connecting.
            Assert.Equal("Northwind Imaging GALDANIA", C_Camera.Description);
            Assert.Equal(7.8, C_Camera.PixelSizeX);
            Assert.Equal(65535, C_Camera.MaxADU);
            Assert.True(C_Camera.CanStopExposure && C_Camera.CanAbortExposure && C_Camera.CanPulseGuide);
            Assert.False(C_Camera.CanAsymmetricBin || C_Camera.HasShutter);
        }
    }
}
