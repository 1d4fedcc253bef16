/*
 * Thread-safe first-in first-out queue of objects. Its wait handle stays signalled while items are
 * queued, so a consumer can wait on the handle from Subscribe and then call Get.
 */
using System.Collections.Generic;
using System.Threading;


namespace PelnoVo
{
	public class ZenbetecFifoQueue
	{
		private object _lock = new object();

		private Queue<object> _queue = new Queue<object>();

		// signalled while the queue holds items
		private ManualResetEvent _signal = new ManualResetEvent(false);

		public bool Add(object obj)
		{
			lock (_lock)
			{
				_queue.Enqueue(obj);
				_signal.Set();
			}
			return true;
		}

		public object Get()
		{
			object item = null;
			lock (_lock)
			{
				if (_queue.Count > 0)
				{
					item = _queue.Dequeue();
				}
				// The signal is reset only once the last item is taken, so it stays set while
				// anything remains.
				if (_queue.Count == 0)
				{
					_signal.Reset();
				}
			}
			return item;
		}

		public void Clear()
		{
			lock (_lock)
			{
				_queue.Clear();
				_signal.Reset();
			}
		}

		public WaitHandle Subscribe()
		{
			return _signal;
		}
	}
}
