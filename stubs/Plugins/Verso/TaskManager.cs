// Stands in for the Verso networking library: hands the socket threads' callbacks to the game's thread.
using System;
using System.Collections.Generic;

namespace Verso
{
	public static class TaskManager
	{
		private static readonly Queue<Action> pending = new Queue<Action>();

		internal static void Post(Action task)
		{
			lock (pending) {
				pending.Enqueue(task);
			}
		}

		/// <summary>Runs, on the caller's thread, the callbacks queued since the last call.</summary>
		public static void ProcessPendingTasks()
		{
			while (true) {
				Action next;
				lock (pending) {
					if (pending.Count == 0) {
						return;
					}
					next = pending.Dequeue();
				}
				next();
			}
		}
	}
}
