using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace FensaRel
{
	/// <summary>
	/// Runs queued callbacks one at a time on a single background thread, each only after its own
	/// wait handle is signaled; items are taken in order, so a later item waits until the earlier
	/// one's handle fires.
	/// </summary>
	internal class SynchronizedCallQueue : IDisposable
	{
		public SynchronizedCallQueue()
		{
			queue = new Queue<_item>();
			startDequeue = new AutoResetEvent(false);
			purgeQueue = new ManualResetEvent(false);

			Thread waitThread = new Thread(waitDequeue);
			waitThread.Name = "SynchronizedCallQueue";
			waitThread.IsBackground = true;
			// The thread gets the queue and events through this struct rather than through the
			// instance fields.
			waitThread.Start(new _init() { _queue = queue, _startDequeue = startDequeue, _exit = purgeQueue });
		}

		~SynchronizedCallQueue()
		{
			Dispose(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public bool Add(WaitHandle semaphore, Delegate callback, params object[] parameters)
		{
			if (semaphore == null || callback == null)
				return false;

			lock (queue)
			{
				// The parameters are copied into a new array, so later changes to the caller's
				// array do not reach the queued call.
				queue.Enqueue(new _item() { _semaphore = semaphore, _callback = callback, _parameters = parameters.Select(p => p).ToArray() });
			}
			// AutoResetEvent wakes the worker once per Set; several Adds before it runs may
			// collapse into one wake-up, so the worker sets it again while items remain.
			startDequeue.Set();

			return true;
		}

		public int Count
		{
			get { return queue.Count; }
		}

		protected void Dispose(bool disposing)
		{
			// Only an explicit Dispose purges; the finalizer only marks the instance disposed.
			if (!isDisposed & disposing)
			{
				Purge();
			}
			isDisposed = true;
		}

		protected void Purge()
		{
			lock (queue)
			{
				queue.Clear();
			}
			// The exit event is manual-reset, so once set it stays set and stops the worker loop
			// and any wait on an item's handle.
			purgeQueue.Set();
		}

		protected void waitDequeue(object init)
		{
			_init i = (_init)init;
			WaitHandle[] handles = new WaitHandle[] { i._exit, i._startDequeue };

			// normally this loop should only check i._exit - but if by any chance the WaitHandle.WaitAny(handles) returns 
			// a timeout - the loop checks this
			 while(!handles[0].WaitOne(1))
			{
				// block until data in queue or exit..
				if(WaitHandle.WaitAny(handles) == 1)
				{
					_item item = null;

					lock (i._queue)
					{
						// in any case - a semaphore might have signaled 
						if (i._queue.Count > 0)
							item = i._queue.Dequeue();
						if (i._queue.Count > 0)
							((EventWaitHandle)i._startDequeue).Set();
					}

					if (item != null)
					{
						// Waits without a timeout on the item's handle, so an item whose handle is
						// never signaled blocks every later item until purge.
						if (WaitHandle.WaitAny(new WaitHandle[] { i._exit, item._semaphore }) == 1)
						{
							// DynamicInvoke runs on the worker thread, and an exception thrown by
							// the callback is not caught here.
							item._callback.DynamicInvoke(item._parameters); 
						}
					}
				}
			}
		}

		private Queue<_item> queue;
		private AutoResetEvent startDequeue;
		private ManualResetEvent purgeQueue;
		private bool isDisposed;

		private class _item
		{
			public WaitHandle _semaphore;
			public Delegate _callback;
			public object[] _parameters;
		}

		private struct _init
		{
			public Queue<_item> _queue;
			public WaitHandle _startDequeue;
			public WaitHandle _exit;
		}
	}
}
