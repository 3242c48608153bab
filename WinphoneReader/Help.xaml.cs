/*
 * Help page whose two tappable text blocks each open a fixed web page in the phone's browser
 * through WebBrowserTask; the constructor only loads the XAML.
 */
using System.Windows.Input;
using Microsoft.Phone.Tasks;

namespace WinphoneReader
{
    using System;

    public partial class Help
    {
        public Help()
        {
            InitializeComponent();
        }

        private void textBlock3_Tap(object sender, GestureEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri("http://news.reader.example/zhuanti/reader/");
            task.Show();
        }

        private void textBlock6_Tap(object sender, GestureEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri("http://game.reader.example/reader/winphone.html");
            task.Show();
        }
    }
}
