// Replacement of the third-party thread helper (UnityThreadHelper, UnityThreading): actions run on
// real background threads, and dispatched actions run on the main thread, once a frame, from a
// hidden object's Update as the engine's main thread would run them.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class UnityThreadHelper
{
	private static readonly UnityThreading.Dispatcher m_dispatcher = new UnityThreading.Dispatcher();
	private static UnityThreading.DispatcherBehaviour m_behaviour;

	public static UnityThreading.Dispatcher Dispatcher
	{
		get
		{
			ensureBehaviour();
			return m_dispatcher;
		}
	}

	public static UnityThreading.ActionThread CreateThread(Action action)
	{
		ensureBehaviour();
		return new UnityThreading.ActionThread(action);
	}

	private static void ensureBehaviour()
	{
		if (Engine.isMainThread && !m_behaviour) {
			m_behaviour = new GameObject("[UnityThreadHelper]").AddComponent<UnityThreading.DispatcherBehaviour>();
		}
	}

	internal static void runDispatched()
	{
		m_dispatcher.runQueue();
	}
}

namespace UnityThreading
{
	public class ActionThread : IDisposable
	{
		private readonly Thread m_thread;

		public ActionThread(Action action)
		{
			m_thread = new Thread(() => {
				try {
					action();
				} catch (ThreadAbortException) {
					Thread.ResetAbort();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			});
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public bool IsAlive { get { return m_thread.IsAlive; } }

		public void Abort()
		{
			m_thread.Abort();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// One queued action; TaskEnded is raised once it has run on the main thread.
	/// </summary>
	public class Task
	{
		private readonly Action m_action;
		public event TaskEndedEventHandler TaskEnded;
		public bool HasEnded { get; private set; }

		internal Task(Action action)
		{
			m_action = action;
		}

		internal void run()
		{
			try {
				m_action();
			} catch (Exception e) {
				Debug.LogException(e);
			}
			HasEnded = true;
			if (TaskEnded != null) {
				TaskEnded(this);
			}
		}
	}

	public class Dispatcher
	{
		private readonly Queue<Task> m_queue = new Queue<Task>();

		public Task Dispatch(Action action)
		{
			Task task = new Task(action);
			lock (m_queue) {
				m_queue.Enqueue(task);
			}
			return task;
		}

		internal void runQueue()
		{
			Task[] tasks;
			lock (m_queue) {
				tasks = m_queue.ToArray();
				m_queue.Clear();
			}
			foreach (Task task in tasks) {
				task.run();
			}
		}
	}

	public class DispatcherBehaviour : MonoBehaviour
	{
		void Update()
		{
			UnityThreadHelper.runDispatched();
		}
	}
}
