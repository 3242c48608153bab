/*
 * Hosts a paged reader for one book chapter at a time. A TextPaging control draws the pages, a
 * hidden top bar offers previous and next chapter buttons, and an application bar has two modes:
 * main tools, and OK/Cancel while font settings are edited. Chapter text comes from BookStore
 * through the reading object shared on App.CurrentReading. It is prefixed with the chapter name,
 * paginated, positioned and drawn, and the page start position is written back to the reading
 * after flips. The singleton FontSettingPanel is attached and its events subscribed on Loaded,
 * then detached on Unloaded. Raw touch frames are turned into drag flips, tap flips or toolbar
 * toggles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Text;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using System.Linq;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;

namespace WinphoneReader
{
    public partial class BookContentPage : PhoneApplicationPage
    {
        /// <summary>
        /// Applied to both the page and LayoutRoot in the constructor; tap zones in OnPageClick use
        /// the actual size instead.
        /// </summary>
        public const int DesignHeight = 768;
        public const int DesignWidth = 480;
        /// <summary>
        /// Horizontal drag threshold in pixels: a move must shift more than 30 from the anchor,
        /// either way, before a drag flip starts; anything smaller stays a tap that is handled on
        /// Up.
        /// </summary>
        public const int Click_Max_Margin = 30;

        /// <summary>
        /// Same object as App.CurrentReading, so chapter and position state outlive this page
        /// instance.
        /// </summary>
        private bookutility.IBookReading m_reading = null;
        private TextPaging m_textPaging = null;
        public bookutility.TopProgress Top_Progress = new bookutility.TopProgress();
        /// <summary>
        /// Top bar; its Visibility also serves as the flag for whether the toolbox is open, which
        /// HideToolBox and OnPageClick test.
        /// </summary>
        private Grid m_topGrid = new Grid();
        /// <summary>
        /// -1 until the constructor's first SetApplicationBar call; 0 is the main bar and 1 the
        /// setting bar. Back key and tap handling check for 1.
        /// </summary>
        private int m_currentAppBarIndex = -1;
        /// <summary>
        /// The three arrays are built once on first use and reused on every mode switch, so each
        /// Click handler is attached only once.
        /// </summary>
        private ApplicationBarIconButton[] m_mainBarBtns = null;
        private ApplicationBarMenuItem[] m_menuItems = null;
        private ApplicationBarIconButton[] m_settingBarBtns = null;
        /// <summary>
        /// Anchor of the current gesture: set on the first Down, moved to the current point when a
        /// drag starts, cleared on Up.
        /// </summary>
        private System.Windows.Input.TouchPoint m_touchPoint = null;

        public BookContentPage()
        {
            // Must run first, because LayoutRoot and the FontSettingPanel parts below come from
            // the XAML.
            InitializeComponent();
            Top_Progress.Initialize(this);

            this.Height = DesignHeight;
            this.Width = DesignWidth;

            m_textPaging = new TextPaging(this);

            // The panel is a singleton: only the first page instance creates it, passing its own
            // TextPaging; later instances reuse it.
            if (null == FontSettingPanel.getInstance())
                FontSettingPanel.iniInstance(m_textPaging);

            // Panel children added later draw over earlier ones, so the top grid added below sits
            // above the text, and the settings panel added in Loaded sits above both.
            LayoutRoot.Children.Add(m_textPaging);
            LayoutRoot.Width = DesignWidth;
            LayoutRoot.Height = DesignHeight;

            m_textPaging.Initialize();

            // Reuses the app-wide reading if one exists; otherwise asks BookStore for a new one,
            // throws if the store returns null, and stores it on App for later pages.
            if (null != ((App)System.Windows.Application.Current).CurrentReading)
            {
                m_reading = ((App)System.Windows.Application.Current).CurrentReading;
            }
            else
            {
                m_reading = bookutility.BookStore.getInstance().createBookReading();
                if (null == m_reading)
                    throw new System.Exception("bookutility.IBookStore.createBookReading没有实现，不能使用该测试功能！");
                ((App)System.Windows.Application.Current).CurrentReading = m_reading;
            }

            //ApplicationBar
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Mode = ApplicationBarMode.Default;
            this.ApplicationBar.BackgroundColor = Color.FromArgb(160, 0, 0, 0);
            this.ApplicationBar.Opacity = 1.0;
            // The bar starts hidden and appears together with the top bar when the centre of the
            // page is tapped.
            this.ApplicationBar.IsVisible = false;
            this.ApplicationBar.IsMenuEnabled = true;
            SetApplicationBar(0);

            //topbar
            m_topGrid.Height = 65;
            // Same translucent black as the application bar, 65 high; collapsed until
            // ShowApplicationBar.
            m_topGrid.Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0));
            m_topGrid.VerticalAlignment = VerticalAlignment.Top;
            m_topGrid.Visibility = Visibility.Collapsed;
            LayoutRoot.Children.Add(m_topGrid);
            {
                // Previous-chapter button on the left edge, next-chapter button on the right, both
                // vertically centred in the top bar.
                Button btnLastChapter = new Button();
                btnLastChapter.FontSize = 16.0;
                btnLastChapter.Content = "上一章";
                btnLastChapter.Margin = new Thickness(15, 0, 0, 0);
                btnLastChapter.HorizontalAlignment = HorizontalAlignment.Left;
                btnLastChapter.VerticalAlignment = VerticalAlignment.Center;
                btnLastChapter.Width = 100;
                btnLastChapter.Height = 60;
                btnLastChapter.Click += new RoutedEventHandler(btnLastChapter_Click);
                m_topGrid.Children.Add(btnLastChapter);

                Button btnNextChapter = new Button();
                btnNextChapter.FontSize = 16.0;
                btnNextChapter.Content = "下一章";
                btnNextChapter.Margin = new Thickness(0, 0, 15, 0);
                btnNextChapter.HorizontalAlignment = HorizontalAlignment.Right;
                btnNextChapter.VerticalAlignment = VerticalAlignment.Center;
                btnNextChapter.Width = 100;
                btnNextChapter.Height = 60;
                btnNextChapter.Click += new RoutedEventHandler(btnNextChapter_Click);
                m_topGrid.Children.Add(btnNextChapter);
            }
            //--topbar
        }

        /// <summary>
        /// Returns early when the requested mode is already shown, so buttons are not cleared and
        /// re-added; indices other than 0 and 1 change nothing.
        /// </summary>
        public void SetApplicationBar(int index)
        {
            if (m_currentAppBarIndex == index)
                return;

            if (0 == index)
            {
                SetMainApplicationBar();
            }
            else if (1 == index)
            {
                SetSettingApplicationBar();
            }

        }

        private void SetMainApplicationBar()
        {
            // Both collections are cleared because the setting mode adds no menu items and
            // anything left over would stay visible.
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.MenuItems.Clear();

            m_currentAppBarIndex = 0;

            if (null == m_mainBarBtns)
            {
                // Four icon buttons (catalog, font, skin, brightness by their handlers) and one
                // menu item for the remaining settings panel.
                m_mainBarBtns = new ApplicationBarIconButton[4];

                m_mainBarBtns[0] = new ApplicationBarIconButton();
                m_mainBarBtns[0].IconUri = new Uri("/Images/ctic1.png", UriKind.RelativeOrAbsolute);
                m_mainBarBtns[0].Text = "目 录";
                m_mainBarBtns[0].Click += new EventHandler(btnCatalog_Click);

                m_mainBarBtns[1] = new ApplicationBarIconButton();
                m_mainBarBtns[1].IconUri = new Uri("/Images/ctic2.png", UriKind.RelativeOrAbsolute);
                m_mainBarBtns[1].Text = "字 体";
                m_mainBarBtns[1].Click += new EventHandler(btnFont_Click);

                m_mainBarBtns[2] = new ApplicationBarIconButton();
                m_mainBarBtns[2].IconUri = new Uri("/Images/ctic3.png", UriKind.RelativeOrAbsolute);
                m_mainBarBtns[2].Text = "换 肤";
                m_mainBarBtns[2].Click += new EventHandler(btnSkin_Click);

                m_mainBarBtns[3] = new ApplicationBarIconButton();
                m_mainBarBtns[3].IconUri = new Uri("/Images/ctic4.png", UriKind.RelativeOrAbsolute);
                m_mainBarBtns[3].Text = "亮 度";
                m_mainBarBtns[3].Click += new EventHandler(btnLight_Click);

                m_menuItems = new ApplicationBarMenuItem[1];
                m_menuItems[0] = new ApplicationBarMenuItem();
                m_menuItems[0].Text = "其他设置";
                m_menuItems[0].Click += new EventHandler(btnOtherSetting_Click);
            }
            foreach (var btn in m_mainBarBtns)
            {
                this.ApplicationBar.Buttons.Add(btn);
            }
            foreach (ApplicationBarMenuItem mi in m_menuItems)
                this.ApplicationBar.MenuItems.Add(mi);

        }

        /// <summary>
        /// Setting mode shows only the OK and Cancel buttons; the menu stays empty while index is
        /// 1.
        /// </summary>
        private void SetSettingApplicationBar()
        {
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.MenuItems.Clear();

            m_currentAppBarIndex = 1;

            if (null == m_settingBarBtns)
            {
                m_settingBarBtns = new ApplicationBarIconButton[2];

                m_settingBarBtns[0] = new ApplicationBarIconButton();
                m_settingBarBtns[0].IconUri = new Uri("Images/btn_check.png", UriKind.RelativeOrAbsolute);
                m_settingBarBtns[0].Text = "确定";
                m_settingBarBtns[0].Click += new EventHandler(btnSettingOK_Click);

                m_settingBarBtns[1] = new ApplicationBarIconButton();
                m_settingBarBtns[1].IconUri = new Uri("Images/btn_cancel.png", UriKind.RelativeOrAbsolute);
                m_settingBarBtns[1].Text = "取消";
                m_settingBarBtns[1].Click += new EventHandler(btnSettingCancel_Click);
            }
            foreach (var btn in m_settingBarBtns)
            {
                this.ApplicationBar.Buttons.Add(btn);
            }
        }

        private void ShowTopBarChapterName()
        {
            StringBuilder builder = new StringBuilder();
            // The page number is 1-based: with CurPageIndex 0 and PageCount 12 the label starts
            // with 1/12, followed by the current chapter name.
            builder.Append("第").Append(m_textPaging.CurPageIndex + 1).Append("/").Append(m_textPaging.PageCount).Append("页    ").Append(m_reading.getCurrentStoreChapterInfo().chapterName);
            Top_Progress.ShowText(builder.ToString());
        }

        /// <summary>
        /// GetLastChapter moves the reading to the previous chapter and returns its text, or null
        /// at the first chapter; the content is loaded and page index 0 shown.
        /// </summary>
        private void btnLastChapter_Click(object sender, EventArgs e)
        {
            string str = GetLastChapter();
            if (null != str)
            {
                m_textPaging.ChangeChapter(TextPaging.FlipDirection.Backward, str);
                m_textPaging.FlipBackward(0);
            }
        }

        /// <summary>
        /// Mirror of the previous-chapter handler: loads the next chapter and flips forward to page
        /// index 0.
        /// </summary>
        private void btnNextChapter_Click(object sender, EventArgs e)
        {
            string str = GetNextChapter();
            if (null != str)
            {
                m_textPaging.ChangeChapter(TextPaging.FlipDirection.Forward, str);
                m_textPaging.FlipForward(0);
            }
        }

        /// <summary>
        /// Stores the start position of the page now shown as the reading position, then refreshes
        /// the top label.
        /// </summary>
        public void OnFlipPageCallback()
        {
            m_reading.updateCurrentReadStatus(m_textPaging.GetCurrentPageStartPos());
            ShowTopBarChapterName();
        }

        /// <summary>
        /// Shows a progress message, then asks the reading to step back; null means already at the
        /// first chapter, so a message is shown and the label is restored over the progress text.
        /// </summary>
        public string GetLastChapter()
        {
            Top_Progress.Show("前往上一章", true, true);
            bookutility.BookStore.StoreChapterInfo info_last = m_reading.previousChapter();
            if (null == info_last)
            {
                MessageBox.Show("已是最前章");
                ShowTopBarChapterName();
                return null;
            }
            // Content is looked up by the book id and chapter id, then prefixed with the chapter
            // name.
            string chapterContent = bookutility.BookStore.getInstance().getChapterContent(m_reading.getBookView().bookid, info_last.chapterId);
            return InsertChapterNameToContent(info_last.chapterName, chapterContent);
        }

        public string GetNextChapter()
        {
            Top_Progress.Show("前往下一章", true, true);
            bookutility.BookStore.StoreChapterInfo info_next = m_reading.nextChapter();
            if (null == info_next)
            {
                MessageBox.Show("已是最后章");
                // At the last chapter the book is also marked as read to the end before returning
                // null.
                m_reading.updateCurrentReadToEnd(m_reading.getBookView().bookid);
                ShowTopBarChapterName();
                return null;
            }
            string chapterContent = bookutility.BookStore.getInstance().getChapterContent(m_reading.getBookView().bookid, info_next.chapterId);
            return InsertChapterNameToContent(info_next.chapterName, chapterContent);
        }

        /// <summary>
        /// If the page directly behind this one is the catalog, goes back to it instead of stacking
        /// a second catalog page; otherwise navigates there with the book id.
        /// </summary>
        private void btnCatalog_Click(object sender, EventArgs e)
        {
            HideToolBox();
            JournalEntry entry = NavigationService.BackStack.First();
            if (entry.Source.OriginalString.Contains("BookCatalogPage"))
            {
                NavigationService.GoBack();
            }
            else
            {
                NavigationService.Navigate(new Uri("/BookCatalogPage.xaml?bookid=" + m_reading.getBookView().bookid, UriKind.Relative));
            }
        }

        private void btnFont_Click(object sender, EventArgs e)
        {
            // Switches to setting mode before showing panel 0, so OK and Cancel are available
            // while fonts are previewed.
            SetApplicationBar(1);
            FontSettingPanel.getInstance().Show(0);
        }

        private void btnSkin_Click(object sender, EventArgs e)
        {
            // Toggle: tapping the button of the panel already open hides it, otherwise panel 1
            // opens. PanelIndex -1 is treated across this page as no panel open.
            if (1 == FontSettingPanel.getInstance().PanelIndex)
                FontSettingPanel.getInstance().Hide();
            else
                FontSettingPanel.getInstance().Show(1);
        }

        /// <summary>
        /// Same toggle as the skin button, for panel 2.
        /// </summary>
        private void btnLight_Click(object sender, EventArgs e)
        {
            if (2 == FontSettingPanel.getInstance().PanelIndex)
                FontSettingPanel.getInstance().Hide();
            else
                FontSettingPanel.getInstance().Show(2);
        }

        /// <summary>
        /// Same toggle, for panel 3, reached from the menu item.
        /// </summary>
        private void btnOtherSetting_Click(object sender, EventArgs e)
        {
            if (3 == FontSettingPanel.getInstance().PanelIndex)
                FontSettingPanel.getInstance().Hide();
            else
                FontSettingPanel.getInstance().Show(3);
        }

        /// <summary>
        /// An explicit -1 in either query value returns without calling the base method. Back
        /// navigation reloads only when the current chapter no longer matches the book view's
        /// chapter; forward navigation picks the book and chapter, restores the position and draws.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            int bookid = -1;
            int chapterid = -1;
            bookutility.BookStore.StoreChapterInfo chapterInfo = null;
            string chapterContent = null;

            IDictionary<string, string> QueryString = NavigationContext.QueryString;

            if (QueryString.ContainsKey("bookid"))
            {
                // int.Parse throws if the query value is not a number.
                bookid = int.Parse(QueryString["bookid"]);
                if (-1 == bookid)
                    return;
            }

            if (QueryString.ContainsKey("chapterid"))
            {
                chapterid = int.Parse(QueryString["chapterid"]);
                if (-1 == chapterid)
                    return;
            }

            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (null == m_reading.getBookView())
                    return;
                //基本上就是进入目录界面，然后返回了，所以直接使用当前阅读的章节即可
                if (m_reading.getCurrentStoreChapterInfo().chapterId == m_reading.getBookView().currentchapterid)
                {
                    base.OnNavigatedTo(e);
                }
                else
                {
                    // The chapter changed while away, typically in the catalog, so its text is
                    // reloaded from page 0 and position 0 is recorded.
                    chapterInfo = m_reading.getCurrentStoreChapterInfo();
                    chapterContent = bookutility.BookStore.getInstance().getChapterContent(bookid, chapterInfo.chapterId);
                    m_textPaging.ContentString = InsertChapterNameToContent(chapterInfo.chapterName, chapterContent);
                    m_textPaging.MakePages();
                    m_textPaging.SetCurrentPagePos(0);
                    m_textPaging.DrawCurrentPage();
                    m_reading.updateCurrentReadStatus(0);
                    ShowTopBarChapterName();

                    base.OnNavigatedTo(e);
                }
            }
            else
            {
                // Coming straight from the catalog, the reading already has the right book, so
                // setBook runs only for other origins.
                var entry = NavigationService.BackStack.ElementAt(0);
                string sourceStr = entry.Source.OriginalString;
                if (false == sourceStr.Contains("BookCatalogPage"))
                {
                    m_reading.setBook(bookid);
                }

                // No chapterid in the query opens the reading's current chapter; otherwise that
                // chapter is selected.
                if (-1 == chapterid)
                    chapterInfo = m_reading.getCurrentStoreChapterInfo();
                else
                    chapterInfo = m_reading.setCurrentChapter(chapterid);

                // No chapter to show: tells the user and returns to the previous page instead of
                // drawing.
                if (null == chapterInfo)
                {
                    MessageBox.Show("暂无内容...");
                    NavigationService.GoBack();
                    return;
                }
                //防止换肤后导致页码选择不正确
                if (m_reading.getBookView().currentchapterid != chapterInfo.chapterId)
                {
                    m_reading.getBookView().currentchapterid = chapterInfo.chapterId;
                    m_reading.getBookView().readPos = 0;
                }

                chapterContent = bookutility.BookStore.getInstance().getChapterContent(bookid, chapterInfo.chapterId);
                m_textPaging.ContentString = InsertChapterNameToContent(chapterInfo.chapterName, chapterContent);
                m_textPaging.MakePages();
                // For a new or in-progress book the saved position is restored and the page start
                // it lands on is written back; otherwise the chapter opens at its last page.
                if (m_reading.getBookView().newbook || m_reading.getBookView().reading)
                {
                    m_textPaging.SetCurrentPagePos(m_reading.getBookView().readPos);
                    m_reading.updateCurrentReadStatus(m_textPaging.GetCurrentPageStartPos());
                }
                else
                    m_textPaging.SetCurrentPagePosToEnd();
                
                m_textPaging.DrawCurrentPage();
                ShowTopBarChapterName();
                
                base.OnNavigatedTo(e);
            }
        }

        /// <summary>
        /// Builds markup such as "&lt;p&gt;Ch1&lt;/p&gt;&lt;p&gt;&lt;/p&gt;text" for name "Ch1" and
        /// content "text"; null content gets two more empty paragraphs and a placeholder paragraph.
        /// </summary>
        private string InsertChapterNameToContent(string strChapter, string strContent)
        {
            StringBuilder builder = new StringBuilder("<p>");

            if (null != strContent)
                builder.Append(strChapter).Append("</p><p></p>").Append(strContent);
            else
                builder.Append(strChapter).Append("</p><p></p><p></p><p>暂无内容...</p>");

            return builder.ToString();
        }

        /// <summary>
        /// Font changes are only previewed here; OK stores them and Cancel reverts them.
        /// </summary>
        private void OnFontSettingChanged(int size, System.Windows.Media.FontFamily family, int weight, double space)
        {
            m_textPaging.PreviewFontSetting(size, family, weight, space);
        }

        private void OnSkinSettingChanged(int value)
        {
            m_textPaging.SetColorThemes(value);
        }

        private void OnLightSettingChanged(int value)
        {
            m_textPaging.SetLightValue(value);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaching on Loaded and detaching on Unloaded keeps the singleton panel in one
            // page's tree at a time, and stops this page reacting to the application-wide
            // Touch.FrameReported event while it is away.
            LayoutRoot.Children.Add(FontSettingPanel.getInstance());
            System.Windows.Input.Touch.FrameReported += new TouchFrameEventHandler(OnTouchFrameReported);
            FontSettingPanel.getInstance().MyFontGrid.FontSettingChanged += OnFontSettingChanged;
            FontSettingPanel.getInstance().MySkinGrid.SkinSettingChanged += OnSkinSettingChanged;
            FontSettingPanel.getInstance().MyLightGrid.LightSettingChanged += OnLightSettingChanged;
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            LayoutRoot.Children.Remove(FontSettingPanel.getInstance());
            // Removal with a new delegate works because delegates compare equal when target and
            // method match.
            System.Windows.Input.Touch.FrameReported -= new TouchFrameEventHandler(OnTouchFrameReported);
            FontSettingPanel.getInstance().MyFontGrid.FontSettingChanged -= OnFontSettingChanged;
            FontSettingPanel.getInstance().MySkinGrid.SkinSettingChanged -= OnSkinSettingChanged;
            FontSettingPanel.getInstance().MyLightGrid.LightSettingChanged -= OnLightSettingChanged;
        }

        /// <summary>
        /// When StoreCurrentSetting returns true, the layout is rebuilt for the new font and the
        /// saved position restored as in OnNavigatedTo; either way the bar returns to main mode and
        /// the toolbox closes.
        /// </summary>
        public void btnSettingOK_Click(object sender, System.EventArgs e)
        {
            if (FontSettingPanel.getInstance().MyFontGrid.StoreCurrentSetting())
            {
                m_textPaging.Initialize();
                m_textPaging.MakePages();
                if (m_reading.getBookView().newbook || m_reading.getBookView().reading)
                {
                    m_textPaging.SetCurrentPagePos(m_reading.getBookView().readPos);
                    m_reading.updateCurrentReadStatus(m_textPaging.GetCurrentPageStartPos());
                }
                else
                    m_textPaging.SetCurrentPagePosToEnd();
                m_textPaging.DrawCurrentPage();

                ShowTopBarChapterName();
            }
            //Remember to SetApplicationBar to main bar before hidetoolbox
            SetApplicationBar(0);
            HideToolBox();
        }

        public void btnSettingCancel_Click(object sender, System.EventArgs e)
        {
            // Only when the font grid reports changes: reloads its stored values and has
            // TextPaging drop the previewed font.
            if (FontSettingPanel.getInstance().MyFontGrid.IsChanged())
            {
                FontSettingPanel.getInstance().MyFontGrid.LoadData();
                m_textPaging.RetrieveFontSetting();
            }

            //Remember to SetApplicationBar to main bar before hidetoolbox
            SetApplicationBar(0);
            HideToolBox();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // In setting mode, unsaved changes block Back with a prompt; with no changes the bar
            // just returns to main mode.
            if (1 == m_currentAppBarIndex)
            {
                if (FontSettingPanel.getInstance().MyFontGrid.IsChanged())
                {
                    MessageBox.Show("您的设置已改变，请先确定或取消！");
                    e.Cancel = true;
                    return;
                }
                else
                {
                    SetApplicationBar(0);
                }
            }

            // An open toolbox consumes Back: the first press closes it and only a later press
            // leaves the page.
            if (HideToolBox())
            {
                e.Cancel = true;
                return;
            }

        }

        private void OnTouchFrameReported(object sender, TouchFrameEventArgs e)
        {
            // Positions are relative to the text control, and only the first touch point of each
            // frame is examined.
            System.Windows.Input.TouchPointCollection points = e.GetTouchPoints(m_textPaging);
            if (0 == points.Count)
                return;

            double deltaX;
            //确保翻页区域不被设置界面遮挡
            //打开设置界面后确保翻页区域不越过设置界面
            if (System.Windows.Input.TouchAction.Down == points[0].Action)
            {
                // A Down is ignored while a flip is already under way, or on the top bar strip so
                // its buttons work without turning the page; only the first Down sets the anchor.
                if (TextPaging.FlipDirection.None != m_textPaging.flipDirection)
                    return;
                if (points[0].Position.Y <= m_topGrid.ActualHeight)
                    return;
                if (null == m_touchPoint)
                {
                    m_touchPoint = points[0];
                }
            }
            else if (System.Windows.Input.TouchAction.Up == points[0].Action)
            {
                // On Up, a drag in progress is finished with the total X offset; with no flip
                // under way the gesture counts as a tap at the anchor, the Down position. The
                // anchor is cleared either way.
                if (null == m_touchPoint)
                    return;
                if (TextPaging.FlipDirection.Movestart == m_textPaging.flipDirection || TextPaging.FlipDirection.Moving == m_textPaging.flipDirection)
                {
                    deltaX = points[0].Position.X - m_touchPoint.Position.X;
                    m_textPaging.MoveByMouseEnd(deltaX);
                }
                else if (TextPaging.FlipDirection.None == m_textPaging.flipDirection)
                    OnPageClick(m_touchPoint.Position);

                m_touchPoint = null;
            }
            else if (System.Windows.Input.TouchAction.Move == points[0].Action)
            {
                // Moves are ignored when drag flipping is off in the read settings, without an
                // anchor, or while any settings panel is open.
                if (false == ((App)System.Windows.Application.Current).ReadSetting.flipOpen)
                    return;
                if (null == m_touchPoint)
                    return;
                if (-1 != FontSettingPanel.getInstance().PanelIndex)
                    return;
                deltaX = points[0].Position.X - m_touchPoint.Position.X;
                // Once a drag has started, each move passes the offset from the anchor reset at
                // drag start.
                if (TextPaging.FlipDirection.Movestart == m_textPaging.flipDirection || TextPaging.FlipDirection.Moving == m_textPaging.flipDirection)
                {
                    m_textPaging.MoveByMouse(deltaX);
                }
                else if (TextPaging.FlipDirection.None == m_textPaging.flipDirection)
                {
                    // Anchor X 200 and move X 240 give deltaX 40, above 30, so a rightward swipe
                    // starts a backward drag if the previous page bitmap is prepared. The anchor
                    // moves to this point; if preparation fails it stays, and later moves keep
                    // testing the threshold.
                    if (deltaX > Click_Max_Margin)
                    {
                        if (true == m_textPaging.SetBackwardCacheBmp(m_textPaging.CurPageIndex - 1))
                        {
                            m_touchPoint = points[0];
                            m_textPaging.MoveByMouseStart(deltaX);
                        }
                    }
                    else if (deltaX < -Click_Max_Margin)
                    {
                        // A leftward swipe beyond -30, for example from X 200 to 150, starts a
                        // forward drag toward the next page under the same rule.
                        if (true == m_textPaging.SetForwardCacheBmp(m_textPaging.CurPageIndex + 1))
                        {
                            m_touchPoint = points[0];
                            m_textPaging.MoveByMouseStart(deltaX);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Top bar and application bar are always shown and hidden together.
        /// </summary>
        public void ShowApplicationBar()
        {
            m_topGrid.Visibility = Visibility.Visible;
            this.ApplicationBar.IsVisible = true;
        }

        public void HideApplicationBar()
        {
            m_topGrid.Visibility = Visibility.Collapsed;
            this.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Returns true only when the toolbox was open, after hiding both bars and any open panel;
        /// callers use the result to decide whether the tap or Back press was consumed.
        /// </summary>
        public bool HideToolBox()
        {
            if (m_topGrid.Visibility == Visibility.Visible)
            {
                HideApplicationBar();
                if (-1 != FontSettingPanel.getInstance().PanelIndex)
                    FontSettingPanel.getInstance().Hide();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Taps are ignored in setting mode. With the toolbox open, taps on the top bar or on the
        /// panel do nothing and other taps close it; otherwise the tap position picks a flip or
        /// opens the toolbar.
        /// </summary>
        private void OnPageClick(System.Windows.Point pos)
        {
            if (1 == m_currentAppBarIndex)
                return;

            //需要打开工具栏时的情形
            if (m_topGrid.Visibility == Visibility.Visible)
            {
                //允许用户取消时的情形：允许用户点击顶部区域取消时的情形
                //----这种情形不够严谨，用户点击区域大于FontSettingPanel时则无法取消
                if (pos.Y <= m_topGrid.ActualHeight)
                    return;
                if (-1 != FontSettingPanel.getInstance().PanelIndex)
                {
                    // Maps the panel content's origin into the text control's coordinates, so its
                    // top edge can be compared with the tap position measured in the same space.
                    GeneralTransform gt = FontSettingPanel.getInstance().Content.TransformToVisual(m_textPaging);
                    Point ptRelativePosition = gt.Transform(new Point(0, 0));
                    if (pos.Y >= ptRelativePosition.Y)
                        return;
                }

                if (HideToolBox())
                    return;
            }

            // On a 480 by 768 page: X 100 flips back, X 240 and Y 100 flips back, X 240 and Y 600
            // flips forward, and X 240 and Y 400 falls to the centre case.
            if (pos.X < (this.ActualWidth / 3) || (pos.X < (this.ActualWidth * 2 / 3) && pos.Y < (this.ActualHeight / 3)))
            {
                m_textPaging.FlipBackward(m_textPaging.CurPageIndex - 1);
            }
            else if (pos.X > (this.ActualWidth * 2 / 3) || (pos.X > (this.ActualWidth / 3) && pos.Y > (this.ActualHeight * 2 / 3)))
            {
                m_textPaging.FlipForward(m_textPaging.CurPageIndex + 1);
            }
            else
            {
                // A centre tap reaches here only with the toolbar hidden, since an open one was
                // handled above, so it opens the toolbar.
                if (m_topGrid.Visibility == Visibility.Visible)
                    HideApplicationBar();
                else
                    ShowApplicationBar();
            }
        }

    }
}
