// Windows Phone 的编译为 MainPage.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal Microsoft.Phone.Controls.Panorama mainPanorama;
        internal Microsoft.Phone.Controls.PanoramaItem shelfPanoraItem;
        internal System.Windows.Controls.TextBlock shelfPanoraHeader;
        internal Microsoft.Phone.Controls.PanoramaItem menuPanoraItem;
        internal System.Windows.Controls.ScrollViewer menuScroll;
        internal Microsoft.Phone.Controls.PanoramaItem searchPanoraItem;
        internal System.Windows.Controls.StackPanel searchStackPanel;
        internal System.Windows.Controls.Grid searchTop;
        internal System.Windows.Controls.TextBox keywordText;
        internal System.Windows.Controls.Button buttonSearch;
        internal System.Windows.Controls.ScrollViewer searchScroll;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.mainPanorama = ((Microsoft.Phone.Controls.Panorama)(this.FindName("mainPanorama")));
            this.shelfPanoraItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("shelfPanoraItem")));
            this.shelfPanoraHeader = ((System.Windows.Controls.TextBlock)(this.FindName("shelfPanoraHeader")));
            this.menuPanoraItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("menuPanoraItem")));
            this.menuScroll = ((System.Windows.Controls.ScrollViewer)(this.FindName("menuScroll")));
            this.searchPanoraItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("searchPanoraItem")));
            this.searchStackPanel = ((System.Windows.Controls.StackPanel)(this.FindName("searchStackPanel")));
            this.searchTop = ((System.Windows.Controls.Grid)(this.FindName("searchTop")));
            this.keywordText = ((System.Windows.Controls.TextBox)(this.FindName("keywordText")));
            this.buttonSearch = ((System.Windows.Controls.Button)(this.FindName("buttonSearch")));
            this.searchScroll = ((System.Windows.Controls.ScrollViewer)(this.FindName("searchScroll")));
        }
    }
}
