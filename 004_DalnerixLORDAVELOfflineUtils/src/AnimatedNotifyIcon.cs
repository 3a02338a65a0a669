using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
	/// <summary>
	/// Provides an animated icon in the Windows System Tray.
	/// </summary>
	public class AnimatedNotifyIcon : IDisposable
	{
		/// <summary>
		/// Wraps a NotifyIcon and steps through the time frames of a multi-frame bitmap on a
		/// WinForms timer to animate the tray icon.
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private Bitmap animationIcons;
		private System.Windows.Forms.Timer timer;
		private int currentIndex;
		private Icon defaultIcon;

		/// <summary>
		/// Icon.FromHandle does not take ownership of the handle, so each handle from GetHicon has
		/// to be freed here.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		extern static bool DestroyIcon(IntPtr hIcon);

		public event EventHandler DoubleClick;

		public bool Visible
		{
			get { return this.notifyIcon.Visible; }
			set { this.notifyIcon.Visible = value; }
		}

		// PUBLIC METHODS -------------------------------------------------------------

		/// <summary>
		/// Create an instance of the Animated NotifyIcon. 
		/// </summary>
		/// <param name="text">Text for tool tip when icon is hovered over with mouse.</param>
		/// <param name="icon">The starting icon to display. It is recommneded that this icon is the first frame of the icon animation.</param>
		/// <param name="menu">The context menu when an icon is right-clicked.</param>
		public AnimatedNotifyIcon(string text, Icon icon, System.Drawing.Bitmap image,
			ContextMenuStrip menu)
		{
			this.notifyIcon = new System.Windows.Forms.NotifyIcon();
			this.notifyIcon.Text = text;
			this.notifyIcon.Icon = icon;
			this.defaultIcon = icon;
			this.animationIcons = image;

			this.notifyIcon.ContextMenuStrip = menu;
			this.notifyIcon.DoubleClick += new EventHandler(NotifyIconDoubleClicked);

			this.timer = new System.Windows.Forms.Timer();
			// 100 ms gives ten frame changes a second.
			this.timer.Interval = 100; //Default interval
			this.timer.Tick += new EventHandler(TimerTick);
		}

		protected virtual void OnDoubleClick(EventArgs e)
		{
			if (DoubleClick != null)
				DoubleClick(this, e);
		}

		/// <summary>
		/// Start the animation.
		/// </summary>
		public void StartAnimation()
		{
			// The clip comes only from the constructor image, so a null image there makes every
			// start throw.
			if(this.animationIcons==null)
			{
				throw new ApplicationException("Animation clip not set with SetAnimationClip");
			}

			this.timer.Start();
		}

		/// <summary>
		/// Stop the animation 
		/// </summary>
		public void StopAnimation()
		{
			this.timer.Stop();
			// Restores the constructor icon so the tray does not stay on whatever frame was
			// showing at the stop.
			this.notifyIcon.Icon = this.defaultIcon;
		}

		/// <summary>
		/// Dispose this instance of the AnimatedNotifyIcon
		/// </summary>
		public void Dispose()
		{
			this.timer.Dispose();
			this.notifyIcon.Dispose();
			if (this.animationIcons != null)
				this.animationIcons.Dispose();
		}


		// PRIVATE METHODS ------------------------------------------------------------------------

		public void NotifyIconDoubleClicked(Object sender, EventArgs e)
		{
			this.OnDoubleClick(e);
		}

		private void TimerTick(Object sender, EventArgs e) 
		{
			// With 4 frames, currentIndex runs 1, 2, 3, 0, 1 and so on, wrapping after the last
			// frame.
			if (this.currentIndex < this.animationIcons.GetFrameCount(FrameDimension.Time) - 1)
			{
				this.currentIndex = this.currentIndex + 1;
			}
			else
			{
				this.currentIndex = 0;
			}

			this.animationIcons.SelectActiveFrame(FrameDimension.Time, this.currentIndex);
			IntPtr hIcon = this.animationIcons.GetHicon();
			this.notifyIcon.Icon = Icon.FromHandle(hIcon);
			DestroyIcon(hIcon);
		}
	}
}
