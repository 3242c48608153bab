// 替身（stand-in）：Silverlight 的 XAML 载入（Application.LoadComponent 与 System.Windows.Markup.XamlReader），
// 只懂本项目的 XAML 用到的写法：元素名对应替身类型，特性设属性或挂事件，属性元素，x:Name，Grid.Row/Column，{Binding X}。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml) { return XamlLoader.Build(XElement.Parse(xaml), null, null); }
    }
}

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] s_namespaces = { "System.Windows.Controls", "System.Windows.Shapes", "Microsoft.Phone.Controls", "Microsoft.Phone.Shell", "System.Windows" };
        static readonly Dictionary<string, Type> s_types = typeof(UIElement).Assembly.GetTypes()
            .Where(t => t.IsPublic && s_namespaces.Contains(t.Namespace))
            .OrderBy(t => Array.IndexOf(s_namespaces, t.Namespace))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        internal static XElement Read(Assembly assembly, string file)
        {
            using (Stream s = assembly.GetManifestResourceStream(file))
            {
                if (null == s) throw new InvalidOperationException("no XAML resource " + file);
                return XElement.Load(s);
            }
        }

        // 造出 x 所写的对象；component 不为空时它就是根，事件挂到它的方法上；data 是 {Binding} 的数据项
        internal static object Build(XElement x, object component, object data)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            object root = Build(x, component, component, data, names);
            FrameworkElement scope = root as FrameworkElement;
            if (null != scope) scope.m_names = names;
            return root;
        }

        static object Build(XElement x, object target, object component, object data, Dictionary<string, object> names)
        {
            if ("DataTemplate" == x.Name.LocalName) return new DataTemplate { m_content = x.Elements().First() };
            // Elements are matched by local name alone, whatever their XML namespace, and an
            // unknown name throws KeyNotFoundException from the lookup, where Silverlight throws
            // XamlParseException.
            object o = target ?? Activator.CreateInstance(s_types[x.Name.LocalName]);
            foreach (XAttribute a in x.Attributes().Where(a => !a.IsNamespaceDeclaration))
                Set(o, a, component, data, names);
            foreach (XElement child in x.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(o, Build(child, null, component, data, names));
                    continue;
                }
                PropertyInfo p = o.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                List<object> values = child.Elements().Select(e => Build(e, null, component, data, names)).ToList();
                if (0 == values.Count) continue;
                if (p.GetValue(o) is IList) values.ForEach(v => ((IList)p.GetValue(o)).Add(v));
                else p.SetValue(o, values[0]);
            }
            return o;
        }

        static void Set(object o, XAttribute a, object component, object data, Dictionary<string, object> names)
        {
            string name = a.Name.LocalName, value = a.Value;
            if ("Name" == name)
            {
                ((FrameworkElement)o).Name = value;
                names[value] = o;
                return;
            }
            if ("Grid.Row" == name) { Grid.SetRow((FrameworkElement)o, int.Parse(value)); return; }
            if ("Grid.Column" == name) { Grid.SetColumn((FrameworkElement)o, int.Parse(value)); return; }
            EventInfo ev = o.GetType().GetEvent(name);
            if (null != ev)
            {
                MethodInfo m = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, component, m));
                return;
            }
            PropertyInfo p = o.GetType().GetProperty(name);
            // Attributes with no matching writable property are skipped without error in this
            // stub, unlike Silverlight, which raises a XamlParseException for an unknown member.
            if (null == p || !p.CanWrite) return; // 替身不需要的特性，如 x:Class、SupportedOrientations
            object v = value;
            // {Binding X} is read once, at load time, from the data argument's property, unlike
            // Silverlight, which creates a binding that follows DataContext and updates on change;
            // binding options after the path are not parsed.
            if (value.StartsWith("{Binding "))
                v = data.GetType().GetProperty(value.Substring(9).TrimEnd('}').Trim()).GetValue(data);
            p.SetValue(o, Convert(v, p.PropertyType));
        }

        static void AddChild(object parent, object child)
        {
            if (parent is Panel) ((Panel)parent).Children.Add((UIElement)child);
            else if (parent is ItemsControl) ((ItemsControl)parent).Items.Add(child);
            else if (parent is Border) ((Border)parent).Child = (UIElement)child;
            else if (parent is ContentControl) ((ContentControl)parent).Content = child;
            else if (parent is UserControl) ((UserControl)parent).Content = (UIElement)child;
            else throw new NotSupportedException(parent.GetType().Name + " takes no child");
        }

        static object Convert(object v, Type t)
        {
            if (null == v || t.IsInstanceOfType(v)) return v;
            string s = v.ToString().Trim();
            if (typeof(string) == t) return s;
            if (typeof(double) == t) return "Auto" == s ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (typeof(int) == t) return int.Parse(s);
            if (typeof(bool) == t || typeof(bool?) == t) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s);
            if (typeof(Brush) == t) return new SolidColorBrush(ParseColor(s));
            if (typeof(Thickness) == t)
            {
                double[] n = s.Split(',').Select(d => double.Parse(d, CultureInfo.InvariantCulture)).ToArray();
                return 1 == n.Length ? new Thickness(n[0]) : 2 == n.Length ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (typeof(GridLength) == t)
            {
                if ("Auto" == s) return new GridLength(1, GridUnitType.Auto);
                if (s.EndsWith("*")) return new GridLength(1 == s.Length ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            // Values of types outside this list throw NotSupportedException, where Silverlight
            // would use the type's converter.
            throw new NotSupportedException("XAML value " + s + " for " + t.Name);
        }

        // 颜色：名字（Colors 的属性）或 #AARRGGBB / #RRGGBB
        static Color ParseColor(string s)
        {
            if (!s.StartsWith("#")) return (Color)typeof(Colors).GetProperty(s).GetValue(null);
            uint n = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (7 == s.Length) n |= 0xFF000000;
            return Color.FromArgb((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
        }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }
}
