// 替身（stand-in）：Silverlight 的 System.Windows.Media、.Imaging 与 .Animation，只有本项目调用的成员。
// 没有渲染器：WriteableBitmap 只量出文字的大小并记下画上去的每行文字，故事板在调度器上按时完成。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = new DependencyProperty();
        public double X { get; set; }
        public double Y { get; set; }
        public override Point Transform(Point point) { return new Point(point.X + X, point.Y + Y); }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return reference is UIElement ? ((UIElement)reference).LogicalChildren().Count() : 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).LogicalChildren().ElementAt(childIndex);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal byte[] m_data;
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>
        /// Only copies the bytes and decodes nothing, so PixelWidth and PixelHeight stay 0.
        /// Silverlight decodes the image and sets both.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream m = new MemoryStream();
            streamSource.CopyTo(m);
            m_data = m.ToArray();
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        int[] m_pixels;

        // 画上去的文字与它的位置，屏幕据此印出一页
        internal readonly List<KeyValuePair<Point, string>> m_lines = new List<KeyValuePair<Point, string>>();

        public WriteableBitmap(int pixelWidth, int pixelHeight) { PixelWidth = pixelWidth; PixelHeight = pixelHeight; }

        // 量出一个 TextBlock：每字 FontSize 宽，FontSize * 4/3 高
        public WriteableBitmap(UIElement element, Transform transform)
        {
            TextBlock text = element as TextBlock;
            if (null == text) return;
            PixelWidth = (int)(text.FontSize * text.Text.Length);
            PixelHeight = (int)(text.FontSize * 4 / 3);
        }

        /// <summary>
        /// The drawn text never reaches these pixels, which stay all zero because Render only
        /// records lines. In Silverlight, Render and Invalidate draw into Pixels.
        /// </summary>
        public int[] Pixels { get { return m_pixels ?? (m_pixels = new int[PixelWidth * PixelHeight]); } }

        // 文字的样式与画布的底色，屏幕印在一页之首
        internal string m_style = "";
        internal string m_background = "";

        public void Render(UIElement element, Transform transform)
        {
            if (element is Panel && ((Panel)element).Background is SolidColorBrush)
                m_background = Hex(((SolidColorBrush)((Panel)element).Background).Color);
            TextBlock text = element as TextBlock;
            if (null == text) return;
            Point at = null == transform ? new Point() : transform.Transform(new Point());
            m_lines.Add(new KeyValuePair<Point, string>(at, text.Text));
            m_style = text.FontSize + " " + (null == text.FontFamily ? "" : text.FontFamily.Source + " ") + (text.FontWeight.Weight > 400 ? "Bold" : "Normal")
                + (text.Foreground is SolidColorBrush ? " " + Hex(((SolidColorBrush)text.Foreground).Color) : "");
        }

        static string Hex(Color c) { return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

        /// <summary>
        /// Does nothing here, while Silverlight redraws the bitmap from Pixels.
        /// </summary>
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public sealed class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        // 在调度器上过了时长才完成，不在 Begin 里完成
        public void Begin()
        {
            Stop();
            // No animation changes its target's value. Only Completed is raised, after the longest
            // duration. Silverlight animates the target property as it runs.
            TimeSpan length = Duration.HasTimeSpan ? Duration.TimeSpan
                : Children.Select(c => c.Duration.HasTimeSpan ? c.Duration.TimeSpan : TimeSpan.Zero).DefaultIfEmpty().Max();
            Dispatcher.Current.Schedule(length, RaiseCompleted, this);
        }

        public void Stop() { Dispatcher.Current.Cancel(this); }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetAttached("Storyboard.Target", target); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetAttached("Storyboard.TargetProperty", path); }
    }
}
