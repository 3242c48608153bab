// Windows Phone 的编译为 FindBookPage.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class FindBookPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.StackPanel ContentPanel;
        internal System.Windows.Controls.Grid LayoutTop;
        internal System.Windows.Controls.TextBox keywordText;
        internal System.Windows.Controls.Button buttonSearch;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/FindBookPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ContentPanel = ((System.Windows.Controls.StackPanel)(this.FindName("ContentPanel")));
            this.LayoutTop = ((System.Windows.Controls.Grid)(this.FindName("LayoutTop")));
            this.keywordText = ((System.Windows.Controls.TextBox)(this.FindName("keywordText")));
            this.buttonSearch = ((System.Windows.Controls.Button)(this.FindName("buttonSearch")));
        }
    }
}
