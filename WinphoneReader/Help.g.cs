// Windows Phone 的编译为 Help.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class Help : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Border border1;
        internal System.Windows.Controls.Grid grid1;
        internal System.Windows.Controls.Image image1;
        internal System.Windows.Controls.TextBlock textBlock1;
        internal System.Windows.Controls.Image image2;
        internal System.Windows.Controls.TextBlock textBlock2;
        internal System.Windows.Controls.TextBlock textBlock4;
        internal System.Windows.Controls.TextBlock textBlock5;
        internal System.Windows.Controls.TextBlock textBlock3;
        internal System.Windows.Controls.TextBlock textBlock6;
        internal System.Windows.Controls.Canvas canvas1;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/Help.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.border1 = ((System.Windows.Controls.Border)(this.FindName("border1")));
            this.grid1 = ((System.Windows.Controls.Grid)(this.FindName("grid1")));
            this.image1 = ((System.Windows.Controls.Image)(this.FindName("image1")));
            this.textBlock1 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock1")));
            this.image2 = ((System.Windows.Controls.Image)(this.FindName("image2")));
            this.textBlock2 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock2")));
            this.textBlock4 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock4")));
            this.textBlock5 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock5")));
            this.textBlock3 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock3")));
            this.textBlock6 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock6")));
            this.canvas1 = ((System.Windows.Controls.Canvas)(this.FindName("canvas1")));
        }
    }
}
