/*
 * Declares three task reordering policies and the delegate for task-ended events.
 */
namespace UnityThreading
{
	public enum TaskSortingSystem
	{
		NeverReorder,
		ReorderWhenAdded,
		ReorderWhenExecuted
	}
	
	public delegate void TaskEndedEventHandler(Task sender);
}
