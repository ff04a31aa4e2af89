using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace util.Tests
{
    public class TrayTests
    {
        private static (int left, int top) PositionFor(string trayRect, string dpi)
        {
            Environment.SetEnvironmentVariable("WINAPI_TRAY_RECT", trayRect);
            Environment.SetEnvironmentVariable("WINAPI_DPI", dpi);
            try
            {
                Tray.GetPosition(300, 200, out int left, out int top);
                return (left, top);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINAPI_TRAY_RECT", null);
                Environment.SetEnvironmentVariable("WINAPI_DPI", null);
            }
        }

        [Fact]
        public void BesideTheTrayOfATaskbarAlongTheBottom()
        {
            Rectangle s = Screen.PrimaryScreen.Bounds;
            // Notification area 200x40 at the right end: centre (W-100, H-20), bottom-right quadrant of a bar,
            // so the window's right edge meets the centre and its bottom the area's top.
            var pos = PositionFor($"{s.Right - 200},{s.Bottom - 40},{s.Right - 1},{s.Bottom - 1}", "96");
            Assert.Equal((s.Right - 100 - 300, s.Bottom - 40 - 200), pos);
        }

        [Fact]
        public void BesideTheTrayOfATaskbarDownTheLeftAt144Dpi()
        {
            Rectangle s = Screen.PrimaryScreen.Bounds;
            // Notification area 60x300 at the bottom of the left side: centre (30, H-150), bottom-left quadrant
            // of a column, so the window starts at the area's right edge (x=60) and its bottom is at the centre
            // height less 200 * 1.5; both are then divided by the scale 1.5.
            var pos = PositionFor($"0,{s.Bottom - 300},59,{s.Bottom - 1}", "144");
            Assert.Equal((40, (int)((s.Bottom - 150 - 300) / 1.5)), pos);
        }
    }
}
