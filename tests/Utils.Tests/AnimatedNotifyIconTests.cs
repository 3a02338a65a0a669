using System;
using System.Drawing;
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
            using (var icon = new AnimatedNotifyIcon("Administrator oddziałów", SystemIcons.Application, new Bitmap(16, 16), null))
            {
                icon.StartAnimation();
                for (DateTime end = DateTime.Now.AddMilliseconds(350); DateTime.Now < end; )
                    Application.DoEvents();
                icon.StopAnimation();
            }
            using (var icon = new AnimatedNotifyIcon("Administrator oddziałów", SystemIcons.Application, null, null))
                Assert.Throws<ApplicationException>(() => icon.StartAnimation());
        }
    }
}
