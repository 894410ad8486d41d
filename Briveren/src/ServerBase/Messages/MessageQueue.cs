/*
 * Priority queue made of three FIFO queues. Dequeue and Peek take from the highest non-empty
 * level. DequeueMessages drains in that order until a size budget is reached. RemoveFromQueue
 * drops messages by SerializedType. Enqueue, Dequeue, Peek, Clear and the batch and removal
 * methods take one shared lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briveren.ServerBase.Messages
{
    public class MessageQueue
    {
        private Queue<MessageBase> highPriorityMessageQueue = new Queue<MessageBase>();
        private Queue<MessageBase> mediumPriorityMessageQueue = new Queue<MessageBase>();
        private Queue<MessageBase> lowPriorityMessageQueue = new Queue<MessageBase>();
        private object queueLocker = new object();

        #region Methods

        /// <summary>
        /// Sum of the three counts, read without taking the lock.
        /// </summary>
        public int Length
        {
            get
            {
                return highPriorityMessageQueue.Count + mediumPriorityMessageQueue.Count + lowPriorityMessageQueue.Count;
            }
        }

        public void Clear()
        {
            lock (queueLocker)
            {
                highPriorityMessageQueue.Clear();
                mediumPriorityMessageQueue.Clear();
                lowPriorityMessageQueue.Clear();
            }
        }

        public void Enqueue(MessageBase m)
        {
            lock (queueLocker)
            {
                // A priority other than these three matches no case and is not queued.
                switch (m.Priority)
                {
                    case MessagePriority.High:
                        highPriorityMessageQueue.Enqueue(m);
                        break;
                    case MessagePriority.Medium:
                        mediumPriorityMessageQueue.Enqueue(m);
                        break;
                    case MessagePriority.Low:
                        lowPriorityMessageQueue.Enqueue(m);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null when all three queues are empty, as Peek does.
        /// </summary>
        public MessageBase Dequeue()
        {
            lock (queueLocker)
            {
                if (highPriorityMessageQueue.Count > 0) return highPriorityMessageQueue.Dequeue();
                if (mediumPriorityMessageQueue.Count > 0) return mediumPriorityMessageQueue.Dequeue();
                if (lowPriorityMessageQueue.Count > 0) return lowPriorityMessageQueue.Dequeue();
                return null;
            }
        }

        public MessageBase Peek()
        {
            lock (queueLocker)
            {
                if (highPriorityMessageQueue.Count > 0) return highPriorityMessageQueue.Peek();
                if (mediumPriorityMessageQueue.Count > 0) return mediumPriorityMessageQueue.Peek();
                if (lowPriorityMessageQueue.Count > 0) return lowPriorityMessageQueue.Peek();
                return null;
            }
        }

        /// <summary>
        /// Greedy: stops at the first message that would exceed maxSerializedSize instead of
        /// skipping to smaller ones, which keeps priority order. With a budget of 100 and sizes 40,
        /// 50 and 30, it takes two messages (90). A head message larger than the budget yields an
        /// empty array.
        /// </summary>
        public MessageBase[] DequeueMessages(int maxSerializedSize)
        {
            int currentMessagesSize = 0;
            List<MessageBase> v = new List<MessageBase>();
            // Peek and Dequeue lock the same object again; C# locks are reentrant for the owning
            // thread, and holding the lock keeps the peeked message the one that is dequeued.
            lock (queueLocker)
            {
                while (true)
                {
                    if (this.Length == 0)
                    {
                        break;
                    }
                    MessageBase m = this.Peek();
                    int messageSize = m.GetSerializedSize();
                    if (currentMessagesSize + messageSize <= maxSerializedSize)
                    {
                        currentMessagesSize += messageSize;
                        m = this.Dequeue();
                        v.Add(m);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return v.ToArray();
        }

        public void RemoveFromQueue(IEnumerable<ushort> messagesToRemove)
        {
            lock (queueLocker)
            {
                // The rebuilt queues replace the fields, so this replacement must stay inside the
                // lock.
                this.highPriorityMessageQueue = RemoveFromQueue(highPriorityMessageQueue, messagesToRemove);
                this.mediumPriorityMessageQueue = RemoveFromQueue(mediumPriorityMessageQueue, messagesToRemove);
                this.lowPriorityMessageQueue = RemoveFromQueue(lowPriorityMessageQueue, messagesToRemove);
            }
        }
        #endregion

        /// <summary>
        /// Copies the messages whose SerializedType is not listed into a new queue, keeping their
        /// order. Matching is by type, so every message of a listed type is removed.
        /// </summary>
        private Queue<MessageBase> RemoveFromQueue(Queue<MessageBase> queue, IEnumerable<ushort> messagesToRemove)
        {
            Queue<MessageBase> removedQueue = new Queue<MessageBase>();
            foreach (MessageBase message in queue.ToList().Where(m => !messagesToRemove.Contains(m.SerializedType)))
            {
                removedQueue.Enqueue(message);
            }
            return removedQueue;
        }
    }
}
