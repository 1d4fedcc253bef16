/*
 * Pools objects last-in-first-out under one lock: Pop hands back the most recently pushed object,
 * or asks the subclass for a new one when none is stored.
 */
using System.Collections.Generic;


namespace PelnoVo
{
	public abstract class ZenbetecSimpleStack
	{
		protected abstract object OnNewStackItem();

		private object _lock = new object();

		private LinkedList<object> _list = new LinkedList<object>();

		public ZenbetecSimpleStack()
		{
		}

		override public string ToString()
		{
			return string.Format("SimpleStack: Count {0}", _list.Count.ToString());
		}

		public object Pop()
		{
			object item = null;
			lock (_lock)
			{
				if (_list.Count == 0)
				{
					// This runs while the lock is held, so other Push and Pop calls wait until the
					// subclass has made the object.
					item = OnNewStackItem();
				}
				else
				{
					LinkedListNode<object> first;
					first = _list.First;
					item = first.Value;
					_list.RemoveFirst();
				}
			}
			

			return item;
		}

		public void Push(object obj)
		{
			lock(_lock)
			{
				_list.AddFirst(obj);
			}
		}
	}
}
