using System.Threading.Tasks;

namespace ALLATO.Framework.Extensions
{
	public static class TaskExtensions
	{
		/// <summary>True while the task has been started and has not ended; false for no task.</summary>
		public static bool IsRunning(this Task argTask) =>
			argTask != null && argTask.Status != TaskStatus.Created && !argTask.IsCompleted;
	}
}
