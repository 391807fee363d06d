/*
 * Runs a bounded producer–consumer queue. Callers add items with Enqueue, which blocks while the
 * buffer holds max items, or with TryEnqueue, which returns false instead. A single background
 * thread, started in the constructor, hands each item to onDequeued in arrival order. Stop marks
 * the collection complete so the worker drains what is left and exits, Dispose calls Stop and then
 * releases the collection, and Clear drops items that are still pending.
 */
using Crestron.SimplSharp;                          					// For Basic SIMPL# Classes
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
	public class PCQueue<T> : IDisposable
	{
		public Action<T> onDequeued;
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		private string _name;
		private Thread _thread;
		private BlockingCollection<T> _inputFeedback;
		private string name() { return _name; }
		private void name(string n) { _name = n; }
		private Thread thread() { return _thread; }
		private void thread(Thread t) { _thread = t; }
		private BlockingCollection<T> inputFeedback() { return _inputFeedback; }
		private void inputFeedback(BlockingCollection<T> b) { _inputFeedback = b; }

		/// <summary>
		/// With the default max of 100, the 101st Enqueue waits until the worker takes an item. The
		/// worker starts here, so its start message can fire before onConsole is assigned.
		/// </summary>
		public PCQueue(string name, ThreadPriority priority = ThreadPriority.Normal, int max = 100)
		{
			this.name(name);
			this.inputFeedback(new BlockingCollection<T>(max));
			this.thread(new Thread(this.Worker) { IsBackground = true, Priority = priority });
			this.thread().Start();
		}
		public void Stop()
		{
			try
			{
				// Returns early on a repeat call, so CompleteAdding runs at most once.
				if (inputFeedback().IsAddingCompleted) return;
				inputFeedback().CompleteAdding();  // wake consumers and let them exit
				// Skips the join when Stop runs on the worker itself, for example from inside
				// onDequeued, because the worker cannot wait for its own exit; otherwise it waits
				// up to one second.
				if (Thread.CurrentThread != this.thread())
					this.thread()?.Join(1000);
			}
			catch (Exception) { /* swallow during shutdown */ }
		}
		public void Clear()
		{
			try
			{
				T drop;
				// The zero timeout means draining never waits; an item the worker has already
				// taken is not affected.
				while (inputFeedback().TryTake(out drop, 0)) { /* drain */ }
			}
			catch (Exception ex) { onException?.Invoke("PoolFeedback: " + name() + " Clear->", ex); }
		}
		/// <summary>
		/// The message is logged before Add. After Stop, Add throws InvalidOperationException,
		/// which is swallowed, so an item enqueued after shutdown is logged and then dropped
		/// without an error.
		/// </summary>
		public void Enqueue(T item)
		{
			try
			{
				onConsole?.Invoke($"PoolFeedback: {name()} Enqueue ->{item}");
				inputFeedback().Add(item); // blocks if at max
			}
			catch (InvalidOperationException) { }
			catch (Exception e) { onException?.Invoke("PoolFeedback: " + name() + " Enqueue->", e); }
		}
		public bool TryEnqueue(T item)
		{
			try
			{
				// Returns false when the buffer is full or adding is complete, and logs only after
				// a successful add.
				if (!inputFeedback().TryAdd(item, millisecondsTimeout: 0)) return false;
				onConsole?.Invoke($"PoolFeedback: {name()} Enqueue ->{item}");
				return true;
			}
			catch (InvalidOperationException) { return false; }
			catch (Exception ex) { onException?.Invoke($"PoolFeedback: " + name() + " Enqueue->", ex); return false; }
		}
		private void Worker()
		{
			onConsole?.Invoke($"PoolFeedback: {name()} Worker Start->");
			try
			{
				// Blocks until an item arrives. The loop ends once CompleteAdding has been called
				// and the buffer is empty.
				foreach (var tr in inputFeedback().GetConsumingEnumerable())
				{
					// Each item's exception is reported and the loop continues, so one failing
					// handler call does not stop the queue.
					try
					{
						onDequeued?.Invoke(tr); // consumer should own outbound send
					}
					catch (Exception ex)
					{
						onException?.Invoke($"PoolFeedback: " + name() + " Worker item failure->", ex);
					}
				}
			}
			catch (ObjectDisposedException)
			{
				// normal during Dispose()
			}
			catch (Exception e)
			{
				onException?.Invoke($"PoolFeedback: " + name() + " Worker Close->", e);
			}
			onConsole?.Invoke($"PoolFeedback: {name()} Worker Close->");
		}
		public void Dispose()
		{
			// Stop first so the consumer exits gracefully.
			try { this.Stop(); } catch (Exception) { }
			try
			{
				inputFeedback().Dispose();
			}
			catch (Exception) { /* swallow during shutdown */ }
		}
	}
}
