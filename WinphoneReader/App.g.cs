// Windows Phone 的编译为 App.xaml 生成的部分：x:Name 字段与 InitializeComponent

namespace WinphoneReader
{
    public partial class App : System.Windows.Application
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WinphoneReader;component/App.xaml", System.UriKind.Relative));
        }
    }
}
