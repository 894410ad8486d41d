/*
 * Keeps SocketAsyncEventArgs objects in a stack for reuse, with Push and Pop taking a lock on it,
 * and disposes whatever is still stored when the pool is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Briveren.Client.Services.Sockets
{
	sealed internal class SocketAsyncEventArgsPool : IDisposable
	{
		private readonly Stack<SocketAsyncEventArgs> pool;

		/// <summary>
		/// Capacity only presizes the stack and is not a limit.
		/// </summary>
		internal SocketAsyncEventArgsPool(int capacity)
		{
			pool = new Stack<SocketAsyncEventArgs>(capacity);
		}

		internal Int32 Count
		{
			get { return pool.Count; }
		}

		internal SocketAsyncEventArgs Pop()
		{
			lock (pool)
			{
				// An empty pool makes Stack.Pop throw InvalidOperationException.
				return pool.Pop();
			}
		}

		internal void Push(SocketAsyncEventArgs item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item", "Items added to a SocketAsyncEventArgsPool cannot be null");
			}

			lock (pool)
			{
				pool.Push(item);
			}
		}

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
				// Only args currently in the pool are disposed; popped ones are not reached.
				foreach (SocketAsyncEventArgs a in pool)
				{
					a.Dispose();
				}
			}
		}

		~SocketAsyncEventArgsPool()
		{
			Dispose(false);
		}
		#endregion
	}
}
