/*
 * Runs actions as started tasks and forwards any fault to OnTaskException subscribers.
 */
using System;
using System.Threading.Tasks;

namespace Briveren.Client.Services
{
	public static class TaskHelper
	{
		public delegate void OnTaskExceptionHandler (Exception e);

		public static event OnTaskExceptionHandler OnTaskException;

		public static void StartNew (Action action)
		{
			var task = new Task (action);

			// Runs only if the action throws.
			task.ContinueWith (ExceptionHandler, TaskContinuationOptions.OnlyOnFaulted);
			task.Start ();
		}

		static void ExceptionHandler (Task task)
		{
			var aggregateException = task.Exception;

			// Only the first inner exception reaches subscribers; with none subscribed, it goes
			// unreported.
			if (OnTaskException != null)
				OnTaskException (aggregateException.InnerException);
		}

	}
}
