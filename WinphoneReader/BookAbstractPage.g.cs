// Windows Phone 的编译为 BookAbstractPage.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class BookAbstractPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Grid LayoutTop;
        internal System.Windows.Controls.Button buttonForward;
        internal System.Windows.Controls.TextBlock text_top_center;
        internal System.Windows.Controls.Button buttonRefresh;
        internal System.Windows.Controls.Grid ContentPanel;
        internal System.Windows.Controls.Image bookimage;
        internal System.Windows.Controls.Button button_download;
        internal System.Windows.Controls.TextBlock textBookname;
        internal System.Windows.Controls.TextBlock textInfo;
        internal System.Windows.Controls.ScrollViewer scrollViewer;
        internal System.Windows.Controls.Grid gridViewer;
        internal System.Windows.Controls.TextBlock textAbstract;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/BookAbstractPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.LayoutTop = ((System.Windows.Controls.Grid)(this.FindName("LayoutTop")));
            this.buttonForward = ((System.Windows.Controls.Button)(this.FindName("buttonForward")));
            this.text_top_center = ((System.Windows.Controls.TextBlock)(this.FindName("text_top_center")));
            this.buttonRefresh = ((System.Windows.Controls.Button)(this.FindName("buttonRefresh")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.bookimage = ((System.Windows.Controls.Image)(this.FindName("bookimage")));
            this.button_download = ((System.Windows.Controls.Button)(this.FindName("button_download")));
            this.textBookname = ((System.Windows.Controls.TextBlock)(this.FindName("textBookname")));
            this.textInfo = ((System.Windows.Controls.TextBlock)(this.FindName("textInfo")));
            this.scrollViewer = ((System.Windows.Controls.ScrollViewer)(this.FindName("scrollViewer")));
            this.gridViewer = ((System.Windows.Controls.Grid)(this.FindName("gridViewer")));
            this.textAbstract = ((System.Windows.Controls.TextBlock)(this.FindName("textAbstract")));
        }
    }
}
