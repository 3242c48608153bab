// 替身（stand-in）：Windows Phone 7.1 Silverlight 的 System.Windows 核心类型，只有本项目调用的成员。
// 没有布局引擎，也没有像素：元素树、事件、尺寸与偏移只做到 ../../README.md 所述的朴素行为。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextWrapping { NoWrap, Wrap }
    public enum TextTrimming { None, WordEllipsis }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct FontWeight
    {
        internal int Weight;
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public bool HasTimeSpan { get; private set; }
        public TimeSpan TimeSpan { get; private set; }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public sealed class DependencyProperty
    {
    }

    public sealed class PropertyPath
    {
        public PropertyPath(object path) { Path = path; }
        public object Path { get; private set; }
    }

    public class DependencyObject
    {
        readonly Dictionary<string, object> m_attached = new Dictionary<string, object>();
        internal object GetAttached(string key) { object v; return m_attached.TryGetValue(key, out v) ? v : null; }
        internal void SetAttached(string key, object value) { m_attached[key] = value; }
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
    }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        internal UIElement m_parent;
        internal bool m_loaded;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event KeyEventHandler KeyUp;

        // 逻辑子元素：载入事件、查找与屏幕都沿着它走
        internal virtual IEnumerable<UIElement> LogicalChildren() { return Enumerable.Empty<UIElement>(); }

        // 宿主引发的输入事件，sender 为挂着处理函数的元素
        internal void Raise(RoutedEventArgs e)
        {
            // Only this element's handlers run, and OriginalSource is left unset. Silverlight
            // routes Tap, Hold, KeyUp, the manipulation events and MouseLeftButtonUp up through
            // the parent elements.
            if (e is ManipulationStartedEventArgs) ManipulationStarted?.Invoke(this, (ManipulationStartedEventArgs)e);
            else if (e is ManipulationDeltaEventArgs) ManipulationDelta?.Invoke(this, (ManipulationDeltaEventArgs)e);
            else if (e is ManipulationCompletedEventArgs) ManipulationCompleted?.Invoke(this, (ManipulationCompletedEventArgs)e);
            else if (e is MouseButtonEventArgs) MouseLeftButtonUp?.Invoke(this, (MouseButtonEventArgs)e);
            else if (e is KeyEventArgs) KeyUp?.Invoke(this, (KeyEventArgs)e);
            else if (e is GestureEventArgs && ((GestureEventArgs)e).IsHold) Hold?.Invoke(this, (GestureEventArgs)e);
            else if (e is GestureEventArgs) Tap?.Invoke(this, (GestureEventArgs)e);
        }

        internal void SetLoaded(bool loaded)
        {
            if (m_loaded == loaded) return;
            m_loaded = loaded;
            (this as FrameworkElement)?.RaiseLoaded(loaded);
            foreach (UIElement child in LogicalChildren().ToList()) child.SetLoaded(loaded);
        }

        internal void Adopt(UIElement child)
        {
            if (null == child) return;
            child.m_parent = this;
            if (m_loaded) child.SetLoaded(true);
        }

        internal void Release(UIElement child)
        {
            if (null == child || child.m_parent != this) return;
            child.m_parent = null;
            child.SetLoaded(false);
        }

        // 元素在页面中的偏移：各级的 Margin 与在父元素中的竖直对齐
        internal Point Offset()
        {
            // Horizontal alignment, Grid rows and columns, StackPanel stacking and RenderTransform
            // add nothing here, so siblings in a StackPanel get the same offset. In Silverlight,
            // layout places them apart.
            double x = 0, y = 0;
            for (FrameworkElement e = this as FrameworkElement; null != e; e = e.m_parent as FrameworkElement)
            {
                x += e.Margin.Left;
                FrameworkElement p = e.m_parent as FrameworkElement;
                if (null != p && VerticalAlignment.Bottom == e.VerticalAlignment) y += p.ActualHeight - e.ActualHeight - e.Margin.Bottom;
                else if (null != p && VerticalAlignment.Center == e.VerticalAlignment) y += (p.ActualHeight - e.ActualHeight) / 2;
                else y += e.Margin.Top;
            }
            return new Point(x, y);
        }

        // 页面中的点换算到 relativeTo 之中；relativeTo 为空时不变
        internal static Point Within(UIElement relativeTo, Point point)
        {
            Point other = null == relativeTo ? new Point() : relativeTo.Offset();
            return new Point(point.X - other.X, point.Y - other.Y);
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point at = Within(visual, Offset());
            return new TranslateTransform { X = at.X, Y = at.Y };
        }

        /// <summary>
        /// Does nothing in this stub, because sizes are never measured and come only from Width,
        /// Height or an ancestor.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> m_names;

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>
        /// An unset Width falls back to the parent's size, or to the screen for a root, with no
        /// layout pass. In Silverlight, ActualWidth is 0 before layout and then the measured size.
        /// </summary>
        public double ActualWidth { get { return !double.IsNaN(Width) ? Width : m_parent is FrameworkElement ? ((FrameworkElement)m_parent).ActualWidth : PhoneHost.ScreenWidth; } }
        public double ActualHeight { get { return !double.IsNaN(Height) ? Height : m_parent is FrameworkElement ? ((FrameworkElement)m_parent).ActualHeight : PhoneHost.ScreenHeight; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public FlowDirection FlowDirection { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public DependencyObject Parent { get { return m_parent; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal void RaiseLoaded(bool loaded)
        {
            (loaded ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        public object FindName(string name)
        {
            object o;
            for (FrameworkElement e = this; null != e; e = e.m_parent as FrameworkElement)
                if (null != e.m_names && e.m_names.TryGetValue(name, out o)) return o;
            return null;
        }
    }

    public sealed class DataTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement m_content;

        // 为一个数据项造出它的元素，{Binding X} 从该项读取
        internal UIElement Create(object item)
        {
            FrameworkElement e = (FrameworkElement)XamlLoader.Build(m_content, null, item);
            e.DataContext = item;
            return e;
        }
    }

    public sealed class VisualState
    {
        public string Name { get; internal set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; internal set; }
        public VisualState NewState { get; internal set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        internal VisualStateGroup(string name, params string[] states)
        {
            Name = name;
            States = states.Select(s => new VisualState { Name = s }).ToList();
        }
        public string Name { get; private set; }
        public IList States { get; private set; }
        /// <summary>
        /// Nothing in this class raises CurrentStateChanged, so the Scrolling and NotScrolling
        /// changes that Silverlight reports while a ScrollViewer scrolls never arrive here.
        /// </summary>
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;
    }

    public static class VisualStateManager
    {
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetAttached("VisualStateGroups");
            if (null == groups) obj.SetAttached("VisualStateGroups", groups = new List<VisualStateGroup>());
            return groups;
        }
    }

    public sealed class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public sealed class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public sealed class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        /// <summary>
        /// No code in this class raises UnhandledException, while Silverlight raises it for
        /// exceptions that escape the application's code.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // 载入组件的 XAML：程序集里以文件名为名的嵌入资源
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string file = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.LastIndexOf('/') + 1);
            XamlLoader.Build(XamlLoader.Read(component.GetType().Assembly, file), component, null);
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The caption is dropped here, while Silverlight's MessageBox shows it as the title.
            return PhoneHost.ShowMessage(messageBoxText, button);
        }
    }
}
