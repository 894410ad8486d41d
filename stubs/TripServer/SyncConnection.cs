// The stand-in (replacement) of the trip service back end: one client's sync socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Briveren.BriverenServer.Messages;
using Briveren.ServerBase.Main;
using Briveren.ServerBase.Messages;

namespace TripServer
{
    /// <summary>
    /// One client connection on the sync socket. Frames are a u16 length, the header mark and the
    /// container (seed, RC4 body), as the client's SocketLayer reads and writes them. The first
    /// container must hold MessageReconnect with a session token the server issued; its answer is
    /// still under the unauthorized key, everything after it under the session key. Every client
    /// container that asks for it is answered with one generic response carrying the server's sync
    /// parameters; answers to requests and master data follow as containers of their own.
    /// </summary>
    public class SyncConnection
    {
        /// <summary>
        /// The client's buffer; a container is kept well below it and below the u16 length.
        /// </summary>
        private const int BufferSize = 32768;
        private const int MaxContainerBytes = 30000;

        private readonly Server server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();

        /// <summary>
        /// The client's master-data versions as reported or already pushed.
        /// </summary>
        private readonly Dictionary<int, int> known = new Dictionary<int, int>();

        private SessionRecord session;
        private long installationId;
        private bool rejected;

        public SyncConnection(Server server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
        }

        /// <summary>
        /// Reads and answers containers until the client closes the connection.
        /// </summary>
        public void Run()
        {
            try
            {
                byte[] data;
                while ((data = ReadFrame()) != null)
                {
                    if (!Handle(data))
                    {
                        break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            catch (Exception e)
            {
                server.Log("sync connection failed: " + e);
            }
            finally
            {
                Close();
            }
        }

        public void Close()
        {
            client.Close();
        }

        /// <summary>
        /// Sends the master data this client lacks (after another connection or a web call changed
        /// it).
        /// </summary>
        public void PushMasterData()
        {
            if (session == null)
            {
                return;
            }
            List<byte[]> frames;
            lock (server.State.Lock)
            {
                lock (known)
                {
                    frames = Frames(MasterData.Pushes(server.State, known));
                }
            }
            Write(frames);
        }

        private byte[] ReadFrame()
        {
            byte[] prefix = ReadExactly(4);
            if (prefix == null || prefix[2] != CommunicationConstants.HeaderMark[0] || prefix[3] != CommunicationConstants.HeaderMark[1])
            {
                return null;
            }
            return ReadExactly(BitConverter.ToUInt16(prefix, 0) - 2);
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[Math.Max(count, 0)];
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Answers one container; false ends the connection.
        /// </summary>
        private bool Handle(byte[] data)
        {
            MessageContainer container = new MessageContainerDeserializer().Deserialize(new BriverenMessageDeserializer(), data, session == null ? null : session.KeyBytes);
            if (rejected)
            {
                return false;
            }
            if (container == null || container.Messages.Length == 0)
            {
                if (session == null)
                {
                    return false;
                }
                // A container that cannot be read is answered as such; the client sends it again.
                if (container == null || container.RequestingResponse)
                {
                    byte[] answer;
                    lock (server.State.Lock)
                    {
                        answer = Generic(container != null, true, new List<MessageBase>());
                    }
                    Write(new List<byte[]> { answer });
                }
                return true;
            }

            var frames = new List<byte[]>();
            bool masterDataChanged = false;
            lock (server.State.Lock)
            {
                lock (known)
                {
                    if (session == null)
                    {
                        var reconnect = container.Messages[0] as MessageReconnect;
                        SessionRecord found = null;
                        if (reconnect == null || !server.State.Sessions.TryGetValue(reconnect.SessionToken, out found))
                        {
                            server.Log("sync: session refused");
                            rejected = true;
                            var refusal = new MessageResponseBriverenGeneric { ContainerDecodedOk = true, IsSessionValid = false, MyIntSyncParameters = new Dictionary<int, int>() };
                            frames.Add(new MessageContainer(new MessageBase[] { refusal }) { MessageQueueEmpty = true }.Serialize(BufferSize, null));
                        }
                        else
                        {
                            server.Log("sync: installation " + reconnect.InstallationId + " signed in with session " + reconnect.SessionToken);
                            installationId = reconnect.InstallationId;
                            MasterData.NoteReported(known, reconnect.IntSyncParameters);
                            // Messages queued behind the reconnect are applied too; the answer to
                            // the reconnect is still under the unauthorized key.
                            var pushes = Process(found, container.Messages.Skip(1), ref masterDataChanged);
                            frames.Add(Generic(true, true, pushes));
                            session = found;
                            frames.AddRange(Frames(pushes));
                        }
                    }
                    else if (container.Messages[0] is MessageResponseBriverenGeneric)
                    {
                        // The client's answer to a container the server sent.
                        MasterData.NoteReported(known, ((MessageResponseBriverenGeneric)container.Messages[0]).MyIntSyncParameters);
                    }
                    else
                    {
                        var pushes = Process(session, container.Messages, ref masterDataChanged);
                        if (container.RequestingResponse)
                        {
                            frames.Add(Generic(true, true, pushes));
                        }
                        frames.AddRange(Frames(pushes));
                    }
                }
            }
            Write(frames);
            if (masterDataChanged)
            {
                server.PushMasterDataToOthers(this);
            }
            return true;
        }

        /// <summary>
        /// Applies the messages, saves what changed and returns the answers to send, followed by
        /// the master data this client lacks.
        /// </summary>
        private List<MessageBase> Process(SessionRecord active, IEnumerable<MessageBase> messages, ref bool masterDataChanged)
        {
            var pushes = new List<MessageBase>();
            var tripBook = new TripBook(server.State, active, installationId);
            bool any = false;
            foreach (MessageBase message in messages)
            {
                try
                {
                    tripBook.Apply(message, pushes);
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    // One message the server cannot apply must not stall the client's queue.
                    server.Log("sync: " + message.GetType().Name + " not applied: " + e.Message);
                }
                any = true;
            }
            if (any)
            {
                server.Save();
            }
            masterDataChanged = tripBook.MasterDataChanged;
            pushes.AddRange(MasterData.Pushes(server.State, known));
            return pushes;
        }

        /// <summary>
        /// The generic response: the container was read, the session holds, and the server's sync
        /// parameters; it says whether more containers follow.
        /// </summary>
        private byte[] Generic(bool decodedOk, bool sessionValid, List<MessageBase> following)
        {
            var response = new MessageResponseBriverenGeneric { ContainerDecodedOk = decodedOk, IsSessionValid = sessionValid, MyIntSyncParameters = MasterData.Parameters(server.State, installationId) };
            return new MessageContainer(new MessageBase[] { response }) { MessageQueueEmpty = following.Count == 0 }.Serialize(BufferSize, session == null ? null : session.KeyBytes);
        }

        /// <summary>
        /// Server-initiated containers: each asks for the client's response, the last one says the
        /// server's queue is empty (the client reports "in sync" only then).
        /// </summary>
        private List<byte[]> Frames(List<MessageBase> messages)
        {
            var containers = new List<List<MessageBase>>();
            int size = 0;
            foreach (MessageBase message in messages)
            {
                int messageSize = message.GetSerializedSize();
                if (containers.Count == 0 || size + messageSize > MaxContainerBytes)
                {
                    containers.Add(new List<MessageBase>());
                    size = 0;
                }
                containers.Last().Add(message);
                size += messageSize;
            }
            return containers.Select((c, i) => new MessageContainer(c.ToArray()) { RequestingResponse = true, MessageQueueEmpty = i == containers.Count - 1 }.Serialize(BufferSize, session.KeyBytes)).ToList();
        }

        private void Write(List<byte[]> frames)
        {
            lock (writeLock)
            {
                foreach (byte[] frame in frames)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                stream.Flush();
            }
        }
    }
}
