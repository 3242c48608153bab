/*
 * Hosts the main panorama with the shelf, rank and search sub-pages, each given a reference back
 * to this page and an index. The constructor applies the saved background, sets the shelf's app
 * bar, and wires UpdateQueue status and error events to the shelf page. It also starts fetching
 * book update info and creates the ShowWebFuncError singleton so that request errors are reported.
 * The theme button cycles and saves the background. The back key first closes the shelf menu, then
 * asks before leaving. The TopProgress banner is hidden on leaving the page and resumed on return.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using bookutility;

namespace WinphoneReader
{
    using static bookutility.BookStoreImpl;
    using System;
    using System.Windows.Navigation;

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Index values handed to each sub-page's constructor.
        /// </summary>
        public const int Shelf_Page_Index = 0;
        public const int Rank_Page_Index = 1;
        public const int Search_Page_Index = 2;

        /// <summary>
        /// Raised with mainPanorama.SelectedIndex whenever the panorama selection changes; nothing
        /// is raised while there are no subscribers.
        /// </summary>
        public delegate void OnPageSelectionChanged(int index);
        public event OnPageSelectionChanged PageSelectionChanged;
        /// <summary>
        /// Set to true once the exit prompt has returned and cleared again on Cancel; while it is
        /// set, the next back press is cancelled and clears it.
        /// </summary>
        public bool IsMessageBoxShow { get; set; }

        ShelfPage m_shelfPage = null;
        RankPage m_rankPage = null;
        SearchPage m_searchPage = null;
        public TopProgress Top_Progress = new TopProgress();
        /// <summary>
        /// App bar buttons created on the first AddApplicationBar call and reused afterwards, so
        /// each Click handler is attached only once.
        /// </summary>
        private ApplicationBarIconButton[] m_barBtns = null;

        // 构造函数
        public MainPage()
        {
            InitializeComponent();

            this.Background = (Application.Current as App).BackgroundBrush;
            this.Foreground = (Application.Current as App).ForegroundBrush;

            this.IsMessageBoxShow = false;

            this.SetTheme((Application.Current as App).ReadSetting.mainTheme);

            // 书架
            m_shelfPage = new ShelfPage(this, Shelf_Page_Index);
            menuScroll.Content = m_shelfPage;
            shelfPanoraItem.Loaded += new RoutedEventHandler(m_shelfPage.OnShelfPanoraItemLoaded);

            // 排行榜
            m_rankPage = new RankPage(this, Rank_Page_Index);
            menuScroll.Content = m_rankPage;

            // 搜索
            m_searchPage = new SearchPage(this, Search_Page_Index);
            searchScroll.Content = m_searchPage;

            // 设置appbar
            this.m_shelfPage.SetApplicationBar();

            // 初始化全局提示框
            this.Top_Progress.Initialize(this);

            // 更新书籍状态的回调
            UpdateQueue.getInstance().EventStatusChanged += new OnUpdateQueueBookStatusChanged(m_shelfPage.OnUpdateQueueBookStatusChanged);
            UpdateQueue.getInstance().EventWebFuncError += new OnUpdateQueueWebFuncError(m_shelfPage.OnEventWebFuncError);
            // 书籍更新
            UpdateQueue.getInstance().getUpdateInfos();

            // 数据请求错误信息
            ShowWebFuncError.getInstance();
        }

        // 追加applicationbar
        public void AddApplicationBar()
        {
            if (null == m_barBtns)
            {
                Microsoft.Phone.Shell.ApplicationBarIconButton[] bs = new ApplicationBarIconButton[2];

                bs[0] = new ApplicationBarIconButton();
                bs[0].IconUri = new Uri("Images/btn_theme.png", UriKind.Relative);
                bs[0].Text = "切换背景";
                bs[0].Click += new EventHandler(btnTheme_Click);

                bs[1] = new ApplicationBarIconButton();
                bs[1].IconUri = new Uri("Images/btn_help.png", UriKind.Relative);
                bs[1].Text = "帮助";
                bs[1].Click += new EventHandler(btnHelp_Click);

                m_barBtns = bs;
            }

            foreach (var btn in m_barBtns)
            {
                this.ApplicationBar.Buttons.Add(btn);
            }
        }

        /// <summary>
        /// 切换背景
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnTheme_Click(object sender, EventArgs e)
        {
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            // Cycles through themes 0, 1 and 2; from 2, (2 + 1) % 3 gives 0. The setting is saved
            // before the background is redrawn.
            int theme = (setting.mainTheme + 1) % 3;
            setting.mainTheme = theme;

            // 保存
            setting.saveStoreReadSetting();

            this.SetTheme(theme);
        }

        /// <summary>
        /// 帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnHelp_Click(object sender, EventArgs e)
        {
            this.Top_Progress.RestoreLastText();

            NavigationService.Navigate(new Uri("/Help.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 恢复主题
        /// </summary>
        public void SetTheme(int theme)
        {
            // Chooses the background from the stored mainTheme setting: 0 and any unknown value
            // use the app's background brush, while 1 and 2 load bundled background images.
            switch ((Application.Current as App).ReadSetting.mainTheme)
            {
                case 0:
                    this.mainPanorama.Background = (Application.Current as App).BackgroundBrush;
                    break;

                case 1:
                    var imgSource1 = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/background/background1.jpg", UriKind.Relative));
                    ImageBrush imgBrush1 = new ImageBrush();
                    imgBrush1.ImageSource = imgSource1;
                    this.mainPanorama.Background = imgBrush1;
                    break;

                case 2:
                    var imgSource2 = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/background/background2.jpg", UriKind.Relative));
                    ImageBrush imgBrush2 = new ImageBrush();
                    imgBrush2.ImageSource = imgSource2;
                    this.mainPanorama.Background = imgBrush2;
                    break;

                default:
                    this.mainPanorama.Background = (Application.Current as App).BackgroundBrush;
                    break;
            }
        }

        /// <summary>
        /// 选项改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainPanorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != PageSelectionChanged)
                PageSelectionChanged(mainPanorama.SelectedIndex);
        }

        /// <summary>
        /// 退出回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // This back press follows an exit prompt that was answered with OK, so it is cancelled
            // and the flag cleared.
            if (this.IsMessageBoxShow)
            {
                this.IsMessageBoxShow = false;
                e.Cancel = true;
                return;
            }

            // An open shelf menu is closed by the back key instead of leaving the page.
            if (null != m_shelfPage.MyMenu)
            {
                if (m_shelfPage.MyMenu.IsOpen)
                {
                    e.Cancel = true;
                    m_shelfPage.MyMenu.IsOpen = false;
                    return;
                }
            }

            MessageBoxResult result;
            // If the message box cannot be shown, the back press is cancelled and the page stays
            // open.
            try { result = MessageBox.Show("确定要退出书友看小说吗?", "提示", MessageBoxButton.OKCancel); this.IsMessageBoxShow = true; }
            catch (Exception)
            {
                e.Cancel = true;
                return;
            }

            // OK lets the back navigation go on with the flag still set; Cancel keeps the page and
            // clears the flag.
            if (result == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                this.IsMessageBoxShow = false;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // 恢复插队的提示语
            this.Top_Progress.ResumeLastText();

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // 消花顶部提示
            this.Top_Progress.Hide();

            base.OnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
