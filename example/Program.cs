using System;
using System.Windows.Forms;
using LANLETIX.DataCollection.EZConfig;

// Shows an EZConfig message of the command lines given as arguments, one bar code page at a time.
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Form form = new Form();
		form.Text = "EZConfig";
		form.ClientSize = new System.Drawing.Size(400, 400);
		EZConfigControl control = new EZConfigControl();
		control.Dock = DockStyle.Fill;
		foreach (string arg in args)
			control.AddCommandLine(arg, EZC_CmdFlags.NONE);
		form.Controls.Add(control);
		Application.Run(form);
	}
}
