// An ASCOM client's part: "setup" registers the driver and opens its setup dialog;
// "<seconds> <bin>" connects, takes one light exposure, prints what came back and disconnects.
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ASCOM.Interface;

namespace ASCOM.GALDANIA
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Registers the driver with ASCOM before opening its dialog, and returns 0 without
            // connecting.
            if (args.Length == 1 && args[0] == "setup")
            {
                Camera.RegisterASCOM(typeof(Camera));
                new Camera().SetupDialog();
                return 0;
            }
            // Exit codes: 2 for bad usage, 1 when no image came back, 0 on success.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe setup | Example.exe <seconds> <bin>");
                return 2;
            }
            // The invariant culture makes "0.5" parse with a dot in every locale; text that does
            // not parse throws and ends the program.
            double seconds = double.Parse(args[0], CultureInfo.InvariantCulture);
            short bin = short.Parse(args[1]);

            ICamera camera = new Camera();
            // Connect first: while disconnected, the subframe setters throw NotConnectedException.
            camera.Connected = true;
            camera.BinX = bin;
            camera.BinY = bin;
            // Integer division gives the full sensor in binned pixels, e.g. 2030 lines at bin 4
            // give 507 and leave out the last 2.
            camera.NumX = camera.CameraXSize / bin;
            camera.NumY = camera.CameraYSize / bin;
            camera.StartX = 0;
            camera.StartY = 0;
            camera.StartExposure(seconds, true);
            while (!camera.ImageReady && camera.CameraState != CameraStates.cameraIdle
                && camera.CameraState != CameraStates.cameraError)
            {
                Console.WriteLine(camera.CameraState + ", CCD " + camera.CCDTemperature.ToString("0.0") + " C");
                // Polls every 250 ms; DoEvents lets the windows on this STA thread handle their
                // messages while the loop waits.
                Application.DoEvents();
                Thread.Sleep(250);
            }
            if (!camera.ImageReady)
            {
                Console.WriteLine("The camera took no exposure.");
                camera.Connected = false;
                return 1;
            }

            // Dimension 0 is X and dimension 1 is Y, so GetLength(0) is the width.
            int[,] image = (int[,])camera.ImageArray;
            int width = image.GetLength(0), height = image.GetLength(1);
            int min = int.MaxValue, max = int.MinValue;
            double sum = 0;
            foreach (int pixel in image)
            {
                min = Math.Min(min, pixel);
                max = Math.Max(max, pixel);
                // The sum is kept in a double because a full frame of 3328 x 2030 pixels at 65535
                // each would overflow an int.
                sum += pixel;
            }
            Console.WriteLine("image " + width + " x " + height + ": min " + min + ", mean "
                + (sum / (width * height)).ToString("0.0") + ", max " + max);
            Console.WriteLine("started " + camera.LastExposureStartTime + " UTC, " + camera.LastExposureDuration + " s");
            Console.WriteLine("CCD " + camera.CCDTemperature.ToString("0.0") + " C, cooler power "
                + camera.CoolerPower.ToString("0.0") + " %");
            camera.PulseGuide(GuideDirections.guideNorth, 100);
            camera.Connected = false;
            return 0;
        }
    }
}
