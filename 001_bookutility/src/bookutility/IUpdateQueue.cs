using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WebFunc;

namespace bookutility
{
	public interface Task
	{
		void runTask();
		bool cancelable();
	}
}
