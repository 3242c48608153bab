// Windows Phone 的编译为 RankViewPage.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class RankViewPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.StackPanel ContentPanel;
        internal System.Windows.Controls.Grid LayoutTop;
        internal System.Windows.Controls.Button buttonForward;
        internal System.Windows.Controls.TextBlock text_top_center;
        internal System.Windows.Controls.Button buttonRefresh;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/RankViewPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ContentPanel = ((System.Windows.Controls.StackPanel)(this.FindName("ContentPanel")));
            this.LayoutTop = ((System.Windows.Controls.Grid)(this.FindName("LayoutTop")));
            this.buttonForward = ((System.Windows.Controls.Button)(this.FindName("buttonForward")));
            this.text_top_center = ((System.Windows.Controls.TextBlock)(this.FindName("text_top_center")));
            this.buttonRefresh = ((System.Windows.Controls.Button)(this.FindName("buttonRefresh")));
        }
    }
}
