// Stand-in for the engine's main-thread synchronization context: work posted to it (such as the
// events of a WebClient started on the main thread) runs on the main thread, in order, once a frame.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	sealed class MainThreadContext : SynchronizationContext
	{
		readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

		public override void Post(SendOrPostCallback d, object state)
		{
			lock (queue) queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
		}

		public override SynchronizationContext CreateCopy() { return this; }

		internal void run()
		{
			KeyValuePair<SendOrPostCallback, object>[] work;
			lock (queue)
			{
				work = queue.ToArray();
				queue.Clear();
			}
			foreach (KeyValuePair<SendOrPostCallback, object> w in work) Engine.guard(() => w.Key(w.Value));
		}
	}
}
