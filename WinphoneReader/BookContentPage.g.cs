// Windows Phone 的编译为 BookContentPage.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class BookContentPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/BookContentPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
        }
    }
}
