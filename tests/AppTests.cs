/*
 * Runs App through Plugin under xUnit and reads what the device and page print to the console: one
 * draw per frame, the slider values moving by 0.005 each frame, registers c0 to c3 matching the
 * transform built for the current size, and an unhandled error reaching standard error as a single
 * script. Each test makes a fresh Plugin and disposes it, which raises Exit and clears the pending
 * storyboards and surfaces. State still carries over from one test to the next.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Media.Animation;
using _20110507LT;
using Xunit;

// State and the graphics device are static and shared by every run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives App through the plug-in, as the example does.
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void AFrameDrawsTheCube()
        {
            using (var plugin = new Plugin(new App()))
            {
                // The frame draws after this call, so the size is set before the transform is
                // computed.
                plugin.Resize(800, 600);
                // The device draws only with both shaders set; the placeholder image is 16 x 8.
                Assert.StartsWith("DrawPrimitives TriangleList 0 12 16x8 c0-c3: ", Assert.Single(Captured(plugin.Frame)));
            }
        }

        [Fact]
        public void EachFrameTurnsTheCube()
        {
            using (var plugin = new Plugin(new App()))
            {
                // State is static and carries over from earlier tests, so the test checks the
                // change from these values, not fixed numbers.
                float yaw = State.sliderYawVal;
                float pitch = State.sliderPitchVal;
                Captured(plugin.Frame);
                Assert.Equal(yaw + 0.005f, State.sliderYawVal);
                Assert.Equal(pitch + 0.005f, State.sliderPitchVal);

                // The storyboard begins again from its own Completed handler.
                Captured(plugin.Frame);
                Assert.Equal(yaw + 0.005f + 0.005f, State.sliderYawVal);
            }
        }

        [Fact]
        public void EachSizeSetsItsProjection()
        {
            using (var plugin = new Plugin(new App()))
            {
                plugin.Resize(800, 600);
                AssertTransform(Captured(plugin.Frame), 800f / 600f);
                // The aspect ratio changes from 800/600 ≈ 1.333 to 400/600 ≈ 0.667. Only the
                // following frame has to show the new projection.
                plugin.Resize(400, 600);
                AssertTransform(Captured(plugin.Frame), 400f / 600f);
            }
        }

        [Fact]
        public void AnUnhandledErrorGoesToThePageAsOneScript()
        {
            using (var plugin = new Plugin(new App()))
            {
                var storyboard = new Storyboard();
                // The message contains a backslash, double quotes and a newline, so the script's
                // escaping can be checked: a\b "c" NL d must come out as a\\b 'c'\nd.
                storyboard.Completed += (o, e) => throw new InvalidOperationException("a\\b \"c\"" + Environment.NewLine + "d");
                storyboard.Begin();

                // The page's Eval writes to standard error, so this capture takes Error instead of
                // Out.
                string script = Assert.Single(Captured(plugin.Frame, error: true));
                Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application a\\\\b 'c'\\nd   at ", script);
                Assert.Contains("\\n   at ", script);
                Assert.EndsWith("\");", script);
            }
        }

        private static void AssertTransform(string[] lines, float aspectRatio)
        {
            // The expected transform is world times view times projection, in the row-vector order
            // that System.Numerics shares with XNA. The camera is at (0,0,8), the field of view is
            // π/4, and the near and far planes are 1 and 100.
            Matrix4x4 expected = Matrix4x4.CreateFromYawPitchRoll(State.sliderYawVal, State.sliderPitchVal, State.sliderRollVal)
                * Matrix4x4.CreateLookAt(new Vector3(0, 0, 8), Vector3.Zero, Vector3.UnitY)
                * Matrix4x4.CreatePerspectiveFieldOfView(MathF.PI / 4, aspectRatio, 1, 100);
            // The 16 numbers follow "c0-c3: " and are printed with F6, so each is rounded within
            // 5e-7, which fits inside the 1e-5 tolerance.
            float[] registers = Assert.Single(lines).Split("c0-c3: ")[1].Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            // c0 holds the first row.
            Assert.Equal(Enumerable.Range(0, 16).Select(i => expected[i / 4, i % 4]), registers, (a, b) => Math.Abs(a - b) < 1e-5f);
        }

        /// <summary>
        /// This swaps in a writer for Out or Error and restores the previous one in finally, so a
        /// throwing action leaves the console as it was.
        /// </summary>
        private static string[] Captured(Action action, bool error = false)
        {
            TextWriter original = error ? Console.Error : Console.Out;
            var writer = new StringWriter();
            if (error)
            {
                Console.SetError(writer);
            }
            else
            {
                Console.SetOut(writer);
            }
            try
            {
                action();
            }
            finally
            {
                if (error)
                {
                    Console.SetError(original);
                }
                else
                {
                    Console.SetOut(original);
                }
            }
            // RemoveEmptyEntries drops the empty piece after the final newline, so one printed
            // line gives exactly one entry.
            return writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
