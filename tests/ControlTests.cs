/*
 * Drives the reader contact control, the poll-response tester and the example form against a
 * reader process on the local machine, and checks what each one reports. Tests reach private
 * controls by reflection through Field and press buttons with PerformClick. Any step that may
 * raise a modal message box runs inside ClosingBoxes, which closes those boxes and records their
 * captions so tests can assert on them. Parallel runs are disabled because tests share the
 * RSI_MODEMS variable, the COM3 port and local sockets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RecogSys.RdrAccess;
using ReaderTest;
using SmartControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartControls.Tests
{
	// Runs against the reader stand-in started in the working folder as
	// python3 stubs/reader_standin.py --hand 3 --finger 5 --phone 5551234567
	public class ControlTests : IDisposable
	{
		/// <summary>
		/// Number typed into the modem tab and given to every tester; a different number makes the
		/// modem poll fail.
		/// </summary>
		const string PHONE = "5551234567";
		/// <summary>
		/// The load test expects the modem list to show only the text before the equals sign.
		/// </summary>
		const string MODEMS = "Stand-in Modem=COM4";
		readonly Form mHost = new Form();
		Form mExample;

		public ControlTests()
		{
			// Set here because xUnit builds a new instance for each test, and
			// LoadListsPortsModemsRatesAndAddresses clears the variable partway through.
			Environment.SetEnvironmentVariable("RSI_MODEMS", MODEMS);
		}

		public void Dispose()
		{
			mHost.Dispose();
			// Only ContactedExample sets mExample, so it stays null in the other tests.
			if (mExample != null)
				mExample.Dispose();
		}

		static T Field<T>(object owner, string name)
		{
			// Reads a private instance field by its exact name. If a field is renamed, GetField
			// returns null and the test fails with a NullReferenceException.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		// Runs action and closes every message box it shows; gives their captions.
		static List<string> ClosingBoxes(Action action)
		{
			List<string> captions = new List<string>();
			// A WinForms timer ticks on this thread's message loop, so it fires only while the
			// action pumps messages, as a modal box does. On each tick it closes every open modal
			// form.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					// ToList takes a copy first, because closing a box changes
					// Application.OpenForms while it is being enumerated.
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
					{
						captions.Add(box.Text);
						box.Close();
					}
				};
				timer.Start();
				action();
			}
			// An empty list means the action showed no box.
			return captions;
		}

		static void Pump(int ms)
		{
			// Lets timers and events on the UI thread run for ms milliseconds, pumping every 10
			// ms.
			for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < ms; Thread.Sleep(10))
				Application.DoEvents();
		}

		HKReaderContactCtrl ShowContact()
		{
			// Show runs the control's load handler, and any boxes it raises are closed and
			// ignored.
			HKReaderContactCtrl ctrl = new HKReaderContactCtrl { mIPAddress = "127.0.0.1" };
			mHost.Controls.Add(ctrl);
			ClosingBoxes(mHost.Show);
			return ctrl;
		}

		static List<string> Contact(HKReaderContactCtrl ctrl, string tab, bool finger, string address)
		{
			TabControl tabs = Field<TabControl>(ctrl, "TabControl");
			// The reader family is chosen before the tab because checking FingerprintReader
			// removes the modem tab.
			Field<RadioButton>(ctrl, finger ? "FingerprintReader" : "HandReader").Checked = true;
			tabs.SelectedTab = Field<TabPage>(ctrl, tab);
			Field<ComboBox>(ctrl, "ReaderAddressBox").SelectedItem = address;
			// The click completes the whole contact attempt, so the returned captions are the
			// failures it reported.
			return ClosingBoxes(Field<Button>(ctrl, "ContactReader").PerformClick);
		}

		static string Status(HKReaderContactCtrl ctrl)
		{
			return Field<Label>(ctrl, "StatusBox").Text;
		}

		static string[] Items(HKReaderContactCtrl ctrl, string box)
		{
			return Field<ComboBox>(ctrl, box).Items.Cast<string>().ToArray();
		}

		[Fact]
		public void LoadListsPortsModemsRatesAndAddresses()
		{
			HKReaderContactCtrl ctrl = ShowContact();
			Assert.Equal(new[] { "COM3", "COM4" }, Items(ctrl, "SerialPort"));
			Assert.Equal(new[] { "Stand-in Modem" }, Items(ctrl, "cbModemList"));
			Assert.Equal(new[] { "4800", "9600", "19200", "28800", "38400", "57600" }, Items(ctrl, "BaudRateBox"));
			Assert.Equal("9600", Field<ComboBox>(ctrl, "BaudRateBox").SelectedItem);
			// Reader addresses are "0" through "31", with "0" selected by default.
			Assert.Equal(Enumerable.Range(0, 32).Select(i => i.ToString()), Items(ctrl, "ReaderAddressBox"));
			Assert.Equal("0", Field<ComboBox>(ctrl, "ReaderAddressBox").SelectedItem);

			// With RSI_MODEMS cleared, a new control shows exactly one box on load and leaves the
			// modem list empty.
			Environment.SetEnvironmentVariable("RSI_MODEMS", null);
			using (Form other = new Form())
			{
				HKReaderContactCtrl bare = new HKReaderContactCtrl();
				other.Controls.Add(bare);
				Assert.Single(ClosingBoxes(other.Show));
				Assert.Empty(Items(bare, "cbModemList"));
			}
		}

		/// <summary>
		/// Hand readers keep the typed number, so "3" gives 3. Fingerprint readers take the digit's
		/// character code, so "5" gives (byte)'5'.
		/// </summary>
		[Theory]
		[InlineData(false, "3", 3)]
		[InlineData(true, "5", (byte)'5')]
		public void ContactOverEthernet(bool finger, string address, byte readerAddress)
		{
			HKReaderContactCtrl ctrl = ShowContact();
			List<string> events = new List<string>();
			// A successful contact raises this event exactly once, with msg "Ping Success".
			ctrl.ContactedEvent = (sender, e) => events.Add(e.msg);

			Assert.Empty(Contact(ctrl, "TCPTab", finger, address));
			Assert.Equal("Ping was successful", Status(ctrl));
			Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.TCP, ctrl.ConnType);
			Assert.Equal("127.0.0.1", ctrl.IPAddress);
			Assert.Equal(readerAddress, ctrl.ReaderAddress);
			Assert.Equal(finger ? RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY : RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, ctrl.ReaderFamily);
			Assert.Equal(new[] { "Ping Success" }, events);
		}

		[Fact]
		public void EthernetFailures()
		{
			HKReaderContactCtrl ctrl = ShowContact();
			bool contacted = false;
			ctrl.ContactedEvent = (sender, e) => contacted = true;
			TextBox ip = Field<TextBox>(ctrl, "IPAddressBox");

			// No reader answers at address 4, so the poll fails after the connection is made.
			Assert.Equal(new[] { "Status Poll Failure" }, Contact(ctrl, "TCPTab", false, "4"));
			Assert.Equal("Ping was unsuccessful", Status(ctrl));

			// An empty address fails at the ping step and resets ConnType to NONE.
			ip.Text = "";
			Assert.Equal(new[] { "IP Ping Failure" }, Contact(ctrl, "TCPTab", false, "3"));
			Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.NONE, ctrl.ConnType);

			ip.Text = "127.0.0.2";
			Assert.Equal(new[] { "IP Connect Failure" }, Contact(ctrl, "TCPTab", false, "3"));
			Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.NONE, ctrl.ConnType);
			// None of the failures raised ContactedEvent.
			Assert.False(contacted);
		}

		[Fact]
		public void ContactOverSerial()
		{
			HKReaderContactCtrl ctrl = ShowContact();
			Field<ComboBox>(ctrl, "SerialPort").SelectedItem = "COM3";

			Assert.Empty(Contact(ctrl, "SerialTab", true, "5"));
			Assert.Equal("Ping was successful", Status(ctrl));
			Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.SERIAL, ctrl.ConnType);
			Assert.Equal("COM3", ctrl.ComPort);

			// Holds COM3 open from the test so that the control's own open fails. The test
			// requires Create to return 1 before it goes on.
			CRsiComSerial busy = new CRsiComSerial();
			Assert.Equal(1, busy.Create("COM3"));
			try
			{
				Assert.Equal(new[] { "Serial Port Acquisition Exception" }, Contact(ctrl, "SerialTab", true, "5"));
				Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.NONE, ctrl.ConnType);
			}
			finally
			{
				// Releases COM3 even if an assert fails, because later tests open it again.
				busy.Dispose();
			}
		}

		[Fact]
		public void ContactByModem()
		{
			HKReaderContactCtrl ctrl = ShowContact();
			TextBox phone = Field<TextBox>(ctrl, "T_PhoneNum");

			phone.Text = PHONE;
			Assert.Empty(Contact(ctrl, "ModemTab", false, "3"));
			Assert.Equal("Ping was successful", Status(ctrl));
			Assert.Equal(HKReaderContactCtrl.CONNECTION_TYPE.MODEM, ctrl.ConnType);
			Assert.Equal(PHONE, ctrl.PhoneNum);

			// An unknown number reaches no reader, so the status poll fails.
			phone.Text = "5550000000";
			Assert.Equal(new[] { "Status Poll Failure" }, Contact(ctrl, "ModemTab", false, "3"));
			Assert.Equal("Ping was unsuccessful", Status(ctrl));
		}

		[Fact]
		public void ReaderTypeSwitchesModemTab()
		{
			HKReaderContactCtrl ctrl = ShowContact();
			TabControl tabs = Field<TabControl>(ctrl, "TabControl");
			TabPage modem = Field<TabPage>(ctrl, "ModemTab");

			Field<RadioButton>(ctrl, "FingerprintReader").Checked = true;
			// Choosing a fingerprint reader removes the modem tab, and choosing a hand reader puts
			// it back.
			Assert.DoesNotContain(modem, tabs.TabPages.Cast<TabPage>());
			Assert.Equal(RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY, ctrl.ReaderFamily);

			Field<RadioButton>(ctrl, "HandReader").Checked = true;
			Assert.Contains(modem, tabs.TabPages.Cast<TabPage>());
			Assert.Equal(RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, ctrl.ReaderFamily);
		}

		static PollResponseTester Tester(string type, RSI_FAMILY family, byte address, string ip = "127.0.0.1")
		{
			// All testers share COM3 at 9600 and PHONE; type decides which of these settings is
			// used.
			return new PollResponseTester(type, "COM3", 9600, address, family, ip, PHONE);
		}

		[Theory]
		[InlineData("TCP", RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, (byte)3, false)]
		[InlineData("SERIAL", RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY, (byte)'5', false)]
		[InlineData("MODEM", RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, (byte)3, true)]
		public void TesterCountsGoodPolls(string type, RSI_FAMILY family, byte address, bool large)
		{
			PollResponseTester tester = Tester(type, family, address);
			// Two rounds check that a tester can start again after WaitForSync.
			for (int round = 0; round < 2; round++)
			{
				tester.Start(large);
				Thread.Sleep(500);
				tester.Stop();
				Assert.True(tester.WaitForSync(5000));
				Assert.True(tester.GoodPolls > 0);
				Assert.Equal(0, tester.BadPolls);
				Assert.InRange(tester.AveRoundTripDelay, tester.MinRoundTripDelay, tester.MaxRoundTripDelay);
			}
			// A Stop right after Start must still let the tester settle within 5 seconds.
			tester.Start(large);
			tester.Stop();
			Assert.True(tester.WaitForSync(5000));
		}

		[Fact]
		public void TesterCountsMissedPolls()
		{
			PollResponseTester tester = Tester("TCP", RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, 4);
			tester.Start(false);
			Thread.Sleep(500);
			tester.Stop();
			Assert.True(tester.WaitForSync(5000));
			Assert.Equal(1, tester.BadPolls);
			Assert.Equal(0, tester.GoodPolls);
			// With no good polls, the average stays 0.
			Assert.Equal(0, tester.AveRoundTripDelay);
		}

		// A reader of the test's own on 127.0.0.2 answers the first polls, then stays silent.
		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void TesterKeepsMissedPollsOutOfMinAndMax(int answered)
		{
			// The listener echoes each line-terminated poll with " OK" for the first answered
			// polls. It then reads and drops every later line until the tester closes the
			// connection.
			TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 3001);
			listener.Start();
			new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
					for (int i = 0; i < answered; i++)
						writer.WriteLine(reader.ReadLine() + " OK");
					while (reader.ReadLine() != null) { }
				}
			}) { IsBackground = true }.Start();
			PollResponseTester tester = Tester("TCP", RSI_FAMILY.RSI_READER_FAMILY_HANDKEY, 3, "127.0.0.2");
			tester.Start(false);
			// Three seconds must give exactly two missed polls for either answered count.
			// MaxRoundTripDelay must stay at or below 1000, so missed replies never enter the
			// minimum or maximum.
			Thread.Sleep(3000);
			tester.Stop();
			bool stopped = tester.WaitForSync(5000);
			// The listener is stopped before any assert can fail, so the port is free for the next
			// theory case.
			listener.Stop();
			Assert.True(stopped);
			Assert.Equal(answered, tester.GoodPolls);
			Assert.Equal(2, tester.BadPolls);
			Assert.InRange(tester.MaxRoundTripDelay, tester.MinRoundTripDelay, 1000);
		}

		// Shows the example, which joins the controls as an owner does, and contacts the stand-in's
		// hand reader over Ethernet in it; gives its poll control.
		PollResponseCtrl ContactedExample()
		{
			// The poll control stays disabled until the contact control reports success.
			mExample = new ReaderTestForm("127.0.0.1");
			ClosingBoxes(mExample.Show);
			PollResponseCtrl poll = Field<PollResponseCtrl>(mExample, "mPoll");
			Assert.False(poll.Enabled);
			Assert.Empty(Contact(Field<HKReaderContactCtrl>(mExample, "mContact"), "TCPTab", false, "3"));
			Assert.True(poll.Enabled);
			return poll;
		}

		static long Shown(PollResponseCtrl ctrl, string label)
		{
			// The statistics labels hold plain integer text.
			return long.Parse(Field<Label>(ctrl, label).Text);
		}

		static void PollThenStop(PollResponseCtrl ctrl, string pollButton)
		{
			Field<Button>(ctrl, pollButton).PerformClick();
			// Pumping for a second lets the poll work on the UI thread run before Stop.
			Pump(1000);
			Field<Button>(ctrl, "Stop").PerformClick();
			Assert.False(ctrl.mIsRunning);
		}

		[Fact]
		public void ExamplePollThenStopShowsStatistics()
		{
			PollResponseCtrl poll = ContactedExample();
			PollThenStop(poll, "PollResponseTest");
			Assert.True(Shown(poll, "Responses") > 0);
			// Every poll is counted either as a response or as a missed response.
			Assert.Equal(Shown(poll, "Polls"), Shown(poll, "Responses") + Shown(poll, "MissedResponses"));
		}

		[Fact]
		public void LargePollCountsResponses()
		{
			PollResponseCtrl poll = ContactedExample();
			PollThenStop(poll, "PollResponseTest_Large");
			// The large-poll button sets mIsLargePoll.
			Assert.True(poll.mIsLargePoll);
			Assert.True(Shown(poll, "Responses") > 0);
		}
	}
}
