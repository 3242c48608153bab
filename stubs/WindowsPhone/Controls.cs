// 替身（stand-in）：Silverlight 的 System.Windows.Controls 与 Shapes，只有本项目调用的成员，没有布局与绘制。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement m_owner;
        internal UIElementCollection(UIElement owner) { m_owner = owner; }
        /// <summary>
        /// Inserting an element that already has a parent just re-points its parent here, while
        /// Silverlight throws an InvalidOperationException for an element that is already another
        /// element's child.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); m_owner.Adopt(item); }
        protected override void SetItem(int index, UIElement item) { m_owner.Release(this[index]); base.SetItem(index, item); m_owner.Adopt(item); }
        protected override void RemoveItem(int index) { UIElement e = this[index]; base.RemoveItem(index); m_owner.Release(e); }
        protected override void ClearItems() { List<UIElement> old = this.ToList(); base.ClearItems(); old.ForEach(m_owner.Release); }
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Always returns true and moves no focus in this stub, while Silverlight returns false
        /// when the control cannot take focus.
        /// </summary>
        public bool Focus() { return true; }
    }

    public class ContentControl : Control
    {
        object m_content;
        public object Content
        {
            get { return m_content; }
            set { object old = m_content; m_content = value; ContentChanged(old as UIElement, value as UIElement); }
        }
        internal virtual void ContentChanged(UIElement old, UIElement now) { Release(old); Adopt(now); }
        internal override IEnumerable<UIElement> LogicalChildren() { if (m_content is UIElement) yield return (UIElement)m_content; }
    }

    public class UserControl : Control
    {
        UIElement m_content;
        public UIElement Content
        {
            get { return m_content; }
            set { Release(m_content); m_content = value; Adopt(value); }
        }
        internal override IEnumerable<UIElement> LogicalChildren() { if (null != m_content) yield return m_content; }
    }


    public class Button : ButtonBase
    {
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public sealed class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren() { return Children; }
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public static void SetRow(FrameworkElement element, int value) { element.SetAttached("Grid.Row", value); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetAttached("Grid.Column", value); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
    }

    public sealed class Border : FrameworkElement
    {
        UIElement m_child;
        public UIElement Child
        {
            get { return m_child; }
            set { Release(m_child); m_child = value; Adopt(value); }
        }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren() { if (null != m_child) yield return m_child; }
    }

    public sealed class ScrollViewer : ContentControl
    {
        // 模板的根元素，带 ScrollStates 状态组；内容放在它里面
        internal readonly Grid m_root = new Grid();

        public ScrollViewer()
        {
            VisualStateManager.GetVisualStateGroups(m_root).Add(new VisualStateGroup("ScrollStates", "Scrolling", "NotScrolling"));
            Adopt(m_root);
        }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double VerticalOffset { get; internal set; }
        public double ViewportHeight { get { return ActualHeight; } }
        internal override void ContentChanged(UIElement old, UIElement now)
        {
            if (null != old) m_root.Children.Remove(old);
            if (null != now) m_root.Children.Add(now);
        }
        internal override IEnumerable<UIElement> LogicalChildren() { yield return m_root; }
    }


    public sealed class ProgressBar : RangeBase
    {
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get; set; }
    }

    public sealed class Slider : RangeBase
    {
        public Slider() { Maximum = 10; }
        public Orientation Orientation { get; set; }
    }

    public sealed class ItemCollection : Collection<object>
    {
        readonly ItemsControl m_owner;
        internal ItemCollection(ItemsControl owner) { m_owner = owner; }
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); m_owner.m_host.Children.Insert(index, m_owner.Visual(item)); }
        protected override void SetItem(int index, object item) { RemoveItem(index); InsertItem(index, item); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); m_owner.m_host.Children.RemoveAt(index); m_owner.ItemsChanged(); }
        protected override void ClearItems() { base.ClearItems(); m_owner.m_host.Children.Clear(); m_owner.ItemsChanged(); }
    }

    // 条目的承载面板，记着它属于哪个 ItemsControl
    internal sealed class ItemsHost : StackPanel
    {
        internal ItemsControl Owner;
    }

    public class ItemsControl : Control
    {
        internal readonly ItemsHost m_host = new ItemsHost();
        IEnumerable m_source;

        public ItemsControl()
        {
            m_host.Owner = this;
            Items = new ItemCollection(this);
            Adopt(m_host);
        }
        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }

        // Items 跟随 ItemsSource（ObservableCollection）
        public IEnumerable ItemsSource
        {
            get { return m_source; }
            set
            {
                if (m_source is INotifyCollectionChanged) ((INotifyCollectionChanged)m_source).CollectionChanged -= OnSourceChanged;
                m_source = value;
                if (m_source is INotifyCollectionChanged) ((INotifyCollectionChanged)m_source).CollectionChanged += OnSourceChanged;
                OnSourceChanged(null, null);
            }
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Clear();
            // Every change to the source, whatever its kind, clears and rebuilds all of Items, and
            // Items stays writable. In Silverlight, Items is read-only while ItemsSource is set,
            // and changing it throws.
            if (null != m_source) foreach (object o in m_source) Items.Add(o);
        }

        internal UIElement Visual(object item)
        {
            if (item is UIElement) return (UIElement)item;
            return null != ItemTemplate ? ItemTemplate.Create(item) : new TextBlock { Text = "" + item };
        }

        internal virtual void ItemsChanged() { }
        internal override IEnumerable<UIElement> LogicalChildren() { yield return m_host; }
    }


    public class ListBox : Selector
    {
        // 模板：条目放在一个 ScrollViewer 里
        internal readonly ScrollViewer m_scroll = new ScrollViewer();

        public ListBox()
        {
            m_scroll.Content = m_host;
            Adopt(m_scroll);
        }
        /// <summary>
        /// Does nothing in this stub, while Silverlight's ListBox scrolls so the item is visible.
        /// </summary>
        public void ScrollIntoView(object item) { }
        internal override IEnumerable<UIElement> LogicalChildren() { yield return m_scroll; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public abstract class RangeBase : Control
    {
        double m_min, m_max = 1, m_value;
        public double Minimum { get { return m_min; } set { m_min = value; Value = m_value; } }
        public double Maximum { get { return m_max; } set { m_max = value; Value = m_value; } }
        public double Value
        {
            get { return m_value; }
            set
            {
                double old = m_value;
                m_value = Math.Max(m_min, Math.Min(m_max, value));
                if (old != m_value) ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(old, m_value));
            }
        }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public abstract class Selector : ItemsControl
    {
        int m_selected = -1;
        public int SelectedIndex
        {
            get { return m_selected; }
            // Changing the selection raises no SelectionChanged event here, while Silverlight's
            // Selector does.
            set { m_selected = value >= 0 && value < Items.Count ? value : -1; }
        }
        public object SelectedItem
        {
            get { return m_selected >= 0 ? Items[m_selected] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
        internal override void ItemsChanged() { if (m_selected >= Items.Count) m_selected = -1; }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public sealed class Ellipse : Shape
    {
    }
}
