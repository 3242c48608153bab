/*
 * A runnable unit of work that reports whether it may be cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace bookutility
{
	public interface Task
	{
		void runTask();
		bool cancelable();
	}
}
