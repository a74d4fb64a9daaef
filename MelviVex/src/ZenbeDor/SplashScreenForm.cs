using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ZenbeDor {
	// splash screen shown on a thread of its own while Main goes on
	public class SplashScreenForm : Form {
		private static SplashScreenForm splash = null;
		private static volatile string statusText = "";
		private static volatile bool closing = false;

		private Label lblStatus;
		private System.Windows.Forms.Timer timer;
		private double opacityStep;
		private double finalOpacity;

		// fades in from initialOpacity to finalOpacity (in percent) over displayMins milliseconds
		public static void ShowAsyncSplash(int displayMins, double initialOpacity, int finalOpacity) {
			if(splash != null)
				return;
			closing = false;
			// the caller's thread, which runs the main form, keeps the forms' synchronization context
			if(!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			Thread thread = new Thread(delegate() {
				splash = new SplashScreenForm(displayMins, initialOpacity, finalOpacity / 100.0);
				Application.Run(splash);
				splash = null;
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static string StatusText {
			set { statusText = value; }
		}

		public static void CloseAsyncSplash() {
			closing = true;
		}

		private SplashScreenForm(int displayMins, double initialOpacity, double finalOpacity) {
			this.finalOpacity = finalOpacity;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			ClientSize = new Size(360, 160);
			BackColor = SystemColors.Highlight;
			Opacity = initialOpacity;
			Label lblTitle = new Label();
			lblTitle.Text = "GY Sitemapper";
			lblTitle.Font = new Font(Font.FontFamily, 20, FontStyle.Bold);
			lblTitle.ForeColor = SystemColors.HighlightText;
			lblTitle.SetBounds(0, 30, 360, 50);
			lblTitle.TextAlign = ContentAlignment.MiddleCenter;
			lblStatus = new Label();
			lblStatus.ForeColor = SystemColors.HighlightText;
			lblStatus.SetBounds(0, 110, 360, 30);
			lblStatus.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(lblTitle);
			Controls.Add(lblStatus);
			timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			opacityStep = (finalOpacity - initialOpacity) * timer.Interval / Math.Max(displayMins, timer.Interval);
			timer.Tick += new EventHandler(OnTick);
			timer.Start();
		}

		private void OnTick(object sender, EventArgs e) {
			if(closing) {
				timer.Stop();
				Close();
				return;
			}
			lblStatus.Text = statusText;
			if(Opacity < finalOpacity)
				Opacity = Math.Min(finalOpacity, Opacity + opacityStep);
		}
	}
}
