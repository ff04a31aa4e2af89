/*
 * Works out where a popup window of a given size should go so it sits beside the taskbar's
 * notification area. GetPosition drives the work: GetTrayRelativePos finds the tray window through
 * Win32 calls, picks the screen quadrant holding the tray's centre and returns an anchor point
 * just off the tray. GetPosition then moves that anchor by the DPI-scaled window size, keeps it on
 * the screen and converts it back to unscaled units.
 */
namespace util {
	internal class Tray {
		private struct position {
			public int x, y;
			/// <summary>
			/// The placement is the screen quadrant holding the tray, which sets which corner of
			/// the popup touches the anchor.
			/// </summary>
			public placement placement;
			public override string ToString() {
				return $"(x={x},y={y},p={placement})";
			}
		}
		private enum placement { TOPLEFT, TOPRIGHT, BOTTOMLEFT, BOTTOMRIGHT, }

		public static void GetPosition(int width, int height, out int r_left, out int r_top) {
			position trayPos = GetTrayRelativePos();
			System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(trayPos.x, trayPos.y));
			double dpiScaleX, dpiScaleY;
			GetDpiScale(scr, out dpiScaleX, out dpiScaleY);

			double x = -1, y = -1;
			switch (trayPos.placement) {
			case placement.TOPLEFT:
				x = trayPos.x;
				y = trayPos.y;
				break;
			case placement.TOPRIGHT:
				// On the right half the popup's right edge meets the anchor, so its scaled width
				// is taken off x.
				x = trayPos.x-(width*dpiScaleX);
				y = trayPos.y;
				break;
			case placement.BOTTOMLEFT:
				x = trayPos.x;
				y = trayPos.y-(height*dpiScaleY);
				break;
			case placement.BOTTOMRIGHT:
				x = trayPos.x-(width*dpiScaleX);
				y = trayPos.y-(height*dpiScaleY);
				break;
			}

			// The value is clamped to at least 0 and to at most the screen's right edge minus the
			// width, then divided by the scale. Example: anchor x 1900, width 300, scale 1.5 gives
			// 1450, which becomes 966 if the clamp doesn't apply.
			r_left = (int) (System.Math.Max(0, System.Math.Min(x, scr.Bounds.Left+scr.Bounds.Width-width)) / dpiScaleX);
			r_top = (int) (System.Math.Max(0, System.Math.Min(y, scr.Bounds.Top+scr.Bounds.Height-height)) / dpiScaleY);
		}

		private static System.IntPtr GetTrayHandle() {
			System.IntPtr hwnd = winapi.FindWindow("Shell_TrayWnd", null);
			// Returns zero if the taskbar window isn't found; otherwise it returns the
			// notification-area child found under it.
			if (hwnd.Equals(System.IntPtr.Zero)) return System.IntPtr.Zero;
			return winapi.FindWindowEx(hwnd, System.IntPtr.Zero, "TrayNotifyWnd", null);
		}
		private static System.Drawing.Rectangle GetTrayRectangle() {
			winapi.RECT lpRect;
			winapi.GetWindowRect(GetTrayHandle(), out lpRect);
			return new System.Drawing.Rectangle(new System.Drawing.Point(lpRect.left, lpRect.top), new System.Drawing.Size(lpRect.right-lpRect.left+1, lpRect.bottom-lpRect.top+1));
		}
		private static position GetTrayRelativePos() {
			System.Drawing.Rectangle trayRect = GetTrayRectangle();
			// The tray's centre point decides both the screen and the quadrant.
			System.Drawing.Point trayPos = new System.Drawing.Point(trayRect.X + trayRect.Width/2, trayRect.Y + trayRect.Height/2);
			System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.FromPoint(trayPos);

			int x = 0, y = 0;
			placement placement = placement.BOTTOMRIGHT;
			// A tray wider than it is tall is treated as lying along a horizontal bar.
			bool trayIsBar = trayRect.Width > trayRect.Height;
			System.Drawing.Point scrMid = new System.Drawing.Point(scr.Bounds.X + scr.Bounds.Width/2, scr.Bounds.Y + scr.Bounds.Height/2);

			placement = trayPos.X<scrMid.X? (trayPos.Y<scrMid.Y? placement.TOPLEFT: placement.BOTTOMLEFT): (trayPos.Y<scrMid.Y? placement.TOPRIGHT: placement.BOTTOMRIGHT);
			switch (placement) {
			// For a horizontal bar the anchor is the tray's centre x, placed below a top bar or at
			// the top edge of a bottom bar. For a vertical bar the anchor is the tray's centre y,
			// placed to the side of the bar that faces the screen centre.
			case placement.TOPLEFT:		x = trayIsBar? trayPos.X: (trayRect.X + trayRect.Width); y = trayIsBar? (trayRect.Y + trayRect.Height): trayPos.Y; break;
			case placement.TOPRIGHT:	x = trayIsBar? trayPos.X: (trayRect.X); y = trayIsBar? (trayRect.Y + trayRect.Height): trayPos.Y; break;
			case placement.BOTTOMLEFT:	x = trayIsBar? trayPos.X: (trayRect.X + trayRect.Width); y = trayIsBar? trayRect.Y: trayPos.Y; break;
			case placement.BOTTOMRIGHT:	x = trayIsBar? trayPos.X: (trayRect.X); y = trayIsBar? trayRect.Y: trayPos.Y; break;
			}
			return new position{x=x,y=y,placement=placement};
		}

		private static void GetDpiScale(System.Windows.Forms.Screen scr, out double dsx, out double dsy) {
			// The scale stays at 1, which is 96 DPI, if any of the calls throws. A reading of 144
			// DPI gives 1.5.
			dsx = dsy = 1;
			try {
				uint dpiX=0, dpiY=0;
				winapi.GetDpiForMonitor(winapi.MonitorFromPoint(new System.Drawing.Point(scr.Bounds.Left+1, scr.Bounds.Top+1), 2), 0, out dpiX, out dpiY);
				dsx = dpiX/96.0;
				dsy = dpiY/96.0;
			} catch {}
		}
	}
}
