/*
 * Checks that AnimatedNotifyIcon's animation moves its clip to the next frame while this thread's
 * messages are pumped, and that starting an animation without a clip throws ApplicationException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dalnerix.LORDAVEL.Offline.Utils;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class AnimatedNotifyIconTests
    {
        [Fact]
        public void Animation_StepsThroughFramesUntilStopped_AndNeedsAClip()
        {
            // A two-frame animated GIF (1x1: black, then white).
            var clip = new Bitmap(new MemoryStream(Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH/C05FVFNDQVBFMi4wAwEAAAAh+QQACgAAACwAAAAAAQABAAACAkQBACH5BAAKAAAALAAAAAABAAEAAAICTAEAOw==")));
            using (var icon = new AnimatedNotifyIcon("Administrator oddziałów", SystemIcons.Application, clip, null))
            {
                icon.StartAnimation();
                // The timer (100 ms) moves the clip to its next frame: the white one comes first.
                bool white = false;
                // Polls every 10 ms for up to 3 seconds. DoEvents runs this thread's queued
                // messages between checks.
                for (DateTime end = DateTime.Now.AddSeconds(3); !white && DateTime.Now < end; System.Threading.Thread.Sleep(10))
                {
                    Application.DoEvents();
                    // Compares ARGB values because Color equality also compares names, and a pixel
                    // read back is never the named Color.White.
                    white = clip.GetPixel(0, 0).ToArgb() == Color.White.ToArgb();
                }
                // Stopped before asserting; the using block disposes the icon either way.
                icon.StopAnimation();
                Assert.True(white);
            }
            using (var icon = new AnimatedNotifyIcon("Administrator oddziałów", SystemIcons.Application, null, null))
                Assert.Throws<ApplicationException>(() => icon.StartAnimation());
        }
    }
}
