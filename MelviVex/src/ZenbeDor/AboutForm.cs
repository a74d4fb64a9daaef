using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeDor {
	// the About dialog: the program's name and version
	public class AboutForm : Form {
		public AboutForm() {
			Text = "About GY Sitemapper";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 130);
			Label lblName = new Label();
			lblName.Text = "GY Sitemapper\r\nVersion " + typeof(AboutForm).Assembly.GetName().Version;
			lblName.SetBounds(16, 16, 268, 50);
			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(112, 88, 75, 23);
			Controls.Add(lblName);
			Controls.Add(btnOK);
			AcceptButton = btnOK;
		}
	}
}
