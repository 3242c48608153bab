// 替身（stand-in）：Windows Phone 7.1 的页面、框架与导航，Microsoft.Phone.Controls（含工具包）、.Shell、.Tasks，
// 只有本项目调用的成员。设备本身（托盘、应用栏、消息框、浏览器）由 PhoneHost 在控制台上扮演。
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public sealed class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri, NavigationMode mode, object content) { Uri = uri; NavigationMode = mode; Content = content; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public object Content { get; private set; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source) { Source = source; }
        public Uri Source { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame m_frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { m_frame = frame; }
        public bool Navigate(Uri source) { return m_frame.Navigate(source); }
        public void GoBack() { m_frame.GoBack(); }
        public IEnumerable<JournalEntry> BackStack { get { return m_frame.BackStack; } }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        internal PhoneApplicationFrame m_frame;

        public NavigationService NavigationService { get { return null == m_frame ? null : m_frame.m_service; } }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext(new Dictionary<string, string>());
        public ApplicationBar ApplicationBar { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseBackKeyPress(CancelEventArgs e) { BackKeyPress?.Invoke(this, e); }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        internal readonly NavigationService m_service;
        // 返回栈：首个为刚离开的页面
        readonly List<KeyValuePair<JournalEntry, PhoneApplicationPage>> m_back = new List<KeyValuePair<JournalEntry, PhoneApplicationPage>>();

        public PhoneApplicationFrame()
        {
            Current = this;
            m_service = new NavigationService(this);
        }

        public Uri CurrentSource { get; private set; }
        public IEnumerable<JournalEntry> BackStack { get { return m_back.Select(b => b.Key); } }
        public event NavigatedEventHandler Navigated;
        /// <summary>
        /// This stub never raises NavigationFailed: a page that cannot be created throws from the
        /// dispatched call instead. In Silverlight on the phone, a failed navigation raises this
        /// event.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(Create(source), source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (0 == m_back.Count) throw new InvalidOperationException("no page to go back to");
            KeyValuePair<JournalEntry, PhoneApplicationPage> top = m_back[0];
            m_back.RemoveAt(0);
            Dispatcher.BeginInvoke(() => Show(top.Value, top.Key.Source, NavigationMode.Back));
        }

        // 按 XAML 的 x:Class 造出页面，填入查询串
        PhoneApplicationPage Create(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            Assembly app = Application.Current.GetType().Assembly;
            string cls = XamlLoader.Read(app, parts[0].Substring(parts[0].LastIndexOf('/') + 1)).Attribute(XamlLoader.X + "Class").Value;
            PhoneApplicationPage page;
            try { page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(cls)); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (parts.Length > 1)
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            page.NavigationContext = new NavigationContext(query);
            return page;
        }

        void Show(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            NavigationEventArgs args = new NavigationEventArgs(source, mode, page);
            if (null != old)
            {
                if (NavigationMode.New == mode) m_back.Insert(0, new KeyValuePair<JournalEntry, PhoneApplicationPage>(new JournalEntry(CurrentSource), old));
                old.NavigatedFrom(args);
            }
            CurrentSource = source;
            page.m_frame = this;
            Content = page;
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
            page.SetLoaded(true);
        }
    }

    public class Panorama : ItemsControl
    {
        public int SelectedIndex { get; internal set; }
        public object SelectedItem { get { return SelectedIndex < Items.Count ? Items[SelectedIndex] : null; } }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        internal void Select(int index)
        {
            object old = SelectedItem;
            SelectedIndex = index;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new[] { old }, new[] { SelectedItem }));
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        public ToggleSwitch() { Tap += (s, e) => IsChecked = !IsChecked; }
        public bool? IsChecked { get; set; } = false;
        public object Header { get; set; }
    }

    public class ContextMenu : ItemsControl
    {
        public bool IsOpen { get; set; }
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetAttached("ContextMenu"); }
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.SetAttached("ContextMenu", value); }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }

    public sealed class ApplicationBar
    {
        /// <summary>
        /// This list accepts any number of buttons, while the phone's ApplicationBar throws
        /// InvalidOperationException when more than four are added.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public ApplicationBarMode Mode { get; set; }
        public Color BackgroundColor { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public sealed class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public sealed class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
        public string Text { get; set; } = "";
        public double Value { get; set; }
    }

    public static class SystemTray
    {
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value) { element.SetAttached("ProgressIndicator", value); }
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) { return (ProgressIndicator)element.GetAttached("ProgressIndicator"); }
    }

    public sealed class LaunchingEventArgs : EventArgs { }
    public sealed class ClosingEventArgs : EventArgs { }
    public sealed class ActivatedEventArgs : EventArgs { public bool IsApplicationInstancePreserved { get; internal set; } }
    public sealed class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
        /// <summary>
        /// IsApplicationInstancePreserved is never set here, so handlers always see false as if the
        /// app had been tombstoned. On the phone it is true when a dormant instance resumes.
        /// </summary>
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { PhoneHost.Browse(Uri); }
    }
}
