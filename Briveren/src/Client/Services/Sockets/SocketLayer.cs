#define LOGGING

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Briveren.Client.Services.Logging;
using Briveren.ServerBase.Main;

namespace Briveren.Client.Services.Sockets
{
	/// <summary>
	/// Implements the connection logic for the socket client.
	/// After connecting to a host, incoming data is assembled into
	/// length-prefixed messages and outgoing messages are sent
	/// in chunks of the buffer size until the connection is lost.
	/// </summary>
	public sealed class SocketLayer : IDisposable
	{
		#region Some Buffers

		byte[] junkBuffer;

		// Buffer for receiving data is owned by this layer/class.
		byte[] recBuffer;

		// Buffer for sending data is owned by this layer/class.
		byte[] sendBuffer;

		#endregion Some Buffers

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				//dispose of other disposable objects here
				if (poolOfConnectEventArgs != null)
				{
					poolOfConnectEventArgs.Dispose();
					poolOfConnectEventArgs = null;
				}
				if (poolOfRecEventArgs != null)
				{
					poolOfRecEventArgs.Dispose();
					poolOfRecEventArgs = null;
				}
				if (poolOfSendEventArgs != null)
				{
					poolOfSendEventArgs.Dispose();
					poolOfSendEventArgs = null;
				}
			}
		}

		~SocketLayer()
		{
			Dispose(false);
		}
		#endregion

		//pooling
		private object lockerForConnectionCount = new object();
		private object lockerForArgsStackOperations = new object();
		private object connectDisconnectLock = new object();
		private object sendDataLock = new object();
		private object closeClientSocketLocker = new object();

		byte headerMarkByte1;
		byte headerMarkByte2;
		int bufferSize;

		Timer connectTimeoutTimer;

		SocketAsyncEventArgs recEventArgs;
		SocketAsyncEventArgs sendEventArgs;
		SocketAsyncEventArgs connectEventArgs;
		SocketAsyncEventArgs connectEventArgsWhenConnected;

		SendReceiveToken token;

		const int ReceivePrefixLength = 4;

		SocketAsyncEventArgsPool poolOfRecEventArgs;
		SocketAsyncEventArgsPool poolOfSendEventArgs;
		SocketAsyncEventArgsPool poolOfConnectEventArgs;

		public event OnConnectedToHost_Delegate OnConnectedToHost;
		public event OnMessageDataReceived_Delegate OnMessageDataReceived;
		public event OnConnectionLost_Delegate OnConnectionLost;
		public event OnConnectionRefused_Delegate OnConnectionRefused;
		public event OnMessageSent_Delegate OnMessageSent;

		//Constructor
		public SocketLayer(int bufferSize)
		{
			// Preallocate the buffers.
			this.bufferSize = bufferSize;

			junkBuffer = new byte[2 * bufferSize];
			sendBuffer = new byte[bufferSize];
			recBuffer = new byte[bufferSize];

			headerMarkByte1 = CommunicationConstants.HeaderMark[0];
			headerMarkByte2 = CommunicationConstants.HeaderMark[1];

			//Setup one SAEA for receiving, one for sending,
			//one for connecting.
			recEventArgs = new SocketAsyncEventArgs();
			sendEventArgs = new SocketAsyncEventArgs();

			//unlike HTTPListener, we want to keep these things so that we don't have
			//to re-create them if the sockets are re-established
			recEventArgs.SetBuffer(recBuffer, 0, bufferSize);
			sendEventArgs.SetBuffer(sendBuffer, 0, bufferSize);

			recEventArgs.Completed += IO_Completed;
			sendEventArgs.Completed += IO_Completed;

			//Create the token that will be userToken for socket,
			//put the send and receive args in, and the bufferSize so that
			//we can see how many bytes have transferred.
			token = new SendReceiveToken(this, recEventArgs, sendEventArgs);

			// Create SAEA object for connect operations
			//    (will close last one if connection is dropped)
			connectEventArgs = CreateNewSaeaForConnect();

			SetupTimeoutTimer();
		}

		public bool IsConnected
		{
			get
			{
				if (token.Socket != null)
				{
					return token.Socket.Connected;
				}
				return false;
			}
		}

		public EndPoint RemoteEndPoint
		{
			get
			{
				if (token.Socket != null)
				{
					return token.Socket.RemoteEndPoint;
				}
				return null;
			}
		}

		SocketAsyncEventArgs CreateNewSaeaForConnect()
		{
			SocketAsyncEventArgs returnArgs = new SocketAsyncEventArgs();
			returnArgs.Completed += ConnectEventArg_Completed;
			return returnArgs;
		}

		//Connect to a host that is listening
		public void StartConnectAsync(string host, int port)
		{
			try
			{
				//if a previous attempt to connect failed and then the user tries again, create a new saea for connect
				if (connectEventArgs == null)
				{
					TaskHelper.StartNew(() =>
					{
						//create a new saea for when we try to connect.
						RecycleSaeaForConnect();
						FireOnConnectionRefused();
					});
				}

				ScheduleTimeOutCheck(15000); // schedule a check if connection did not estabilish till the timeout

				IPAddress[] ipa = null;

				// THIS DNS RESOLUTION CAN BLOCK ON DEVICES -> THREAD IN TIMEOUT
				//lets wait max 15s
				IAsyncResult asyncResult = Dns.BeginGetHostAddresses(host, null, null);

				if (asyncResult.AsyncWaitHandle.WaitOne(15000, false))
				{
					ipa = Dns.EndGetHostAddresses(asyncResult);
				}
				else
				{
					//create a new saea for when we try to connect.
					TaskHelper.StartNew(() =>
					{
						RecycleSaeaForConnect();
						FireOnConnectionRefused();
					});
				}

				IPEndPoint hostEndPoint = null;

				if (ipa != null && ipa.Length > 0)
				{
					hostEndPoint = new IPEndPoint(ipa[0], port);
				}
				else
				{
					//create a new saea for when we try to connect.
					TaskHelper.StartNew(() =>
					{
						RecycleSaeaForConnect();
						FireOnConnectionRefused();
					});
					return;
				}

				if (hostEndPoint == null)
				{
					//create a new saea for when we try to connect.
					TaskHelper.StartNew(() =>
					{
						RecycleSaeaForConnect();
						FireOnConnectionRefused();
					});
				}

				connectEventArgs.RemoteEndPoint = hostEndPoint;

				//protects the post connect args from being reset on a close while we set the remote endpoints.
				lock (connectDisconnectLock)
				{
#if LOGGING
					Log.Information("Connect");
#endif
					bool willRaiseEvent = false;

					try
					{

						//try to connect
						Socket s = new Socket(SocketType.Stream, ProtocolType.Tcp);
						willRaiseEvent = s.ConnectAsync(connectEventArgs);
					} catch
					{
						//create a new saea for when we try to connect.
						TaskHelper.StartNew(() =>
						{
							RecycleSaeaForConnect();
							//do the on connect refused
							FireOnConnectionRefused();
						});
						
						return;
					}
					ScheduleTimeOutCheck(15000); // schedule a check if connection did not estabilish till the timeout

					if (!willRaiseEvent)
					{
							TaskHelper.StartNew(() => ProcessConnect());
					}
				}
			} catch
			{
				//create a new saea for when we try to connect.
				TaskHelper.StartNew(() =>
				{
					RecycleSaeaForConnect();
					FireOnConnectionRefused();
				});
			}
		}

		#region Timeout timer

		void SetupTimeoutTimer()
		{
			Timer t = connectTimeoutTimer;
			if (t != null)
				t.Dispose();

			connectTimeoutTimer = new Timer(o =>
				{
					if (!token.Connected || !token.HasReceivedData)
					{
						RecycleSaeaForConnect();
						FireOnConnectionRefused();
					}
				});
		}

		void ScheduleTimeOutCheck(int ms)
		{
			connectTimeoutTimer.Change(ms, -1);
		}

		void StopTimeoutTimer()
		{
			Timer t = connectTimeoutTimer;
			if (t != null)
				t.Change(Timeout.Infinite, Timeout.Infinite);
		}

		#endregion

		#region Delegates/Events for Connecting

		public delegate void OnConnectedToHost_Delegate();
		public delegate void OnConnectionRefused_Delegate();

		void FireOnConnectionRefused()
		{
			StopTimeoutTimer();

			OnConnectionRefused_Delegate handler = OnConnectionRefused;
			if (handler != null)
				handler();
		}

		#endregion

		public delegate void OnMessageDataReceived_Delegate(byte[] messageData);

		#region Delegates/Events for Sending

		public delegate void OnMessageSent_Delegate();

		void FireOnMessageSent()
		{
			OnMessageSent_Delegate handler = OnMessageSent;
			if (handler != null)
				handler();
		}

		#endregion Delegates/Events for Sending

		// FOR CONNECTING

		void ProcessConnect()
		{
			if (connectEventArgs != null && connectEventArgs.ConnectSocket != null && connectEventArgs.SocketError == SocketError.Success)
			{
				if (connectEventArgs.ConnectSocket.Connected)
				{
					if (token != null)
					{
						token.IsClosing = false;
						token.Socket = connectEventArgs.ConnectSocket;
					}

					connectEventArgsWhenConnected = connectEventArgs;
					connectEventArgs = null;

#if LOGGING
					Log.Information("Connection to {0} estabilished.", connectEventArgsWhenConnected.RemoteEndPoint);
#endif

					//if any subscribers, notify
					if (this.OnConnectedToHost != null)
					{
						// notify that we've connected
						OnConnectedToHost();
					}

#if LOGGING
					Log.Information("ProcessConnect calling start receive 1");
#endif
					//this socket is dedicated to receiving, it's better for performance
					//since we are making use of asynchronous methods
					StartReceive(false);
				}
				else
				{
					RecycleSaeaForConnect();
					
					string remoteEp = "Unknown RemoteEndPoint";
					if (connectEventArgs?.RemoteEndPoint != null)
						remoteEp = ""+connectEventArgs.RemoteEndPoint;

#if LOGGING
					Log.Error("Connection to {0} could not be estabilished. Connection refused.", remoteEp);
#endif

					FireOnConnectionRefused();

				}
			}
			else
			{
				//at least close the client socket if more than one connection tried
				RecycleSaeaForConnect();

				string remoteEp = "Unknown RemoteEndPoint";
				if (connectEventArgs?.RemoteEndPoint != null)
					remoteEp = ""+connectEventArgs.RemoteEndPoint;

#if LOGGING
				Log.Error("Connection to {0} could not be estabilished. Connection refused.", remoteEp);
#endif

				FireOnConnectionRefused();
			}
		}

		//close the connect saea and replace it with a new one
		void RecycleSaeaForConnect()
		{
			SocketAsyncEventArgs newEventArgs = CreateNewSaeaForConnect();

			try
			{
				//close the previous one
				if (connectEventArgs != null && connectEventArgs.ConnectSocket != null)
				{
					connectEventArgs.ConnectSocket.Close();
					connectEventArgs.ConnectSocket.Dispose();
				}
			}
			catch
			{
			}

			if (connectEventArgs != null)
			{
				connectEventArgs.Completed -= ConnectEventArg_Completed;
				connectEventArgs.Dispose();
				connectEventArgs = null;
			}

			connectEventArgs = newEventArgs;
		}

		//This method is called whenever the connect operation completes
		private void ConnectEventArg_Completed(object sender, SocketAsyncEventArgs e)
		{
			ProcessConnect();
		}


		// FOR RECEIVING

		//Begins an operation to receive data from the connected
		//socket. This logic must be separate from the method above
		//which is called upon a connect completing.
		void StartReceive(bool continueInMessage)
		{
#if LOGGING
			Log.Information("StartReceive ");
#endif

			if (token.Socket == null || !token.Socket.Connected)
			{
#if LOGGING
				Log.Information("Socket is not connected anymore. return from start receive...");
#endif
				CloseClientSocket();
				return;
			}
			else if (!token.Connected)
			{
				//because this will throw an exception.
				return;
			}

			if (continueInMessage)
			{
				bool willRaiseEvent = false;
				if (token.Socket != null)
				{
					willRaiseEvent = token.Socket.ReceiveAsync(recEventArgs);
				}
				else
				{
#if LOGGING
					Log.Warning("StartReceive - ConnectSocketIs null");
#endif
					CloseClientSocket();
					return;
				}

				if (!willRaiseEvent)
				{
					TaskHelper.StartNew(() => ProcessReceive());
				}
			}
			else
			{
				lock (token.receiveEventLocker)
				{
					token.receiveResetEvent.WaitOne();
					token.receiveResetEvent.Reset();

					try
					{
						bool willRaiseEvent = false;
						if (token.Socket != null)
						{
							willRaiseEvent = token.Socket.ReceiveAsync(recEventArgs);
						}
						else
						{
#if LOGGING
							Log.Warning("StartReceive - ConnectSocketIs null");
#endif
							CloseClientSocket();
							return;
						}

						if (!willRaiseEvent)
						{
							TaskHelper.StartNew(() => ProcessReceive());
						}
					}
					catch (Exception e)
					{
#if LOGGING
						Log.Error(e.ToString());
#endif
						token.receiveResetEvent.Set();
						CloseClientSocket();
					}
				}
			}
		}

		//******** FOR SENDING && RECEIVING

		//This method is called whenever a receive or send operation is completed
		private void IO_Completed(object sender, SocketAsyncEventArgs e)
		{
			if (e.SocketError != SocketError.Success)
			{
				CloseClientSocket();
				return;
			}

			// determine which type of operation just completed and call the associated handler
			switch (e.LastOperation)
			{
				case SocketAsyncOperation.Receive:
					ProcessReceive();
					break;

				case SocketAsyncOperation.Send:
					ProcessSend();
					break;

				default:
					throw new ArgumentException("The last operation completed on the socket was not a receive or send");
			}
				
		}

		//called when a message is received from a connection
		void ProcessReceive()
		{
#if LOGGING
			Log.Information("ProcessReceive ");
#endif
			if (recEventArgs.BytesTransferred <= 0 || recEventArgs.SocketError != SocketError.Success)
			{
				CloseClientSocket();
				return;
			}

			StopTimeoutTimer(); // got a reasonable packets -> leave the connector alone

			bool needToReceiveMore = false;

			int remainingBytesToProcess = recEventArgs.BytesTransferred;
			int receiveBufferOffset = token.receiveBufferOffset;

			token.totalBytesReceivedSinceConnect += recEventArgs.BytesTransferred;

			do
			{
				//if we have not got all the length prefix yet
				if (token.receivedPrefixBytesDoneCount < 4)
				{
					//if this is the first prefix byte received of this incoming packet
					if (token.receivedPrefixBytesDoneCount == 0)
					{
						//instantiate the array of prefix bytes
						token.byteArrayForPrefix = new byte[4];
					}

					//set this to the trans. bytes left to make
					int remainingBytesToMove = remainingBytesToProcess;

					//if the remaining trans. bytes is greater than
					//the bytes left to receive for the prefix length
					if (remainingBytesToMove > (4 - token.receivedPrefixBytesDoneCount))
					{
						//then only take the bytes that are missing from the prefix
						remainingBytesToMove = 4 - token.receivedPrefixBytesDoneCount;
					}

					//buff of trans. bytes gets copied into prefix array
					System.Buffer.BlockCopy(recEventArgs.Buffer, receiveBufferOffset, token.byteArrayForPrefix,
						token.receivedPrefixBytesDoneCount, remainingBytesToMove);

					//move the trans. and rev buff offset up by those bytes (it's interpreted the same)
					remainingBytesToProcess -= remainingBytesToMove;
					receiveBufferOffset += remainingBytesToMove;

					//update how many prefix bytes we have received (total)
					token.receivedPrefixBytesDoneCount += remainingBytesToMove;

					//set that we are in a receiving op
					token.messageReceivingInProgress = true;

					//if we have received all four prefix bytes
					if (token.receivedPrefixBytesDoneCount == 4)
					{
						if (token.byteArrayForPrefix[2] != headerMarkByte1 ||
						     token.byteArrayForPrefix[3] != headerMarkByte2)
						{
							CloseClientSocket(); // close, do not continue after this point
							return;
						}

						//update how long our current message is going to be
						//(the length in the prefix includes the two header mark bytes)
						token.lengthOfCurrentIncomingMessage =
							BitConverter.ToUInt16(token.byteArrayForPrefix, 0) - 2;

						if (token.lengthOfCurrentIncomingMessage < 0)
						{
							CloseClientSocket(); // close, do not continue after this point
							return;
						}

						//Now that we have received all four prefix bytes,
						//start taking the bytes for the message.
					}
					else
					{
						//we have not received the entire prefix yet, need more data
						needToReceiveMore = true;
					}
				}//end if (receivedPrefixBytesDoneCount < 4)

				//if we have received all prefix bytes but
				//not all message bytes
				if (token.receivedPrefixBytesDoneCount == 4 & remainingBytesToProcess > 0)
				{
					if (token.dataMessageReceived == null)
						token.dataMessageReceived = new byte[token.lengthOfCurrentIncomingMessage];

					int remainingBytesToMove = remainingBytesToProcess;

					//if remaining trans. bytes is greater than
					//bytes we need to fill up message byte array
					if (remainingBytesToMove >
						(token.lengthOfCurrentIncomingMessage -
						 token.receivedMessageBytesDoneCount))
					{
						//Then make the remaining trans. bytes equal
						//to the number of bytes needed to fill the message bytes array
						remainingBytesToMove = (token.lengthOfCurrentIncomingMessage - token.receivedMessageBytesDoneCount);
					}

					//make sure that there are some bytes in this receive op
					//that need to be moved into the message byte array 
					if (remainingBytesToMove > 0)
					{
						//Move the rev. bytes into the message byte array. If we got more than one message
						//inside one receive op then they should still act as if
						//they are entirely seperate.
						System.Buffer.BlockCopy(recEventArgs.Buffer, receiveBufferOffset, token.dataMessageReceived,
																	 token.receivedMessageBytesDoneCount, remainingBytesToMove);

						//Move both of these up by the number of bytes that we just moved
						remainingBytesToProcess -= remainingBytesToMove;
						receiveBufferOffset += remainingBytesToMove;

						//The total number of those bytes is also updated.
						token.receivedMessageBytesDoneCount += remainingBytesToMove;

						//set that we are in a receiving op
						token.messageReceivingInProgress = true;
					}

					//if we are done receiving all the message bytes
					if (token.receivedMessageBytesDoneCount ==
						token.lengthOfCurrentIncomingMessage)
					{
						//Notify subscribers
						if (OnMessageDataReceived != null)
						{
							OnMessageDataReceived(token.dataMessageReceived);
						}
						token.ReceivedReset();
						//Done receiving data.
						needToReceiveMore = false;
					}
					else
					{
						//Otherwise, if the number of bytes received of message bytes
						//is still less than the length of the current incoming message,
						//then we need to receive more bytes.
						needToReceiveMore = true;
					}
				}// end if (receivedPrefixBytesDoneCount == 4 && remainingBytesToProcess > 0)

			} while (remainingBytesToProcess > 0);
			//Continue doing what we are doing until there are no trans. bytes left in the receive buffer.


			//At this point in time, this receive data op has been unraveled.
			if (!needToReceiveMore)
			{
				token.receiveResetEvent.Set();
			}

#if LOGGING
			Log.Information("ProcessConnect calling start receive 2");
#endif
			StartReceive(needToReceiveMore);
		}

		/********************** SEND PART ***************/

		//THIS IS THE METHOD YOU CAN CALL REPEATING
		//This method sends the data to the connected host
		public void StartSendData(byte[] data)
		{
			lock (sendDataLock)
			{
				token.sendResetEvent.WaitOne();
				token.sendResetEvent.Reset();
				token.PrepareDataToSend(data);
				StartSend();
			}
		}

		//Begins an operation to send data to the connected socket.
		void StartSend()
		{
#if LOGGING
			Log.Information("Start send ");
#endif

			if (token.Socket == null || !token.Socket.Connected)
			{
#if LOGGING
				Log.Information("Socket is not connected anymore. return from start send...");
#endif
				CloseClientSocket();
				return;
			}
			else if (token.sendBytesRemainingCount <= 0)
			{
				Log.Error("Start send error, sent more bytes than in message. Closing connection.");
				CloseClientSocket();
				return;
			}

			//if the rest of the message fits into the send buffer
			if (token.sendBytesRemainingCount <= bufferSize)
			{
				sendEventArgs.SetBuffer(token.sendBufferOffset, token.sendBytesRemainingCount);

				//we use the same buffer every time for sending
				Buffer.BlockCopy(token.dataToSend, token.bytesSentAlreadyCount, sendEventArgs.Buffer,
								 token.sendBufferOffset, token.sendBytesRemainingCount);
			}
			else
			{
				sendEventArgs.SetBuffer(token.sendBufferOffset, bufferSize);

				//we use the same buffer every time for sending
				Buffer.BlockCopy(token.dataToSend, token.bytesSentAlreadyCount, sendEventArgs.Buffer,
								 token.sendBufferOffset, bufferSize);
			}

			bool willRaiseEvent = false; //fired when the op completes asynchronously

			try
			{
				if (token.Socket != null)
					willRaiseEvent = token.Socket.SendAsync(sendEventArgs);
				else
				{
#if LOGGING
					Log.Warning("StartSend - ConnectSocketIs null");
#endif
					CloseClientSocket();
					return;
				}
			}
			catch (Exception ee)
			{
				Log.Error("Send Async Error:" + ee);
				CloseClientSocket();
			}

			if (!willRaiseEvent)
			{
				ProcessSend();
			}
		}

		//called when data is sent to the server, but it does not
		//necessarily mean that it has been successfully received
		//at the other side.
		void ProcessSend()
		{
			token.sendBytesRemainingCount -= sendEventArgs.BytesTransferred;
			token.bytesSentAlreadyCount += sendEventArgs.BytesTransferred;

			if (sendEventArgs.SocketError == SocketError.Success)
			{
				if (token.sendBytesRemainingCount == 0)
				{
					//We've sent all of the data.
					token.sendResetEvent.Set();
					FireOnMessageSent();
				}
				else
				{
					StartSend();
				}
			}
			else
			{
#if LOGGING
				Log.Information("Closing from send");
#endif
				CloseClientSocket();
			}
		}


		#region CloseClientSocket

		public delegate void OnConnectionLost_Delegate(); // called when either graceful/not connection lost

		//for disconnecting or timeout
		public void CloseClientSocket()
		{
			StopTimeoutTimer();

			lock (connectDisconnectLock) // lock this part
			{
				if (token == null)
					return;

				// is already closed?
				if (token != null && token.IsClosing)
				{
					token.receiveResetEvent.Set();
					token.sendResetEvent.Set();
					token.Socket = null;
					return;
				}

				// CLOSING NOW DONT DO ANYTHING AFTER THIS BIT
				lock (closeClientSocketLocker)
				{
					// close the socket associated with the client
					try
					{
						if (token.Socket != null)
						{
							token.Socket.Shutdown(SocketShutdown.Both);
						}
					}
					catch (Exception)
					{
					}

					// only clean up if not already closing
					if (!token.IsClosing)
					{
						if (token.Socket != null)
						{
							try
							{
								token.Socket.Close();
								token.Socket.Dispose();
								token.Socket = null;
							}
							catch (Exception e)
							{
								Log.Information("Close socket Error:" + e);
							}
						}

						// clean up stats
						try
						{
							lock (lockerForConnectionCount)
							{
								token.RemoteEndPoint = null;
							}
						}
						catch (Exception e)
						{
							Log.Error(e.ToString());
						}
						finally
						{
							token.IsClosing = true;

							token.receiveResetEvent.Set();
							token.sendResetEvent.Set();

							token.ReceivedReset();


							//recycle the connectSaeaArg from the finished connect operation
							connectEventArgs = connectEventArgsWhenConnected;
							connectEventArgsWhenConnected = null;
						}
					}
					else
					{
						token.receiveResetEvent.Set();
						token.sendResetEvent.Set();
					}
				}

				if (OnConnectionLost != null)
				{
					OnConnectionLost();
				}
			}
		}

		#endregion
	}
}
