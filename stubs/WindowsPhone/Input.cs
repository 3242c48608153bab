// 替身（stand-in）：Silverlight 的 System.Windows.Input 与 System.Windows.Threading，只有本项目调用的成员。
// 输入由宿主（控制台或测试）引发；调度器的队列只由宿主的线程来运行。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace System.Windows.Input
{
    public enum Key { None, Enter }
    public enum TouchAction { Down, Move, Up }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs { }
    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs { }
    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs { }

    public sealed class MouseButtonEventArgs : RoutedEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class GestureEventArgs : RoutedEventArgs
    {
        internal bool IsHold;
        internal Point Position;

        // 点按的位置：目标元素的中心，换算到 relativeTo 之中
        public Point GetPosition(UIElement relativeTo)
        {
            return UIElement.Within(relativeTo, Position);
        }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public sealed class TouchPoint
    {
        internal TouchPoint(TouchAction action, Point position) { Action = action; Position = position; }
        public TouchAction Action { get; private set; }
        public Point Position { get; private set; }
    }

    public sealed class TouchPointCollection : Collection<TouchPoint> { }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        readonly TouchAction m_action;
        readonly Point m_position;
        internal TouchFrameEventArgs(TouchAction action, Point position) { m_action = action; m_position = position; }

        public TouchPointCollection GetTouchPoints(UIElement relativeTo)
        {
            // Always holds exactly one point, so multi-touch frames, which Silverlight reports
            // with several points, never appear here.
            return new TouchPointCollection { new TouchPoint(m_action, UIElement.Within(relativeTo, m_position)) };
        }
    }
    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;
        internal static void Report(TouchAction action, Point position) { FrameReported?.Invoke(null, new TouchFrameEventArgs(action, position)); }
        internal static void Reset() { FrameReported = null; }
    }
}

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();

        sealed class Item
        {
            public DateTime Due;
            public Action Action;
            public object Owner;
        }

        readonly object m_lock = new object();
        readonly List<Item> m_items = new List<Item>();

        /// <summary>
        /// Returns nothing, while Silverlight returns a DispatcherOperation. The action runs only
        /// when the host drains the queue through RunOne.
        /// </summary>
        public void BeginInvoke(Action a) { Schedule(TimeSpan.Zero, a, null); }

        internal void Schedule(TimeSpan delay, Action a, object owner)
        {
            lock (m_lock)
            {
                Item item = new Item { Due = DateTime.UtcNow + delay, Action = a, Owner = owner };
                int at = m_items.FindLastIndex(i => i.Due <= item.Due) + 1;
                m_items.Insert(at, item);
                Monitor.PulseAll(m_lock);
            }
        }

        internal void Cancel(object owner)
        {
            lock (m_lock) m_items.RemoveAll(i => i.Owner == owner);
        }

        internal bool HasDueWithin(TimeSpan span)
        {
            lock (m_lock) return m_items.Count > 0 && m_items[0].Due <= DateTime.UtcNow + span;
        }

        // 运行一个到期的条目；最多等 wait 那么久，没有则返回 false
        internal bool RunOne(TimeSpan wait)
        {
            Item item;
            lock (m_lock)
            {
                DateTime end = DateTime.UtcNow + wait;
                while (true)
                {
                    DateTime now = DateTime.UtcNow;
                    if (m_items.Count > 0 && m_items[0].Due <= now) break;
                    if (now >= end) return false;
                    DateTime next = m_items.Count > 0 && m_items[0].Due < end ? m_items[0].Due : end;
                    Monitor.Wait(m_lock, TimeSpan.FromMilliseconds(Math.Max(1, (next - now).TotalMilliseconds)));
                }
                item = m_items[0];
                m_items.RemoveAt(0);
            }
            item.Action();
            return true;
        }
    }
}
