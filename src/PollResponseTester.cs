/*
 * Measures how a reader on a serial, modem or socket link answers repeated polls, counting good
 * and bad replies and timing them. Start records the poll kind, clears the done flag and hands
 * payload to StartPayload with the completion signal. Payload opens the link, attaches one finger
 * or hand reader at the given address, and polls until Stop sets the done flag. It then tears
 * everything down and sets the signal. The counters and delays are fields that the loop writes and
 * the properties read.
 */
using System;
using System.IO;
using RecogSys.RdrAccess;

namespace SmartControls
{
	/// <summary>
	/// Summary description for PollResponseTester.
	/// </summary>
	public class PollResponseTester : CRsiWaitObject
	{
		string	mComPortName;
		uint	mBaudRate;
		byte	mAddress;
		bool	mDone;
		bool    mIsLargePoll;
		
		long	mNumOfGoodPolls;
		long	mNumOfBadPolls;
		CRsiEvent	mCompletionSignal;
		
		double	mAveRoundTripDelay;
		double	mMinRoundTripDelay;
		double	mMaxRoundTripDelay;
        RSI_FAMILY mReaderFamily;

        string mComType;
        string mIPAddress;
        string mPhoneNum;

        public PollResponseTester(string sComType, string sComPortName, uint sBaudRate, byte sAddress, RSI_FAMILY sReaderFamily, string sIPAddress, string sPhoneNum)
		{
            mReaderFamily = sReaderFamily;
			mComPortName = sComPortName;
			mBaudRate = sBaudRate;
			mAddress = sAddress;
			mDone = false;
			
			mNumOfGoodPolls = 0;
			mNumOfBadPolls = 0;
			mCompletionSignal = new CRsiEvent ();
		
			mAveRoundTripDelay = 0;
			mMinRoundTripDelay = 0;
			mMaxRoundTripDelay = 0;

            mComType = sComType;
            mIPAddress = sIPAddress;
            mPhoneNum = sPhoneNum;

		}

		protected override void	payload()
		{
            CRsiComHandle rsiCom = null;
            
            // Any com type other than exactly "SERIAL" or "MODEM" falls through to a socket
            // connection to mIPAddress.
            if (mComType.Equals("SERIAL"))
            {
                CRsiComSerial rsiComSerial = new CRsiComSerial();
                rsiComSerial.Create(mComPortName);
                rsiComSerial.SetDataRate(mBaudRate);
                rsiCom = rsiComSerial;
            }
            else if (mComType.Equals("MODEM"))
            {
                CRsiComModem rsiComModem = new CRsiComModem(0, mPhoneNum);
                rsiCom = rsiComModem;
            }
            else
            {
                CRsiComWinsock rsiComWinsock = new CRsiComWinsock();
                rsiComWinsock.Connect(mIPAddress);
                rsiCom = rsiComWinsock;
            }
			
			CRsiNetwork	network = new CRsiNetwork (rsiCom);
			CRsiFingerReader fingerReader = null;
			CRsiHandReader   handReader = null;

            // Only the fingerkey family gets a finger reader and every other family gets a hand
            // reader, so exactly one of the two locals is non-null.
            if (mReaderFamily == RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY)
            {
                fingerReader = new CRsiFingerReader();
                network.Attach(fingerReader);
			    fingerReader.SetAddress(mAddress );
            }
            else
            {
                handReader = new CRsiHandReader();
                network.Attach(handReader);
			    handReader.SetAddress(mAddress );
            }
			
			RSI_FK_STATUS	finger_status = new RSI_FK_STATUS ();
			RSI_STATUS		hand_status = new RSI_STATUS ();

            // Set once on the link before the loop, so it applies to every poll.
            rsiCom.SetRxTimeout(2000);

			int	start_time = System.Environment.TickCount;
			int end_time = start_time;

			// Cleared here as well as in the constructor, so a tester started again begins from
			// zero.
			mNumOfGoodPolls = 0;
			mNumOfBadPolls = 0;
			mAveRoundTripDelay = 0;
			mMinRoundTripDelay = 0;
			mMaxRoundTripDelay = 0;

			ushort offset = 0;
			CRsiDataBank gotData = new CRsiDataBank ();
			int rsi_status = 0;
			
			while (!mDone)
			{
                if (mReaderFamily == RSI_FAMILY.RSI_READER_FAMILY_FINGERKEY)
                {
				    rsi_status = fingerReader.CmdGetStatus (finger_status);
                }
                else
                {
				   // mIsLargePoll only matters for hand readers, choosing a data bank read at
				   // offset 0 over a status request. Finger readers always ask for status.
				   if (mIsLargePoll)
				   {
					  rsi_status = handReader.CmdGetDataBank (offset, gotData);
				   }
				   else
				   {
					  rsi_status = handReader.CmdGetStatus (hand_status);
				   }
                }
				// Only a return of 1 counts as good. Any other value counts as bad.
				if (rsi_status == 1)
				  mNumOfGoodPolls++;
				else
				  mNumOfBadPolls++;

				// round_trip_time is the time since the loop began and current_interval is the
				// time since the previous poll; for example, a start at 1000 with polls ending at
				// 1150 and 1270 gives 120 and 270 on the second poll.
				int	current_time = System.Environment.TickCount;
				int round_trip_time = current_time - start_time;
				int current_interval = current_time - end_time;
				end_time = current_time;

				if (mNumOfGoodPolls > 0)
				{
					// The first good poll seeds min and max with the elapsed total rather than the
					// interval, so earlier failed polls count in that first value. A failed poll
					// leaves min and max alone.
					if (mNumOfGoodPolls == 1 && rsi_status == 1)
					{
						mMinRoundTripDelay = round_trip_time;
						mMaxRoundTripDelay = round_trip_time;
					}
					else if (rsi_status == 1)
					{
						if (mMinRoundTripDelay > current_interval)
							mMinRoundTripDelay = current_interval;
						if (mMaxRoundTripDelay < current_interval)
							mMaxRoundTripDelay = current_interval;
					}
					// Total elapsed time divided by good polls, so time spent on bad polls raises
					// the average. With 270 ms over 2 good polls it is 135.
					mAveRoundTripDelay = (double) round_trip_time / mNumOfGoodPolls;
				}
			}
			
			// The link is detached and disposed before the readers, the network is disposed last,
			// and only then is the completion signal set.
			network.SetCom (null);
            rsiCom.Dispose();
			if (fingerReader != null)
			{
				network.Detach (fingerReader);
				fingerReader.Dispose ();
			}
            if (handReader != null)
			{
				network.Detach (handReader);
				handReader.Dispose ();
			}
			
			network.Dispose ();
			mCompletionSignal.Set ();
		}

		public void Start (bool isLargePoll)
		{
			mDone = false;
            mIsLargePoll = isLargePoll;
            StartPayload(mCompletionSignal, 0);
		}

		public void Stop ()
		{
			// Only sets the flag, so the loop stops after its current poll returns.
			mDone = true;
		}

		/// <summary>
		/// Read while the loop runs, these give the latest values the loop has written.
		/// </summary>
		public long	GoodPolls
		{
			get {return mNumOfGoodPolls;}
		}

		public long	BadPolls
		{
			get {return mNumOfBadPolls;}
		}

		public double	AveRoundTripDelay
		{
			get {return mAveRoundTripDelay;}
		}

		public double	MinRoundTripDelay
		{
			get {return mMinRoundTripDelay;}
		}

		public double	MaxRoundTripDelay
		{
			get {return mMaxRoundTripDelay;}
		}
	}
}
