using System;
using System.Drawing;
using System.Windows.Forms;
using SmartControls;

namespace ReaderTest
{
	/// <summary>
	/// Example host: the contact control and the poll control side by side, joined as an owner
	/// joins them. The first argument, when given, is the IP address the contact control starts with.
	/// </summary>
	public class ReaderTestForm : Form
	{
		readonly HKReaderContactCtrl mContact = new HKReaderContactCtrl();
		readonly PollResponseCtrl mPoll = new PollResponseCtrl();

		public ReaderTestForm(string ipAddress)
		{
			Text = "Reader Test";
			if (ipAddress != null)
				mContact.mIPAddress = ipAddress;
			mContact.ContactedEvent = Contacted;
			// The poll control needs a tester, which only a successful contact gives.
			mPoll.Enabled = false;
			mPoll.Left = mContact.Width;
			Controls.Add(mContact);
			Controls.Add(mPoll);
			ClientSize = new Size(mContact.Width + mPoll.Width, mContact.Height);
		}

		void Contacted(object sender, ReaderContactEventArgs e)
		{
			mPoll.mPollingLoop = new PollResponseTester(mContact.ConnType.ToString(), mContact.ComPort, mContact.BaudRate,
				mContact.ReaderAddress, mContact.ReaderFamily, mContact.IPAddress, mContact.PhoneNum);
			mPoll.Enabled = true;
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new ReaderTestForm(args.Length > 0 ? args[0] : null));
		}
	}
}
