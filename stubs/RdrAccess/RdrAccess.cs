// STUB: a small working replacement of the reader SDK namespace RecogSys.RdrAccess, which is the
// maker's and can't be had. It holds only the members that the SmartControls files call. Commands
// go to a reader over TCP port 3001, a serial port or a modem line, in the text-line protocol
// written at the top of stubs/reader_standin.py (the reader stand-in).
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RecogSys.RdrAccess
{
	public enum RSI_FAMILY
	{
		RSI_READER_FAMILY_HANDKEY,
		RSI_READER_FAMILY_FINGERKEY
	}

	public class RSI_STATUS { }

	public class RSI_FK_STATUS { }

	public class CRsiDataBank { }

	public class RSI_READER_INFO : IDisposable
	{
		public void Dispose() { }
	}

	/// <summary>
	/// A link to the readers: sends one request line and waits up to the receive timeout for the
	/// reply that repeats it.
	/// </summary>
	public abstract class CRsiComHandle : IDisposable
	{
		static int sSequence;
		protected Stream mStream;
		protected int mRxTimeout = 2000;
		readonly StringBuilder mReceived = new StringBuilder();

		public void SetRxTimeout(int ms)
		{
			mRxTimeout = ms;
		}

		protected abstract bool WaitForData(int ms);

		protected void Send(string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			mStream.Write(bytes, 0, bytes.Length);
			mStream.Flush();
		}

		/// <summary>Gives the next line received, or null when none comes within the timeout.</summary>
		protected string ReadLine(int ms)
		{
			int deadline = Environment.TickCount + ms;
			byte[] chunk = new byte[256];
			while (true)
			{
				string text = mReceived.ToString();
				int end = text.IndexOf('\n');
				if (end >= 0)
				{
					mReceived.Remove(0, end + 1);
					return text.Substring(0, end).Trim();
				}
				int left = deadline - Environment.TickCount;
				if (left <= 0 || !WaitForData(left))
					return null;
				int count = mStream.Read(chunk, 0, chunk.Length);
				if (count <= 0)
					return null;
				mReceived.Append(Encoding.ASCII.GetString(chunk, 0, count));
			}
		}

		// A sequence number starts each request, so a late reply is never taken for a later one.
		internal int Command(string request)
		{
			if (mStream == null)
				return 0;
			request = Interlocked.Increment(ref sSequence) + " " + request;
			try
			{
				Send(request + "\n");
				int deadline = Environment.TickCount + mRxTimeout;
				for (string reply; (reply = ReadLine(deadline - Environment.TickCount)) != null; )
				{
					if (reply == request + " OK")
						return 1;
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			return 0;
		}

		public virtual void Dispose()
		{
			if (mStream != null)
				mStream.Dispose();
			mStream = null;
			mReceived.Length = 0;
		}
	}

	/// <summary>
	/// A serial port: COMn is the file of that name in the working folder (the stand-in links its
	/// pseudo-terminals there). Mono's SerialPort refuses a pseudo-terminal, so a FileStream opened
	/// without sharing is used, and libc's poll gives the receive timeout without a read left pending.
	/// </summary>
	public class CRsiComSerial : CRsiComHandle
	{
		struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc")]
		static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

		public int Create(string port)
		{
			try
			{
				mStream = new FileStream(port, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 1);
				return 1;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		// A pseudo-terminal has no line speed to set.
		public void SetDataRate(uint rate) { }

		public void Close()
		{
			Dispose();
		}

		protected override bool WaitForData(int ms)
		{
			PollFd[] fds = { new PollFd { fd = ((FileStream)mStream).SafeFileHandle.DangerousGetHandle().ToInt32(), events = 1 } };
			return poll(fds, 1, ms) > 0;
		}
	}

	/// <summary>
	/// A modem: the installed modems are the setting RSI_MODEMS, name=COMn pairs separated by ';'.
	/// </summary>
	public class CRsiComModem : CRsiComSerial
	{
		public CRsiComModem() { }

		/// <summary>Opens the modem's port and dials; unless the line answers CONNECT, every command fails.</summary>
		public CRsiComModem(uint index, string phone)
		{
			string[] modems = Modems();
			if (index >= modems.Length || Create(modems[index].Split('=')[1]) == 0)
				return;
			Send("ATDT" + phone + "\r");
			if (ReadLine(mRxTimeout) != "CONNECT")
				Close();
		}

		static string[] Modems()
		{
			string setting = Environment.GetEnvironmentVariable("RSI_MODEMS") ?? "";
			return setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public uint GetNumModems()
		{
			return (uint)Modems().Length;
		}

		public string GetModemName(uint index)
		{
			return Modems()[index].Split('=')[0];
		}
	}

	/// <summary>
	/// An Ethernet link to the reader's TCP port 3001.
	/// </summary>
	public class CRsiComWinsock : CRsiComHandle
	{
		const int READER_PORT = 3001;
		string mHost;
		Socket mSocket;

		public void SetHost(string host)
		{
			mHost = host;
		}

		/// <summary>Sends count ICMP echo requests and gives how many were answered.</summary>
		public int Ping(int count)
		{
			IPAddress address;
			int answered = 0;
			if (!IPAddress.TryParse(mHost ?? "", out address))
				return 0;
			using (Ping ping = new Ping())
			{
				for (int i = 0; i < count; i++)
				{
					try
					{
						if (ping.Send(address, 1000).Status == IPStatus.Success)
							answered++;
					}
					catch (PingException) { }
				}
			}
			return answered;
		}

		public int Connect()
		{
			TcpClient client = new TcpClient();
			try
			{
				if (client.ConnectAsync(IPAddress.Parse(mHost), READER_PORT).Wait(mRxTimeout))
				{
					mSocket = client.Client;
					mStream = client.GetStream();
					return 1;
				}
			}
			catch (Exception) { }
			client.Close();
			return 0;
		}

		public int Connect(string host)
		{
			SetHost(host);
			return Connect();
		}

		protected override bool WaitForData(int ms)
		{
			return mSocket.Poll(ms * 1000, SelectMode.SelectRead);
		}
	}

	/// <summary>
	/// The readers attached to one link.
	/// </summary>
	public class CRsiNetwork : IDisposable
	{
		internal CRsiComHandle mCom;

		public CRsiNetwork() { }

		public CRsiNetwork(CRsiComHandle com)
		{
			mCom = com;
		}

		public void SetCom(CRsiComHandle com)
		{
			mCom = com;
		}

		public void Attach(CRsiReader reader)
		{
			reader.mNetwork = this;
		}

		public void Detach(CRsiReader reader)
		{
			if (reader.mNetwork == this)
				reader.mNetwork = null;
		}

		public void Dispose()
		{
			mCom = null;
		}
	}

	/// <summary>
	/// A reader of one family at one address byte, which is sent exactly as the caller set it.
	/// </summary>
	public abstract class CRsiReader : IDisposable
	{
		readonly RSI_FAMILY mFamily;
		byte mAddress;
		internal CRsiNetwork mNetwork;

		protected CRsiReader(RSI_FAMILY family)
		{
			mFamily = family;
		}

		public void SetAddress(byte address)
		{
			mAddress = address;
		}

		// The name only labels the reader on the host.
		public void SetName(string name) { }

		/// <summary>Gives 1 when the reader answered the command on its network's link, else 0.</summary>
		protected int Command(string command)
		{
			CRsiComHandle com = mNetwork == null ? null : mNetwork.mCom;
			return com == null ? 0 : com.Command(mFamily + " " + mAddress + " " + command);
		}

		public void Dispose()
		{
			mNetwork = null;
		}
	}

	public class CRsiHandReader : CRsiReader
	{
		public CRsiHandReader() : base(RSI_FAMILY.RSI_READER_FAMILY_HANDKEY) { }

		public int CmdGetStatus(RSI_STATUS status)
		{
			return Command("STATUS");
		}

		public int CmdGetDataBank(ushort offset, CRsiDataBank bank)
		{
			return Command("DATABANK " + offset);
		}
	}

	public class CRsiFingerReader : CRsiReader
	{
		public CRsiFingerReader() : base(RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY) { }

		public int CmdGetStatus(RSI_FK_STATUS status)
		{
			return Command("STATUS");
		}
	}

	public class CRsiEvent
	{
		internal readonly ManualResetEvent mEvent = new ManualResetEvent(false);

		public void Set()
		{
			mEvent.Set();
		}
	}

	/// <summary>
	/// Runs payload() on a thread of its own; WaitForSync waits for the signal that it sets.
	/// </summary>
	public abstract class CRsiWaitObject
	{
		CRsiEvent mSignal;

		protected abstract void payload();

		// options: no option of the SDK is used here.
		protected void StartPayload(CRsiEvent signal, int options)
		{
			mSignal = signal;
			signal.mEvent.Reset();
			new Thread(payload) { IsBackground = true }.Start();
		}

		public bool WaitForSync(int ms)
		{
			return mSignal == null || mSignal.mEvent.WaitOne(ms);
		}
	}
}
