using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Briveren.Client.Services.Sockets
{
	/// <summary>
	/// A wrapper class which contains most things related to sending/receiving, and the socket itself.
	/// One 'token' is created for each connection.
	/// This class is used to make it easier to pass many variables back and forth from object to object without needing a ref.
	/// It is also simpler to call close on a single class.
	/// </summary>
	public class SendReceiveToken : IDisposable
	{
		private SocketLayer socketListener;

		//************* Major portions of this class are part of receiving *********************//
		//********** This class will store all data related to our receive operations. *********//

		internal long messageReceivingStartTime;
		internal readonly int receiveBufferOffset;
		internal byte[] dataMessageReceived;
		internal int lengthOfCurrentIncomingMessage;

		//buffer is internal for storing the four prefix bytes
		internal byte[] byteArrayForPrefix;
		internal bool messageReceivingInProgress = false;
		internal int messageReceivingOps = 0;
		internal int receivedPrefixBytesDoneCount = 0;
		internal int receivedMessageBytesDoneCount = 0;

		//used as a lock so that we wait for the eventargs to get set back to zero
		internal Object receiveEventLocker = new Object();

		//so we can know that it is okay to reset receive event for method unraveling
		internal ManualResetEvent receiveResetEvent = new ManualResetEvent(true);

		//set to true after we have received data
		public bool HasReceivedData
		{
			get
			{
				// This counts bytes, not messages: any partial receive since the last reset makes
				// it true.
				if (totalBytesReceivedSinceConnect > 0)
					return true;
				else
					return false;
			}
		}
		internal int totalBytesReceivedSinceConnect = 0;
		//keep track of how many bytes we have received since we called connect on the client,
		//so as to determine whether we are connecting to a host, or whether there is no host
		//listening at the ip endpoint address

		//************* Major portions of this class are part of sending *********************//
		//************** This class will store all data related to our send operations. ******//

		//data of the message that is currently being sent
		internal byte[] dataToSend;

		//the index of the starting buffer that this particular Saea will use in send method
		internal readonly Int32 sendBufferOffset;


		internal int sendBytesRemainingCount;
		internal int bytesSentAlreadyCount;
		internal ManualResetEvent sendResetEvent = new ManualResetEvent(true);


		//for closing
		bool isClosing = false;
		public bool IsClosing
		{
			get
			{
				return isClosing;
			}
			set
			{
				isClosing = value;
			}
		}

		public Socket Socket { get; set; }

		/// <summary>
		/// Both buffer offsets are copied once here, so a later SetBuffer that moves an args'
		/// offset is not seen by this token.
		/// </summary>
		public SendReceiveToken(SocketLayer socketListener, SocketAsyncEventArgs recSAEA, SocketAsyncEventArgs sendSAEA)
		{
			this.socketListener = socketListener;

			//INITIALIZE RECEIVE ITEMS
			receiveBufferOffset = recSAEA.Offset;

			//INITIALIZE THE SENDING ITEMS
			sendBufferOffset = sendSAEA.Offset;

		}

		private EndPoint remoteEndPoint = null;
		public EndPoint RemoteEndPoint { get { return remoteEndPoint; } internal set { this.remoteEndPoint = value; } }

		//used for write logging
		public string RemoteEndPointString
		{
			get
			{
				if (remoteEndPoint == null)
					return "<null>";
				else
					return remoteEndPoint.ToString();
			}
		}

		public bool Connected
		{
			get
			{
				// Returns false when there is no socket or when reading Socket.Connected throws.
				try
				{
					if (Socket != null)
						if (Socket.Connected)
							return Socket.Connected;
				}
				catch (Exception)
				{
					return false;
				}

				return false;
			}
		}

		//reset token
		public void ReceivedReset()
		{
			//RECEIVING
			receivedPrefixBytesDoneCount = 0;
			receivedMessageBytesDoneCount = 0;
			messageReceivingStartTime = 0;
			// Also zeroes the byte total, so HasReceivedData reads false again until more data
			// arrives. The prefix array is only rebuilt once the prefix count is back at zero.
			totalBytesReceivedSinceConnect = 0;

			dataMessageReceived = null;
			messageReceivingInProgress = false;
			messageReceivingOps = 0;
		}

		//prep for next send
		public void PrepareDataToSend(byte[] data)
		{
			this.dataToSend = data;
			// A null array throws here, and an empty one leaves zero bytes remaining.
			sendBytesRemainingCount = data.Length;
			bytesSentAlreadyCount = 0;
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Each event is nulled after disposal, so a second Dispose does nothing. The finalizer
			// path releases nothing.
			if (disposing)
			{
				//dispose of other disposable objects here
				if (receiveResetEvent != null)
				{
					receiveResetEvent.Dispose();
					receiveResetEvent = null;
				}
				if (sendResetEvent != null)
				{
					sendResetEvent.Dispose();
					sendResetEvent = null;
				}
			}
		}

		~SendReceiveToken()
		{
			Dispose(false);
		}
		#endregion
	}
}
