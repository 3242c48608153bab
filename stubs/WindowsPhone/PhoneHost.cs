// 替身（stand-in）：手机本身。控制台上的手机：启动应用，一行一个命令地引发点按、长按、触摸、按键与返回键，
// 让调度器跑到安静，再印出屏幕。测试也用这些函数来操作应用。
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public static class PhoneHost
    {
        public const double ScreenWidth = 480;
        public const double ScreenHeight = 800;

        static MessageBoxResult s_answer = MessageBoxResult.OK;
        static ContextMenu s_menu;

        public static readonly List<string> Messages = new List<string>();
        public static readonly List<Uri> Browsed = new List<Uri>();
        public static TextWriter Out { get; set; }
        public static bool Ended { get; private set; }
        public static PhoneApplicationFrame Frame { get { return PhoneApplicationFrame.Current; } }
        public static PhoneApplicationPage Page { get { return null == Frame ? null : Frame.Content as PhoneApplicationPage; } }
        public static ContextMenu OpenMenu { get { return null != s_menu && s_menu.IsOpen ? s_menu : null; } }

        // 手机的一方：引发 Launching（从墓碑状态恢复时是 Activated），导航到起始页
        public static void Start(Application app, string uri, bool tombstoned = false)
        {
            Ended = false;
            s_menu = null;
            s_answer = MessageBoxResult.OK;
            Messages.Clear();
            Browsed.Clear();
            System.Windows.Input.Touch.Reset();
            if (tombstoned) PhoneApplicationService.Current.RaiseActivated();
            else PhoneApplicationService.Current.RaiseLaunching();
            Frame.Navigate(new Uri(uri, UriKind.Relative));
            Wait();
        }

        // 结束应用：当前页离开，PhoneApplicationService.Closing（进入墓碑状态时是 Deactivated）
        public static void Quit(bool tombstone = false)
        {
            if (Ended || null == Frame) return;
            Ended = true;
            PhoneApplicationPage page = Page;
            if (null != page)
            {
                page.NavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(Frame.CurrentSource, System.Windows.Navigation.NavigationMode.Back, null));
                page.SetLoaded(false);
            }
            if (tombstone) PhoneApplicationService.Current.RaiseDeactivated();
            else PhoneApplicationService.Current.RaiseClosing();
        }

        // 让调度器跑到安静：settle 秒内没有新条目，且一秒内没有到期的动画
        public static void Wait(double settle = 0.3)
        {
            while (Dispatcher.Current.RunOne(TimeSpan.FromSeconds(settle)) || Dispatcher.Current.HasDueWithin(TimeSpan.FromSeconds(1))) { }
        }

        // 让调度器跑到 done 成立，最多 seconds 秒
        public static bool RunUntil(Func<bool> done, double seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                Dispatcher.Current.RunOne(TimeSpan.FromMilliseconds(50));
            }
            return true;
        }

        /// <summary>
        /// Nothing is shown and no one is asked, whereas a phone's MessageBox.Show waits for the
        /// user to choose: an OKCancel box gets the answer queued by Answer, OK if none was queued,
        /// and any other box gets OK. The queued answer goes back to OK after every box, so "answer
        /// cancel" covers only the next box.
        /// </summary>
        internal static MessageBoxResult ShowMessage(string text, MessageBoxButton button)
        {
            MessageBoxResult answer = MessageBoxButton.OKCancel == button ? s_answer : MessageBoxResult.OK;
            s_answer = MessageBoxResult.OK;
            Messages.Add(text);
            Out?.WriteLine("MessageBox: " + text + " -> " + answer);
            return answer;
        }

        /// <summary>
        /// The address is only recorded and written out; no browser opens as it would for
        /// WebBrowserTask.Show on a phone.
        /// </summary>
        internal static void Browse(Uri uri)
        {
            Browsed.Add(uri);
            Out?.WriteLine("WebBrowserTask: " + uri);
        }

        public static void Answer(MessageBoxResult answer) { s_answer = answer; }

        static IEnumerable<UIElement> Path(UIElement e)
        {
            for (; null != e; e = e.m_parent) yield return e;
        }

        static void Bubble(UIElement target, RoutedEventArgs e)
        {
            e.OriginalSource = target;
            foreach (UIElement u in Path(target).ToList()) u.Raise(e);
        }

        // 点按：ListBox 先选中条目，再 ManipulationStarted、MouseLeftButtonUp（按钮上没有）、Click、ManipulationCompleted、Tap
        public static void Tap(object target)
        {
            MenuItem item = target as MenuItem;
            if (null != item)
            {
                s_menu.IsOpen = false;
                item.RaiseClick();
                return;
            }
            if (null != s_menu) s_menu.IsOpen = false;
            UIElement element = (UIElement)target;
            ButtonBase button = Path(element).OfType<ButtonBase>().FirstOrDefault();
            if (null != button && !button.IsEnabled) return;
            foreach (UIElement u in Path(element))
            {
                ItemsHost host = u.m_parent as ItemsHost;
                if (null != host && host.Owner is Selector) ((Selector)host.Owner).SelectedIndex = host.Children.IndexOf(u);
            }
            Bubble(element, new ManipulationStartedEventArgs());
            if (null == button) Bubble(element, new MouseButtonEventArgs());
            else button.RaiseClick();
            Bubble(element, new ManipulationCompletedEventArgs());
            FrameworkElement fe = element as FrameworkElement;
            Point at = element.Offset();
            if (null != fe) at = new Point(at.X + fe.ActualWidth / 2, at.Y + fe.ActualHeight / 2);
            Bubble(element, new GestureEventArgs { Position = at });
        }

        // 长按：ManipulationStarted、Hold，再打开元素或其祖先上的 ContextMenu
        public static void Hold(UIElement target)
        {
            if (null != s_menu) s_menu.IsOpen = false;
            Bubble(target, new ManipulationStartedEventArgs());
            Bubble(target, new GestureEventArgs { IsHold = true });
            s_menu = Path(target).Select(u => ContextMenuService.GetContextMenu(u)).FirstOrDefault(m => null != m);
            if (null != s_menu) s_menu.IsOpen = true;
        }

        public static void Type(TextBox box, string text) { box.Text = text; }

        public static void Enter(TextBox box) { Bubble(box, new KeyEventArgs { Key = Key.Enter }); }

        public static void Swipe(int index)
        {
            Panorama panorama = Elements(Page, false).OfType<Panorama>().First();
            panorama.Select(index);
        }

        public static void Touch(double x, double y)
        {
            System.Windows.Input.Touch.Report(TouchAction.Down, new Point(x, y));
            System.Windows.Input.Touch.Report(TouchAction.Up, new Point(x, y));
        }

        // 拖动：按下，每 40 点一个移动，抬起
        public static void Drag(double x1, double x2, double y)
        {
            System.Windows.Input.Touch.Report(TouchAction.Down, new Point(x1, y));
            double step = x2 > x1 ? 40 : -40;
            for (double x = x1 + step; (x2 - x) * step > 0; x += step)
                System.Windows.Input.Touch.Report(TouchAction.Move, new Point(x, y));
            System.Windows.Input.Touch.Report(TouchAction.Move, new Point(x2, y));
            System.Windows.Input.Touch.Report(TouchAction.Up, new Point(x2, y));
        }

        // 返回键：BackKeyPress，未取消则后退；在第一页上则结束应用
        public static void Back()
        {
            CancelEventArgs e = new CancelEventArgs();
            Page.RaiseBackKeyPress(e);
            if (e.Cancel) return;
            if (Frame.BackStack.Any()) Frame.GoBack();
            else Quit();
        }

        public static bool AppBar(string text)
        {
            ApplicationBar bar = Page.ApplicationBar;
            if (null == bar || !bar.IsVisible) return false;
            ApplicationBarIconButton button = bar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text);
            ApplicationBarMenuItem item = bar.MenuItems.OfType<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == text);
            if (null != button && button.IsEnabled) button.RaiseClick();
            else if (null != item && item.IsEnabled) item.RaiseClick();
            else return false;
            return true;
        }

        // 看得见的元素，按树的次序；全景视图只看选中的一项
        public static IEnumerable<UIElement> Elements(UIElement root, bool visibleOnly = true)
        {
            if (null == root || (visibleOnly && Visibility.Collapsed == root.Visibility)) yield break;
            yield return root;
            IEnumerable<UIElement> children = root.LogicalChildren();
            if (root is Panorama)
            {
                Panorama p = (Panorama)root;
                children = p.Items.OfType<UIElement>().Where(i => i == p.SelectedItem);
            }
            foreach (UIElement c in children)
                foreach (UIElement e in Elements(c, visibleOnly)) yield return e;
        }

        // X 是 x:Name、看得见的文字、内容或标题、图片来源的一部分，或类型名；树中最先者
        public static object Find(string x)
        {
            if (null != OpenMenu)
            {
                MenuItem item = OpenMenu.Items.OfType<MenuItem>().FirstOrDefault(m => x == "" + m.Header);
                if (null != item) return item;
            }
            List<UIElement> all = Elements(Page).ToList();
            return all.FirstOrDefault(e => Matches(e, x)) ?? all.FirstOrDefault(e => e.GetType().Name == x);
        }

        static bool Matches(UIElement e, string x)
        {
            FrameworkElement fe = e as FrameworkElement;
            if (null != fe && fe.Name == x) return true;
            if (e is TextBlock) return ((TextBlock)e).Text == x;
            if (e is TextBox) return ((TextBox)e).Text == x;
            if (e is PanoramaItem) return x == Text(((PanoramaItem)e).Header);
            if (e is ToggleSwitch) return x == Text(((ToggleSwitch)e).Header);
            if (e is ContentControl && !(((ContentControl)e).Content is UIElement)) return x == "" + ((ContentControl)e).Content;
            if (e is Image && ((Image)e).Source is BitmapImage && null != ((BitmapImage)((Image)e).Source).UriSource)
                return ((BitmapImage)((Image)e).Source).UriSource.OriginalString.Contains(x);
            return false;
        }

        static string Text(object header)
        {
            return header is TextBlock ? ((TextBlock)header).Text : "" + header;
        }

        // 一个命令；quit 与结束应用时返回 false
        public static bool Command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, 2);
            string arg = w.Length > 1 ? w[1] : "";
            string[] n = arg.Split(' ');
            switch (w[0])
            {
                case "tap": Tap(Found(arg)); break;
                case "hold": Hold((UIElement)Found(arg)); break;
                case "type": Type((TextBox)Found(n[0]), arg.Substring(n[0].Length).Trim()); break;
                case "enter": Enter((TextBox)Found(arg)); break;
                case "appbar": if (!AppBar(arg)) throw new InvalidOperationException("no application bar item " + arg); break;
                case "swipe": Swipe(int.Parse(arg)); break;
                case "touch": Touch(double.Parse(n[0]), double.Parse(n[1])); break;
                case "drag": Drag(double.Parse(n[0]), double.Parse(n[1]), double.Parse(n[2])); break;
                case "back": Back(); break;
                case "answer": Answer("cancel" == arg ? MessageBoxResult.Cancel : MessageBoxResult.OK); break;
                case "wait": RunUntil(() => !Dispatcher.Current.HasDueWithin(TimeSpan.FromSeconds(5)), 5); break;
                case "quit": Quit(); return false;
                default: throw new InvalidOperationException("unknown command " + w[0]);
            }
            return !Ended;
        }

        static object Found(string x)
        {
            object o = Find(x);
            if (null == o) throw new InvalidOperationException("nothing on the screen is " + x);
            return o;
        }

        // 控制台上的手机：在本线程上启动应用，然后一行一个命令，每个之后印出屏幕
        public static void Run(Application app, string uri)
        {
            Out = Console.Out;
            Start(app, uri);
            Out.Write(Screen());
            string line;
            while (!Ended && null != (line = Console.ReadLine()))
            {
                if ("" == line.Trim()) continue;
                Out.WriteLine("> " + line);
                try { Command(line); }
                catch (Exception e) { Out.WriteLine("error: " + e.Message); }
                Wait();
                Out.Write(Ended ? "(app closed)" + Environment.NewLine : Screen());
            }
            Quit();
        }

        // 屏幕：页面路径、托盘文字、看得见的元素树、打开的上下文菜单、应用栏
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            PhoneApplicationPage page = Page;
            sb.AppendLine("── " + Frame.CurrentSource + " ──");
            ProgressIndicator tray = SystemTray.GetProgressIndicator(page);
            if (null != tray && tray.IsVisible) sb.AppendLine("tray: " + tray.Text + (tray.IsIndeterminate ? " …" : ""));
            Print(page, sb);
            if (null != OpenMenu) sb.AppendLine("menu: " + string.Join(" | ", OpenMenu.Items.OfType<MenuItem>().Select(m => "" + m.Header).Where(h => "" != h)));
            ApplicationBar bar = page.ApplicationBar;
            if (null != bar && bar.IsVisible)
                sb.AppendLine("appbar: " + string.Join(" ", bar.Buttons.OfType<ApplicationBarIconButton>().Select(b => "(" + b.Text + ")"))
                    + (bar.MenuItems.Count > 0 ? " | " + string.Join(" | ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(m => m.Text)) : ""));
            return sb.ToString();
        }

        static void Print(UIElement e, StringBuilder sb)
        {
            if (Visibility.Collapsed == e.Visibility) return;
            if (e is Panorama)
            {
                Panorama p = (Panorama)e;
                sb.AppendLine(("panorama " + Describe(p.Background)).Trim() + ":" + string.Join("", p.Items.OfType<PanoramaItem>().Select(i => " " + (i == p.SelectedItem ? "[" + Text(i.Header) + "]" : Text(i.Header)))));
                if (p.SelectedItem is UIElement) Print((UIElement)p.SelectedItem, sb);
                return;
            }
            if (e is ItemsControl)
            {
                foreach (UIElement row in ((ItemsControl)e).m_host.Children.Where(r => Visibility.Collapsed != r.Visibility))
                    sb.AppendLine("• " + string.Join("  ", Elements(row).Select(Describe).Where(d => "" != d)));
                return;
            }
            string self = Describe(e);
            if ("" != self) sb.AppendLine(self);
            foreach (UIElement c in e.LogicalChildren())
                if (!Covered(c)) Print(c, sb);
        }

        // 画面一样大的位图，后画的遮住先画的
        static bool Covered(UIElement e)
        {
            Panel panel = e.m_parent as Panel;
            if (null == panel || !IsRenderedPage(e)) return false;
            return panel.Children.Skip(panel.Children.IndexOf(e) + 1).Any(s => Visibility.Visible == s.Visibility && IsRenderedPage(s));
        }

        static bool IsRenderedPage(UIElement e)
        {
            return e is Image && ((Image)e).Source is WriteableBitmap && ((WriteableBitmap)((Image)e).Source).m_lines.Count > 0;
        }

        static string Describe(UIElement e)
        {
            if (e is TextBlock) return ((TextBlock)e).Text + (e.m_parent is Border && Colors.Red.Equals((((Border)e.m_parent).BorderBrush as SolidColorBrush)?.Color) ? " *" : ""); // 红框：选中的一项
            if (e is TextBox) return "[" + ((FrameworkElement)e).Name + ": " + ((TextBox)e).Text + "_]";
            if (e is ToggleSwitch) return Text(((ToggleSwitch)e).Header) + ": " + (true == ((ToggleSwitch)e).IsChecked ? "开" : "关");
            if (e is ContentControl && !(((ContentControl)e).Content is UIElement) && !(e is PanoramaItem))
                return "[" + ((ContentControl)e).Content + "]" + (((Control)e).IsEnabled ? "" : "(disabled)");
            if (e is Slider) return "[Slider " + ((Slider)e).Value.ToString("0") + "/" + ((Slider)e).Maximum.ToString("0") + "]";
            if (e is ProgressBar) return ((ProgressBar)e).IsIndeterminate ? "[……]" : "[" + ((ProgressBar)e).Value.ToString("0") + "%]";
            if (e is Image) return Describe(((Image)e).Source);
            return "";
        }

        static string Describe(object source)
        {
            if (source is ImageBrush) return Describe(((ImageBrush)source).ImageSource);
            BitmapImage image = source as BitmapImage;
            if (null != image) return null != image.UriSource ? "<" + image.UriSource.OriginalString.Substring(image.UriSource.OriginalString.LastIndexOf('/') + 1) + ">" : "<image>";
            WriteableBitmap bmp = source as WriteableBitmap;
            if (null == bmp) return "";
            if (0 == bmp.m_lines.Count) return "<bitmap " + bmp.PixelWidth + "x" + bmp.PixelHeight + ">";
            return "┌ " + bmp.m_style + " on " + bmp.m_background + Environment.NewLine + string.Join(Environment.NewLine, bmp.m_lines.Select(l => "│ " + l.Value));
        }
    }
}
