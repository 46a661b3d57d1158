using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.Concurrent;

namespace Effidit
{
	// the list is not safe for multi-threads "add", which means add should be made in main thread
	public class MessageQueue
	{
		/// <summary>
		/// Bounded FIFO: once it holds max_size_ items, each Add drops the oldest. Nothing here
		/// locks the queue.
		/// </summary>
		protected Queue<string> queue_ = new Queue<string>();
		protected int max_size_ = 50;

		public MessageQueue(int max_size = 50)
		{
			max_size_ = max_size;
		}

		public List<string> ToList()
		{
			return queue_.ToList();
		}

		public void Add(string str)
		{
			if ( queue_.Count >= max_size_ )
				queue_.Dequeue();
			queue_.Enqueue(str);
		}
	}

}
