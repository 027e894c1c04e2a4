/*
 * A Windows Forms control that starts and stops a poll/response loop run by the PollResponseTester
 * in mPollingLoop and shows its statistics. Either start button enables Stop, disables Poll,
 * records the poll size and starts both the tester and a display timer. Each timer tick copies the
 * tester's counters and delays into the labels. Stopping halts the tester, waits on it, then turns
 * the timer off. Nothing here creates mPollingLoop, so the host must assign it before any button
 * is clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace SmartControls
{
	/// <summary>
	/// Runs a continuous poll/response test and displays its statistics.
	/// </summary>
	public class PollResponseCtrl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label MaxRoundTrip;
		private System.Windows.Forms.Label MinRoundTrip;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label RoundTrip;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button Stop;
		private System.Windows.Forms.Button PollResponseTest;
		private System.Windows.Forms.Button PollResponseTest_Large;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label MissedResponses;
		private System.Windows.Forms.Label Responses;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label Polls;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Timer DisplayUpdateTimer;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set true when a run starts and false only after StopContinuousPollResponseTest has
		/// waited on the tester.
		/// </summary>
		public bool mIsRunning;
		public PollResponseTester mPollingLoop;
		/// <summary>
		/// Written by each start button's handler just before ContinuousPollResponseTest passes it
		/// to the tester's Start.
		/// </summary>
		public bool mIsLargePoll;

		public PollResponseCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.DisplayUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.MaxRoundTrip = new System.Windows.Forms.Label();
			this.MinRoundTrip = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.RoundTrip = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.Stop = new System.Windows.Forms.Button();
			this.PollResponseTest = new System.Windows.Forms.Button();
			this.PollResponseTest_Large = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.MissedResponses = new System.Windows.Forms.Label();
			this.Responses = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.Polls = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// DisplayUpdateTimer
			// 
			this.DisplayUpdateTimer.Tick += new System.EventHandler(this.DisplayUpdateTimer_Tick);
			// 
			// MaxRoundTrip
			// 
			this.MaxRoundTrip.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.MaxRoundTrip.Location = new System.Drawing.Point(192, 160);
			this.MaxRoundTrip.Name = "MaxRoundTrip";
			this.MaxRoundTrip.Size = new System.Drawing.Size(72, 16);
			this.MaxRoundTrip.TabIndex = 27;
			this.MaxRoundTrip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// MinRoundTrip
			// 
			this.MinRoundTrip.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.MinRoundTrip.Location = new System.Drawing.Point(192, 136);
			this.MinRoundTrip.Name = "MinRoundTrip";
			this.MinRoundTrip.Size = new System.Drawing.Size(72, 16);
			this.MinRoundTrip.TabIndex = 26;
			this.MinRoundTrip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 136);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(120, 16);
			this.label6.TabIndex = 25;
			this.label6.Text = "Min. Round Trip (ms):";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 160);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(120, 16);
			this.label5.TabIndex = 24;
			this.label5.Text = "Max. Round Trip (ms):";
			// 
			// RoundTrip
			// 
			this.RoundTrip.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.RoundTrip.Location = new System.Drawing.Point(192, 112);
			this.RoundTrip.Name = "RoundTrip";
			this.RoundTrip.Size = new System.Drawing.Size(72, 16);
			this.RoundTrip.TabIndex = 23;
			this.RoundTrip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 112);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 16);
			this.label4.TabIndex = 22;
			this.label4.Text = "Avg. Round Trip (ms):";
			// 
			// Stop
			// 
			this.Stop.Enabled = false;
			this.Stop.Location = new System.Drawing.Point(232, 8);
			this.Stop.Name = "Stop";
			this.Stop.Size = new System.Drawing.Size(72, 23);
			this.Stop.TabIndex = 21;
			this.Stop.Text = "Stop";
			this.Stop.Click += new System.EventHandler(this.Stop_Click);
			// 
			// PollResponseTest
			// 
			this.PollResponseTest.Location = new System.Drawing.Point(152, 8);
			this.PollResponseTest.Name = "PollResponseTest";
			this.PollResponseTest.Size = new System.Drawing.Size(72, 24);
			this.PollResponseTest.TabIndex = 20;
			this.PollResponseTest.Text = "Poll";
			this.toolTip1.SetToolTip(this.PollResponseTest, "Start Poll/Response loop to measure response delay");
			this.PollResponseTest.Click += new System.EventHandler(this.PollResponseTest_Click);
			// 
			// PollResponseTest_Large
			// 
			this.PollResponseTest_Large.Location = new System.Drawing.Point(72, 8);
			this.PollResponseTest_Large.Name = "PollResponseTest_Large";
			this.PollResponseTest_Large.Size = new System.Drawing.Size(72, 24);
			this.PollResponseTest_Large.TabIndex = 28;
			this.PollResponseTest_Large.Text = "Large Poll";
			this.PollResponseTest_Large.Click += new System.EventHandler(this.PollResponseTest_Large_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 16);
			this.label3.TabIndex = 19;
			this.label3.Text = "Missed Respnses:";
			// 
			// MissedResponses
			// 
			this.MissedResponses.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.MissedResponses.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.MissedResponses.Location = new System.Drawing.Point(192, 88);
			this.MissedResponses.Name = "MissedResponses";
			this.MissedResponses.Size = new System.Drawing.Size(72, 16);
			this.MissedResponses.TabIndex = 18;
			this.MissedResponses.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// Responses
			// 
			this.Responses.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Responses.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Responses.Location = new System.Drawing.Point(192, 64);
			this.Responses.Name = "Responses";
			this.Responses.Size = new System.Drawing.Size(72, 16);
			this.Responses.TabIndex = 17;
			this.Responses.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 16;
			this.label2.Text = "Responses:";
			// 
			// Polls
			// 
			this.Polls.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Polls.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Polls.Location = new System.Drawing.Point(192, 40);
			this.Polls.Name = "Polls";
			this.Polls.Size = new System.Drawing.Size(72, 16);
			this.Polls.TabIndex = 15;
			this.Polls.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Polls.Click += new System.EventHandler(this.Polls_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 14;
			this.label1.Text = "Polls:";
			// 
			// PollResponseCtrl
			// 
			this.Controls.Add(this.MaxRoundTrip);
			this.Controls.Add(this.MinRoundTrip);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.RoundTrip);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.Stop);
			this.Controls.Add(this.PollResponseTest);
			this.Controls.Add(this.PollResponseTest_Large);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.MissedResponses);
			this.Controls.Add(this.Responses);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.Polls);
			this.Controls.Add(this.label1);
			this.Name = "PollResponseCtrl";
			this.Size = new System.Drawing.Size(312, 208);
			this.ResumeLayout(false);

		}
		#endregion

		private void PollResponseTest_Click(object sender, System.EventArgs e)
		{
			Stop.Enabled = true;
			PollResponseTest.Enabled = false;
			mIsLargePoll = false;
			ContinuousPollResponseTest();
		}

		private void DisplayUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// The poll count is derived, not read, so Polls always equals Responses plus
			// MissedResponses, e.g. 98 good + 2 bad = 100.
			// Each counter is read once, as the worker thread goes on counting meanwhile.
			long GoodPolls = mPollingLoop.GoodPolls, BadPolls = mPollingLoop.BadPolls;
			long NumPolls = GoodPolls + BadPolls;
			Polls.Text = NumPolls.ToString();
			Responses.Text = GoodPolls.ToString();
			MissedResponses.Text = BadPolls.ToString();
			// The "F" format gives fixed-point text using the culture's default number of
			// decimals, so with two decimals 12.345 shows as "12.35".
			RoundTrip.Text = mPollingLoop.AveRoundTripDelay.ToString("F");
			MinRoundTrip.Text = mPollingLoop.MinRoundTripDelay.ToString("F");
			MaxRoundTrip.Text = mPollingLoop.MaxRoundTripDelay.ToString("F");
		}

		private void ContinuousPollResponseTest()
		{
			// The timer is enabled before the loop starts, so ticks begin showing counters as soon
			// as the run is under way.
			DisplayUpdateTimer.Enabled = true;
			mIsRunning = true;
			mPollingLoop.Start(mIsLargePoll);
		}

		public void StopContinuousPollResponseTest()
		{
			// Stop is requested before WaitForSync, so the loop has already been told to end when
			// the wait on it begins.
			mPollingLoop.Stop();
			mPollingLoop.WaitForSync(10000);
			DisplayUpdateTimer.Enabled = false;
			mIsRunning = false;
		}

		public void Stop_Click(object sender, System.EventArgs e)
		{
			Stop.Enabled = false;
			PollResponseTest.Enabled = true;
			StopContinuousPollResponseTest();
		}

		private void PollResponseTest_Large_Click(object sender, System.EventArgs e)
		{
			Stop.Enabled = true;
			PollResponseTest.Enabled = false;
			mIsLargePoll = true;
			ContinuousPollResponseTest();
		}

		private void Polls_Click(object sender, System.EventArgs e)
		{
		
		}
	}
}
