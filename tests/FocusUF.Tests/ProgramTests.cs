/*
 * Each test runs the program's Main through reflection against a temp devices file with two
 * cameras, then checks either Main's console output or the lines the file holds afterwards. The
 * constructor writes the file and points DIRECTSHOW_DEVICES at it before any Run call, so the
 * device enumerator reads these cameras.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace FocusUF.Tests
{
    // Runs the program's Main as a user would, against a devices file of its own with two cameras.
    public class ProgramTests
    {
        readonly string path = Path.GetTempFileName();

        public ProgramTests()
        {
            // Line indices that the asserts rely on: the Integrated Camera's Focus is at 2, and
            // the C920 header is at 3 with Focus, Exposure, WhiteBalance and Brightness at 4 to 7.
            File.WriteAllLines(path, new[]
            {
                "[Integrated Camera]",
                "Brightness 10 Manual -64 64 1 0 Manual",
                "Focus 5 Manual 0 100 1 0 Auto,Manual",
                "[HD Pro Webcam C920]",
                "Focus 30 Manual 0 250 5 0 Auto,Manual",
                "Exposure -5 Manual -11 -2 1 -6 Auto,Manual",
                "WhiteBalance 4000 Manual 2000 6500 1 4000 Auto,Manual",
                "Brightness 128 Manual -255 255 1 128 Manual",
            });
            Environment.SetEnvironmentVariable("DIRECTSHOW_DEVICES", path);
        }

        /// <summary>
        /// Console output is redirected before Main runs and is not restored, so only text printed
        /// during this call is returned. Main always gets all four arguments, even where a test
        /// ignores the value.
        /// </summary>
        static string Run(string device, string mode, string control, string value)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Type.GetType("FocusUF.Program, FocusUF").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { device, mode, control, value } });
            return output.ToString().Trim();
        }

        [Fact]
        public void SetStoresTheValueOnTheNamedCameraOnly()
        {
            Run("C920", "Set", "Focus", "40");

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("Focus 40 Manual 0 250 5 0 Auto,Manual", lines[4]);
            Assert.Equal("Focus 5 Manual 0 100 1 0 Auto,Manual", lines[2]);
        }

        [Fact]
        public void GetPrintsValueAndFlag()
        {
            Assert.Equal("{ \"type\":\"Brightness\", \"value\":\"128\",\"flag\":\"Manual\" }", Run("C920", "Get", "Brightness", "0"));
        }

        [Fact]
        public void GetRangePrintsRangeAndSupportedFlags()
        {
            // The expected "Auto, Manual" has a space from the enum's ToString, while the file
            // stores "Auto,Manual" because Set strips the spaces.
            Assert.Equal("{ \"type\":\"Exposure\", \"min\":\"-11\",\"max\":\"-2\",\"step\":\"1\",\"def\":\"-6\",\"flags\":\"Auto, Manual\" }",
                Run("C920", "GetRange", "Exposure", "0"));
        }

        [Fact]
        public void GetAllPrintsValueFlagAndRange()
        {
            Assert.Equal("{ \"type\":\"Focus\", \"value\":\"30\",\"flag\":\"Manual\", \"min\":\"0\",\"max\":\"250\",\"step\":\"5\",\"def\":\"0\",\"flags\":\"Auto, Manual\" }",
                Run("C920", "GetAll", "Focus", "0"));
        }

        [Fact]
        public void SetTurnsNegativeIntoAutoOnlyForFocusExposureAndWhiteBalance()
        {
            // The value 3 is expected to be stored as -3, which lies in the range -11 to -2.
            Run("C920", "Set", "Exposure", "3");
            Assert.Equal("Exposure -3 Manual -11 -2 1 -6 Auto,Manual", File.ReadAllLines(path)[5]);

            Run("C920", "Set", "Focus", "-1");
            Run("C920", "Set", "Exposure", "-1");
            Run("C920", "Set", "WhiteBalance", "-1");
            Run("C920", "Set", "Brightness", "-1");

            string[] lines = File.ReadAllLines(path);
            // Focus stays 30 because Set keeps the old value when the flags lack Manual.
            Assert.Equal("Focus 30 Auto 0 250 5 0 Auto,Manual", lines[4]);
            Assert.Equal("Exposure -3 Auto -11 -2 1 -6 Auto,Manual", lines[5]);
            Assert.Equal("WhiteBalance 4000 Auto 2000 6500 1 4000 Auto,Manual", lines[6]);
            Assert.Equal("Brightness -1 Manual -255 255 1 128 Manual", lines[7]);
        }

        [Fact]
        public void DeviceIsPickedByAnyCasePartOfItsNameLastMatchWinningElseTheFirst()
        {
            Assert.Contains("\"value\":\"128\"", Run("c920", "Get", "Brightness", "0"));
            // "Cam" matches both camera names, so the later C920 wins and gives 128. "Logitech"
            // matches neither, so the first camera gives 10.
            Assert.Contains("\"value\":\"128\"", Run("Cam", "Get", "Brightness", "0"));
            Assert.Contains("\"value\":\"10\"", Run("Logitech", "Get", "Brightness", "0"));
        }

        [Fact]
        public void GetOfAnUnknownControlThrows()
        {
            // Invoke wraps whatever Main throws, so the test checks the inner exception.
            var e = Assert.Throws<TargetInvocationException>(() => Run("C920", "Get", "Volume", "0"));
            Assert.IsType<ArgumentException>(e.InnerException);
        }
    }
}
