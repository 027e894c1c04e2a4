/*
 * Provides a Windows Forms control for testing contact with a hand or fingerprint reader over a
 * serial port, Ethernet or a modem. On load, it fills the combo boxes by probing COM ports,
 * listing installed modems and offering fixed baud rates and reader addresses.
 * GetSelectedComHandle builds a communication handle from whichever tab is selected and records
 * the chosen settings in the fields. ContactReader_Click attaches the checked reader type to a
 * network over that handle and polls its status. It then tears down every object it created and
 * raises the contact event on success, so the host can read the settings through the properties.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using RecogSys.RdrAccess;

namespace SmartControls
{
	/// <summary>
	/// Reader Contact Initialization control.
	/// </summary>
	public class HKReaderContactCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Load probes COM1 through COM20 inclusive.
		/// </summary>
		private static int MAX_COM_PORT_NUM  = 20;
		/// <summary>
		/// Addresses 0 through 31 are offered, 32 entries in all.
		/// </summary>
		private static int MAX_READER_ADDR   = 31;
	
		/// <summary>
		/// The RdrAccess calls return int codes, and these two values are what those codes are
		/// compared against.
		/// </summary>
		private static int TRUE  = 1;
		private static int FALSE = 0;

		
		private System.Windows.Forms.TabControl TabControl;
		private System.Windows.Forms.TabPage SerialTab;
		private System.Windows.Forms.TabPage TCPTab;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox IPAddressBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox SerialPort;
		private System.Windows.Forms.ComboBox BaudRateBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox ReaderAddressBox;
		private System.Windows.Forms.Button ContactReader;
		private System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.Label StatusBox;
		private System.Windows.Forms.TabPage ModemTab;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox T_PhoneNum;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cbModemList;
		private System.Windows.Forms.ComboBox baudRateModemBox;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox T_AccessNumber;
		private GroupBox ReaderTypeGroup;
		private RadioButton FingerprintReader;
		private RadioButton HandReader;

		/// <summary>
		/// NONE means the last GetSelectedComHandle call produced no usable handle.
		/// </summary>
		public enum CONNECTION_TYPE
		{
			NONE = 0,
			SERIAL,
			TCP,
            MODEM
		}

		/// <summary>
		/// The encoding depends on the reader type at the last click: a fingerprint reader stores
		/// the ASCII digit ('0' + n) and a hand reader stores the plain number.
		/// </summary>
		private byte		mReaderAddress;
		private UInt32		mBaudRate;
		private string		mComPort;
		private CONNECTION_TYPE	mConnType;
        public  string      mIPAddress;
		public  string		mT_PhoneNum;
		public InContactEvent mInContact;
		public RSI_READER_INFO mRdrInfo;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HKReaderContactCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Stored as the character '0' (48) so that Load's subtraction of '0' preselects
			// address "0".
			mReaderAddress  = (byte)'0';
			mBaudRate       = 9600;
			mComPort        = "COM1";
			mConnType       = CONNECTION_TYPE.NONE;
            mIPAddress      = "10.44.116.115";
			mInContact		= null;
			mRdrInfo		= null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			if (mRdrInfo != null)
				mRdrInfo.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TabControl = new System.Windows.Forms.TabControl();
			this.TCPTab = new System.Windows.Forms.TabPage();
			this.IPAddressBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SerialTab = new System.Windows.Forms.TabPage();
			this.BaudRateBox = new System.Windows.Forms.ComboBox();
			this.SerialPort = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ModemTab = new System.Windows.Forms.TabPage();
			this.T_AccessNumber = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.baudRateModemBox = new System.Windows.Forms.ComboBox();
			this.cbModemList = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.T_PhoneNum = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.ReaderAddressBox = new System.Windows.Forms.ComboBox();
			this.ContactReader = new System.Windows.Forms.Button();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.StatusBox = new System.Windows.Forms.Label();
			this.ReaderTypeGroup = new System.Windows.Forms.GroupBox();
			this.FingerprintReader = new System.Windows.Forms.RadioButton();
			this.HandReader = new System.Windows.Forms.RadioButton();
			this.TabControl.SuspendLayout();
			this.TCPTab.SuspendLayout();
			this.SerialTab.SuspendLayout();
			this.ModemTab.SuspendLayout();
			this.ReaderTypeGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// TabControl
			// 
			this.TabControl.Controls.Add(this.TCPTab);
			this.TabControl.Controls.Add(this.SerialTab);
			this.TabControl.Controls.Add(this.ModemTab);
			this.TabControl.Location = new System.Drawing.Point(0, 121);
			this.TabControl.Name = "TabControl";
			this.TabControl.SelectedIndex = 0;
			this.TabControl.Size = new System.Drawing.Size(288, 168);
			this.TabControl.TabIndex = 0;
			this.TabControl.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
			// 
			// TCPTab
			// 
			this.TCPTab.Controls.Add(this.IPAddressBox);
			this.TCPTab.Controls.Add(this.label1);
			this.TCPTab.Location = new System.Drawing.Point(4, 22);
			this.TCPTab.Name = "TCPTab";
			this.TCPTab.Size = new System.Drawing.Size(280, 142);
			this.TCPTab.TabIndex = 1;
			this.TCPTab.Text = "Ethernet";
			// 
			// IPAddressBox
			// 
			this.IPAddressBox.Location = new System.Drawing.Point(112, 61);
			this.IPAddressBox.Name = "IPAddressBox";
			this.IPAddressBox.Size = new System.Drawing.Size(104, 20);
			this.IPAddressBox.TabIndex = 1;
			this.IPAddressBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(44, 65);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "IP Address:";
			// 
			// SerialTab
			// 
			this.SerialTab.Controls.Add(this.BaudRateBox);
			this.SerialTab.Controls.Add(this.SerialPort);
			this.SerialTab.Controls.Add(this.label3);
			this.SerialTab.Controls.Add(this.label2);
			this.SerialTab.Location = new System.Drawing.Point(4, 22);
			this.SerialTab.Name = "SerialTab";
			this.SerialTab.Size = new System.Drawing.Size(280, 142);
			this.SerialTab.TabIndex = 0;
			this.SerialTab.Text = "Serial";
			// 
			// BaudRateBox
			// 
			this.BaudRateBox.Location = new System.Drawing.Point(128, 71);
			this.BaudRateBox.Name = "BaudRateBox";
			this.BaudRateBox.Size = new System.Drawing.Size(128, 21);
			this.BaudRateBox.TabIndex = 3;
			// 
			// SerialPort
			// 
			this.SerialPort.Location = new System.Drawing.Point(128, 47);
			this.SerialPort.Name = "SerialPort";
			this.SerialPort.Size = new System.Drawing.Size(128, 21);
			this.SerialPort.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 79);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 1;
			this.label3.Text = "Baud Rate:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 55);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Host Serial Port:";
			// 
			// ModemTab
			// 
			this.ModemTab.Controls.Add(this.T_AccessNumber);
			this.ModemTab.Controls.Add(this.label8);
			this.ModemTab.Controls.Add(this.baudRateModemBox);
			this.ModemTab.Controls.Add(this.cbModemList);
			this.ModemTab.Controls.Add(this.label6);
			this.ModemTab.Controls.Add(this.label7);
			this.ModemTab.Controls.Add(this.T_PhoneNum);
			this.ModemTab.Controls.Add(this.label5);
			this.ModemTab.Location = new System.Drawing.Point(4, 22);
			this.ModemTab.Name = "ModemTab";
			this.ModemTab.Size = new System.Drawing.Size(280, 142);
			this.ModemTab.TabIndex = 2;
			this.ModemTab.Text = "Modem";
			// 
			// T_AccessNumber
			// 
			this.T_AccessNumber.Location = new System.Drawing.Point(176, 112);
			this.T_AccessNumber.MaxLength = 10;
			this.T_AccessNumber.Name = "T_AccessNumber";
			this.T_AccessNumber.Size = new System.Drawing.Size(96, 20);
			this.T_AccessNumber.TabIndex = 7;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 116);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(168, 16);
			this.label8.TabIndex = 6;
			this.label8.Text = "To access outside numbers dial:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// baudRateModemBox
			// 
			this.baudRateModemBox.Location = new System.Drawing.Point(176, 57);
			this.baudRateModemBox.Name = "baudRateModemBox";
			this.baudRateModemBox.Size = new System.Drawing.Size(96, 21);
			this.baudRateModemBox.TabIndex = 2;
			// 
			// cbModemList
			// 
			this.cbModemList.Location = new System.Drawing.Point(8, 25);
			this.cbModemList.Name = "cbModemList";
			this.cbModemList.Size = new System.Drawing.Size(264, 21);
			this.cbModemList.TabIndex = 1;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(24, 65);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(144, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "Baud Rate:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(128, 16);
			this.label7.TabIndex = 4;
			this.label7.Text = "Moden Name:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// T_PhoneNum
			// 
			this.T_PhoneNum.Location = new System.Drawing.Point(176, 89);
			this.T_PhoneNum.MaxLength = 10;
			this.T_PhoneNum.Name = "T_PhoneNum";
			this.T_PhoneNum.Size = new System.Drawing.Size(96, 20);
			this.T_PhoneNum.TabIndex = 3;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(32, 93);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(144, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "10-digit phone # to dial:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(35, 328);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(128, 16);
			this.label4.TabIndex = 2;
			this.label4.Text = "Reader Address:";
			// 
			// ReaderAddressBox
			// 
			this.ReaderAddressBox.Location = new System.Drawing.Point(128, 323);
			this.ReaderAddressBox.Name = "ReaderAddressBox";
			this.ReaderAddressBox.Size = new System.Drawing.Size(128, 21);
			this.ReaderAddressBox.TabIndex = 4;
			// 
			// ContactReader
			// 
			this.ContactReader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ContactReader.Location = new System.Drawing.Point(61, 366);
			this.ContactReader.Name = "ContactReader";
			this.ContactReader.Size = new System.Drawing.Size(184, 32);
			this.ContactReader.TabIndex = 5;
			this.ContactReader.Text = "Contact Reader";
			this.ContactReader.Click += new System.EventHandler(this.ContactReader_Click);
			// 
			// StatusLabel
			// 
			this.StatusLabel.Location = new System.Drawing.Point(3, 428);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(112, 16);
			this.StatusLabel.TabIndex = 5;
			this.StatusLabel.Text = "Device Status:";
			this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// StatusBox
			// 
			this.StatusBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.StatusBox.Location = new System.Drawing.Point(79, 421);
			this.StatusBox.Name = "StatusBox";
			this.StatusBox.Size = new System.Drawing.Size(196, 23);
			this.StatusBox.TabIndex = 6;
			this.StatusBox.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// ReaderTypeGroup
			// 
			this.ReaderTypeGroup.Controls.Add(this.FingerprintReader);
			this.ReaderTypeGroup.Controls.Add(this.HandReader);
			this.ReaderTypeGroup.Location = new System.Drawing.Point(19, 12);
			this.ReaderTypeGroup.Name = "ReaderTypeGroup";
			this.ReaderTypeGroup.Size = new System.Drawing.Size(256, 88);
			this.ReaderTypeGroup.TabIndex = 7;
			this.ReaderTypeGroup.TabStop = false;
			this.ReaderTypeGroup.Text = "Reader Type";
			// 
			// FingerprintReader
			// 
			this.FingerprintReader.Location = new System.Drawing.Point(64, 54);
			this.FingerprintReader.Name = "FingerprintReader";
			this.FingerprintReader.Size = new System.Drawing.Size(128, 24);
			this.FingerprintReader.TabIndex = 1;
			this.FingerprintReader.Text = "Fingerprint Reader";
			this.FingerprintReader.CheckedChanged += new System.EventHandler(this.FingerprintReader_CheckedChanged);
			// 
			// HandReader
			// 
			this.HandReader.Checked = true;
			this.HandReader.Location = new System.Drawing.Point(64, 24);
			this.HandReader.Name = "HandReader";
			this.HandReader.Size = new System.Drawing.Size(104, 24);
			this.HandReader.TabIndex = 0;
			this.HandReader.TabStop = true;
			this.HandReader.Text = "Hand Reader";
			this.HandReader.CheckedChanged += new System.EventHandler(this.HandReader_CheckedChanged);
			// 
			// HKReaderContactCtrl
			// 
			this.Controls.Add(this.ReaderTypeGroup);
			this.Controls.Add(this.StatusBox);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.ContactReader);
			this.Controls.Add(this.ReaderAddressBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.TabControl);
			this.Name = "HKReaderContactCtrl";
			this.Size = new System.Drawing.Size(288, 449);
			this.Load += new System.EventHandler(this.ReaderContactCtrl_Load);
			this.TabControl.ResumeLayout(false);
			this.TCPTab.ResumeLayout(false);
			this.TCPTab.PerformLayout();
			this.SerialTab.ResumeLayout(false);
			this.ModemTab.ResumeLayout(false);
			this.ModemTab.PerformLayout();
			this.ReaderTypeGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void ReaderContactCtrl_Load(object sender, System.EventArgs e)
		{
			int				i;
			string			portName;

			//load in values
			IPAddressBox.Text = mIPAddress;

			// A port is listed only if Create succeeds, and it is closed at once so it stays free
			// for later use; ports held elsewhere are not listed.
			CRsiComSerial CommSerial = new CRsiComSerial();
			
			for (i=1; i <= MAX_COM_PORT_NUM; i++)
			{
				portName = "COM" + i.ToString();
				Console.WriteLine("Trying to open {0}...", portName);
				if ( CommSerial.Create(portName) == TRUE)
				{
					SerialPort.Items.Add(portName);
					CommSerial.Close();
				}
			}
			CommSerial.Dispose();
			// This preselects COM1 only if that port was found above.
			SerialPort.SelectedItem = mComPort;

            //
            // Populate Modem list
            //
            CRsiComModem ComModem = new CRsiComModem();
            if( ComModem.GetNumModems() > 0 )
            {
                // GetNumModems is queried again on every pass of the loop.
                for( UInt32 i1 = 0; i1 < ComModem.GetNumModems(); i1++ )
                {
                    cbModemList.Items.Add(ComModem.GetModemName(i1));
                }

                cbModemList.SelectedIndex = 0;
                cbModemList.DropDownWidth = cbModemList.SelectedItem.ToString().Length;
            }
            else
            {
                // Modem names are looked up by index, and GetSelectedComHandle passes
                // cbModemList.SelectedIndex back to the modem constructor.
                MessageBox.Show("You don’t have any modems installed.");
            }
            ComModem.Dispose();


			BaudRateBox.Items.Add("4800");
			BaudRateBox.Items.Add("9600");
			BaudRateBox.Items.Add("19200");
			BaudRateBox.Items.Add("28800");
			BaudRateBox.Items.Add("38400");
			BaudRateBox.Items.Add("57600");
			// Items are matched as strings, so the default 9600 selects "9600"; the modem box gets
			// the same default.
			BaudRateBox.SelectedItem = mBaudRate.ToString();

			baudRateModemBox.Items.Add("4800");
			baudRateModemBox.Items.Add("9600");
			baudRateModemBox.Items.Add("19200");
			baudRateModemBox.Items.Add("28800");
			baudRateModemBox.Items.Add("38400");
			baudRateModemBox.Items.Add("57600");
			baudRateModemBox.SelectedItem = mBaudRate.ToString();


            for (i = 0; i <= MAX_READER_ADDR; i++)
			{
				ReaderAddressBox.Items.Add(i.ToString());
			}
			// Turns the stored character back into a list item: '0' (48) minus '0' gives 0, which
			// selects "0".
			ReaderAddressBox.SelectedItem = ((byte)(mReaderAddress - '0')).ToString();
			
			ContactReader.Focus();
		}


		/// <summary>
		/// Returns an open handle, or null after showing a message; mConnType tells which one
		/// happened. The caller owns the handle and must dispose it. A tab that is neither
		/// SerialTab nor ModemTab is treated as Ethernet.
		/// </summary>
		public CRsiComHandle GetSelectedComHandle()
		{
			CRsiComHandle CommHandle = null;
			mConnType = CONNECTION_TYPE.NONE;

			if (TabControl.SelectedTab.Name.CompareTo("SerialTab") == 0)
			{

				CRsiComSerial CommSerial = new CRsiComSerial();
				// mComPort is updated before the port is opened, so ComPort reflects the chosen
				// port even when opening fails.
				mComPort = (string)SerialPort.SelectedItem;
				if (FALSE == CommSerial.Create(mComPort))
				{
					MessageBox.Show(this, SerialPort.SelectedItem + " could not be acquired.  Please select another serial port.", 
									"Serial Port Acquisition Exception");
					CommSerial.Dispose();
				}
				else
				{
					// The baud rate and a 2000 receive timeout are applied only after the port
					// opens.
					mBaudRate = UInt32.Parse((string)BaudRateBox.SelectedItem);
					CommSerial.SetDataRate(mBaudRate);
                    CommSerial.SetRxTimeout(2000);

					mConnType = CONNECTION_TYPE.SERIAL;
					CommHandle = CommSerial;
				}
			}
            else if (TabControl.SelectedTab.Name.CompareTo("ModemTab") == 0)
            {
                int idx = cbModemList.SelectedIndex;
                // No connection is attempted here, so mConnType becomes MODEM as soon as the
                // object is built.
                CRsiComModem ComModem = new CRsiComModem((UInt32)idx, T_PhoneNum.Text);
                mConnType = CONNECTION_TYPE.MODEM;
                mT_PhoneNum = T_PhoneNum.Text;
                CommHandle = ComModem;
            }
			else
			{
				CRsiComWinsock CommTCP = new CRsiComWinsock();

				CommTCP.SetHost(IPAddressBox.Text);
				
				// Two pings are sent, and both must answer.
				if (CommTCP.Ping(2) != 2)
				{
					StatusBox.BackColor = Color.Tomato;
					MessageBox.Show(this, "Unable to ping reader.  Check cables, IP Address Settings, Subnet Mask and that Ethernet is enabled in the FingerKey reader.", "IP Ping Failure");
					CommTCP.Dispose();
				}
				else if (CommTCP.Connect() != TRUE)
				{
					StatusBox.BackColor = Color.Tomato;
					MessageBox.Show(this, "Unable to establish a TCP/IP connection to the reader.  Check cables, IP Address Settings, Subnet Mask and that Ethernet is enabled in the FingerKey reader.", "IP Connect Failure");
					CommTCP.Dispose();

				}
				else
				{
					CommTCP.SetRxTimeout(2000);
					mConnType = CONNECTION_TYPE.TCP;
                    mIPAddress = IPAddressBox.Text;
					CommHandle = CommTCP;
				}
			}
			return CommHandle;
		}

		private void ContactReader_Click(object sender, System.EventArgs e)
		{
			bool	Success = false;

			StatusBox.Text = "Please Wait...";
			StatusBox.BackColor = System.Windows.Forms.Control.DefaultBackColor;

			CRsiComHandle	CommHandle = GetSelectedComHandle();

			// Both reader objects are created on every click even though only the checked one is
			// used, so the teardown below detaches and disposes both.
			CRsiFingerReader FingerReader = new CRsiFingerReader();
			CRsiHandReader HandReader = new CRsiHandReader();
			CRsiNetwork Network = new CRsiNetwork();

			// A new RSI_READER_INFO replaces the old one on every click, and the old one is
			// released first.
			if (mRdrInfo != null)
				mRdrInfo.Dispose();
			// This info object is kept after the click and released in Dispose or on the next
			// click.
			mRdrInfo = new RSI_READER_INFO();

			// With no handle nothing is polled, and the status stays "Please Wait...".
			if (mConnType != CONNECTION_TYPE.NONE)
			{
				if( this.FingerprintReader.Checked )
				{
					// Fingerprint addresses are sent as ASCII digits: selecting "5" gives 5 + 48 =
					// 53.
					mReaderAddress = (byte)(byte.Parse((string)ReaderAddressBox.SelectedItem) + '0');
					FingerReader.SetAddress(mReaderAddress);
				
					Network.Attach(FingerReader);
					Network.SetCom(CommHandle);
					FingerReader.SetName("Testing Finger Reader");

					int Stat = TRUE;
						
					RSI_FK_STATUS		FKStatus = new RSI_FK_STATUS();
					

					Stat = FingerReader.CmdGetStatus(FKStatus);

					if (Stat == TRUE)
					{
						StatusBox.Text = "Ping was successful";
						StatusBox.BackColor = Color.YellowGreen;
						Success = true;
					}
					else
					{
						MessageBox.Show(this, "Please check to be sure the communications settings in the PC match " + 					
										"those of the HandKey reader and that your cable is wired correctly.",
										"Status Poll Failure");
						StatusBox.Text = "Ping was unsuccessful";
						StatusBox.BackColor = Color.Red;
					}
				}
				// Both radio buttons sit in one group box, so only one of these branches runs per
				// click.
				if( this.HandReader.Checked )
				{
					// Hand reader addresses are sent as the plain number: selecting "5" gives 5.
					mReaderAddress = byte.Parse((string)ReaderAddressBox.SelectedItem);
					HandReader.SetAddress(mReaderAddress);
				
					Network.Attach(HandReader);
					Network.SetCom(CommHandle);
					HandReader.SetName("Testing Hand Reader");

					int Stat;
					RSI_STATUS	StatusRec = new RSI_STATUS();

					Stat = HandReader.CmdGetStatus(StatusRec);

					if (Stat == TRUE)
					{
						StatusBox.Text = "Ping was successful";
						StatusBox.BackColor = Color.YellowGreen;
						Success = true;
                    }
					else
					{
						MessageBox.Show(this, "Please check to be sure the communications settings in the PC match " + 					
										"those of the HandKey reader and that your cable is wired correctly.",
										"Status Poll Failure");
						StatusBox.Text = "Ping was unsuccessful";
						StatusBox.BackColor = Color.Red;
					}
				}
			}
			// The network is first unbound from the handle, then the handle is disposed, the
			// readers are detached and disposed, and the network is disposed last.
			if (Network != null)
			{
				Network.SetCom(null);
				if (CommHandle != null)
					CommHandle.Dispose();
			}
			if (HandReader != null)
			{
				Network.Detach(HandReader);
				HandReader.Dispose();
			}
			if (FingerReader != null)
			{
				Network.Detach(FingerReader);
				FingerReader.Dispose();
			}
			if (Network != null)
				Network.Dispose();

			// The event fires only after a successful status poll and only when a handler is set.
			if (Success && (mInContact != null))
			{
				mInContact(this, new ReaderContactEventArgs("Ping Success"));
			}
		}

		private void TabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Switching to Ethernet selects the whole IP text so that typing replaces it.
			if (TabControl.SelectedTab.Name.CompareTo("TCPTab") == 0)
			{
				IPAddressBox.Select(0, IPAddressBox.Text.Length);
				IPAddressBox.Focus();
			}
		}

		/// <summary>
		/// Reads and writes the same delegate as the public mInContact field.
		/// </summary>
		public InContactEvent ContactedEvent
		{
			get
			{
				return mInContact;
			}
			set
			{
				mInContact = value;
			}
		}

		/// <summary>
		/// The value is encoded differently per reader type, as noted on mReaderAddress.
		/// </summary>
		public byte ReaderAddress
		{
			get
			{
				return mReaderAddress;
			}
		}

		/// <summary>
		/// Updated only when a serial port opens successfully.
		/// </summary>
		public UInt32 BaudRate
		{
			get
			{
				return mBaudRate;
			}
		}

		public string ComPort
		{
			get
			{
				return mComPort;
			}
		}

		public CONNECTION_TYPE ConnType
		{
			get
			{
				return mConnType;
			}
		}

		/// <summary>
		/// Updated only after a successful ping and connect.
		/// </summary>
		public string IPAddress
		{
			get
			{
				return mIPAddress;
			}
		}

		/// <summary>
		/// Set whenever the modem tab is used, whether or not the modem connects.
		/// </summary>
		public string PhoneNum
		{
			get
			{
				return mT_PhoneNum;
			}
		}

		/// <summary>
		/// Reads the radio button now, not the type used at the last contact.
		/// </summary>
		public RSI_FAMILY ReaderFamily
		{
			get
			{
				return this.HandReader.Checked ? RSI_FAMILY.RSI_READER_FAMILY_HANDKEY : RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY;
			}
		}

		private void FingerprintReader_CheckedChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The modem tab is offered only for hand readers. It is re-added at the end, which is
		/// where InitializeComponent placed it.
		/// </summary>
		private void HandReader_CheckedChanged(object sender, EventArgs e)
		{
			if( this.HandReader.Checked )
			{
				this.TabControl.TabPages.Add(this.ModemTab);
			}
			else
			{
				this.TabControl.TabPages.Remove(this.ModemTab);
			}

		}

	}

	#region EventDelegate&Argument

	/// <summary>
	/// Carries a text message; ContactReader_Click passes "Ping Success".
	/// </summary>
	public class ReaderContactEventArgs: EventArgs
	{
		public string msg;
		public ReaderContactEventArgs(string sMsg)
		{
			this.msg = sMsg;
		}

	}

	/// <summary>
	/// The signature for handlers assigned through ContactedEvent.
	/// </summary>
	public delegate void InContactEvent(object sender, ReaderContactEventArgs e);

	#endregion


}
