/*
 * A ProgressIndicator subclass that shows in the system tray of one parent page at a time.
 * Initialize attaches it, detaching any earlier parent. Show and ShowText set its text, spinner
 * mode and visibility, and a Storyboard with no children acts as a timer that hides it after a
 * timeout. The text of a spinning message can be saved and later put back by ResumeLastText after
 * a temporary text-only message.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Animation;

namespace bookutility
{
    // 自动加载提示设置对象
    public class TopProgress : ProgressIndicator
    {
        //定义时间控制台
        private Storyboard m_story = new Storyboard();

        private DependencyObject m_parent = null;
        private string m_lastText = "";
        private bool m_notPageJump;

        public TopProgress()
            : base()
        {
            // 绑定时间控制台终止时的回调函数
            m_story.Completed += OnTimeout;
            // Starts as a hidden spinner. Nothing appears until Show is called after Initialize.
            this.IsIndeterminate = true;
            this.IsVisible = false;
        }

        public void Initialize(DependencyObject parent)
        {
            // Re-initializing first clears the previous parent's tray indicator and hides the
            // text.
            if (null != m_parent) Close();
            m_parent = parent;
            SystemTray.SetProgressIndicator(parent, this);
        }

        // 提示当前是否存在
        public bool IsShow()
        {
            return this.IsVisible;
        }

        // 显示文本（取消滚动动画）
        public void ShowText(string msg = "正在加载...")
        {
            // Show(msg, 0) binds to the int overload, so the text has no timeout and stays until
            // Hide or another Show. m_lastText is left untouched here.
            this.IsIndeterminate = false;
            this.Show(msg, 0);
        }

        // 开始显示自动加载提示
        public void Show(string msg = "正在加载...",bool isIndeterminate = true, bool notPageJump = true)
        {
            // 判断是否之前的状态为文本显示
            if (notPageJump)
                if (this.IsIndeterminate && m_notPageJump)
                    m_lastText = this.Text;
                else
                    m_lastText = "";
            // When notPageJump is true, the text is saved only if the indicator was spinning and
            // the previous Show was also a non-page-jump one. Otherwise the saved text is cleared.
            // The else binds to the inner if.
            this.IsIndeterminate = isIndeterminate;
            m_notPageJump = notPageJump;
            // Spinning messages stay up with no timeout. Text-only messages hide themselves after
            // 4 seconds.
            if (isIndeterminate) Show(msg, 0);
            else Show(msg, 4);
        }

        // 开始显示自动加载提示
        public void Show(string msg, int timeout)
        {
            // Without a parent from Initialize, the call does nothing and the indicator stays as
            // it was.
            if (null == m_parent) return;

            if (timeout > 0)
            {
                // With timeout 4, this is 4 * TicksPerSecond = 40,000,000 ticks, or 4 seconds. The
                // childless storyboard completes after that duration, and OnTimeout then hides the
                // indicator. Calling Begin again restarts the wait.
                m_story.Duration = new Duration(new TimeSpan(timeout * TimeSpan.TicksPerSecond));
                m_story.Begin();
            }
            else m_story.Stop();
            this.IsVisible = true;
            this.Text = msg;
        }

        // 倒计时结束的回调函数
        protected void OnTimeout(object sender, EventArgs e)
        {
            this.IsVisible = false;
            this.Text = "";
        }

        public void ResumeLastText()
        {
            // Only a non-empty saved text is restored, shown as a spinner with no timeout. It is
            // consumed so that a second call does nothing.
            if ("" != m_lastText)
            {
                this.IsIndeterminate = true;
                this.IsVisible = true;
                this.Text = m_lastText;
                m_lastText = "";
            }
        }

        public void RestoreLastText()
        {
            // Saves the current text only while it is a non-empty spinning message. Otherwise the
            // saved text is cleared.
            if (!this.IsIndeterminate || "" == this.Text)
                m_lastText = "";
            else
                m_lastText = this.Text;
        }

        // 隐藏自动加载提示
        public void Hide()
        {
            m_story.Stop();
            this.IsVisible = false;
            this.Text = "";
        }

        public void Close()
        {
            if (null == m_parent) return;
            // Detaches from the page's tray before hiding, so the indicator can later be attached
            // to another parent.
            SystemTray.SetProgressIndicator(m_parent, null);
            m_parent = null;
            Hide();
        }
    }
}
