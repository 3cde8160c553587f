using System.Threading;

namespace BRIBELOR
{
	/// <summary>
	/// Counts the work items still outstanding. It starts at the number of items handed out,
	/// every finished item calls V() once, and WaitAll() blocks the caller until none remain.
	/// </summary>
	public class CountingSemaphore
	{
		private int count;

		public CountingSemaphore(int count)
		{
			this.count = count;
		}

		/// <summary>
		/// Number of work items not yet released.
		/// </summary>
		public int Count
		{
			get
			{
				lock (this)
				{
					return count;
				}
			}
		}

		/// <summary>
		/// Releases one work item and wakes the waiter once the last one is done.
		/// </summary>
		public void V()
		{
			lock (this)
			{
				if (count > 0)
				{
					count--;
				}
				if (count == 0)
				{
					Monitor.PulseAll(this);
				}
			}
		}

		/// <summary>
		/// Blocks until every work item has been released. Returns at once when none are outstanding.
		/// </summary>
		public void WaitAll()
		{
			lock (this)
			{
				while (count > 0)
				{
					Monitor.Wait(this);
				}
			}
		}
	}
}
