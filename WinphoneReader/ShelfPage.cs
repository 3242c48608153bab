/*
 * Manages the bookshelf panorama item of the main page, showing the stored books either as an icon
 * grid or as a list depending on the saved shelfMode setting (0 = icon, anything else = list). The
 * two shelf controls are created lazily and kept once built, so both may exist at the same time
 * while only one is placed in shelfPanoraItem. A single shared ContextMenu is moved from book to
 * book by SetBookMenu, and its click handlers read the target book from the menu's DataContext.
 * Update-queue and network-error events are routed here to refresh per-book progress and the
 * page's Top_Progress bar. The application bar is rebuilt whenever this page's index becomes the
 * selected one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using bookutility;
using WinphoneReader;
using Microsoft.Phone.Shell;
using System.Text;
using Microsoft.Phone.Controls;

namespace WinphoneReader
{
    /// <summary>
    /// 书架。包含一个列表项，将书展示在此项里。
    /// </summary>
    public class ShelfPage
    {
        /// <summary>
        /// Owning page; supplies shelfPanoraItem, Top_Progress, NavigationService and the
        /// ApplicationBar used throughout.
        /// </summary>
        private MainPage m_page = null;
        /// <summary>
        /// Index of this page among the main page's items, compared against the index passed to
        /// OnPageSelectionChanged.
        /// </summary>
        private int m_pageIndex;
        /// <summary>
        /// Built once on the first SetApplicationBar call and re-added on later calls, so the click
        /// handlers are attached only once.
        /// </summary>
        private ApplicationBarIconButton[] m_barBtns = null;
        private ApplicationBarMenuItem[] m_menuItems = null;
        /// <summary>
        /// Single context menu shared by every book item; its DataContext holds the book it
        /// currently belongs to.
        /// </summary>
        public ContextMenu MyMenu = null;
        public SolidColorBrush Green_Brush = new SolidColorBrush(Colors.Green);
        public SolidColorBrush Red_Brush = new SolidColorBrush(Color.FromArgb(240, 200, 50, 50));

        /// <summary>
        /// The mode button shows the icon of the mode it will switch to, so this image is used
        /// while the list view is active.
        /// </summary>
        private Uri m_IconBtnUri = new Uri("Images/btn_image_shelf.png", UriKind.Relative);
        private Uri m_ListBtnUri = new Uri("Images/btn_list_shelf.png", UriKind.Relative);
        /// <summary>
        /// Null until the icon view is first needed; once created it is kept even while the list
        /// view is shown.
        /// </summary>
        public IconShelf m_icon_shelf = null;
        public ListShelf m_list_shelf = null;

        public MainPage Page
        {
            get { return m_page; }
        }

        /// <summary>
        /// Only the shelf for the saved mode is built here; the other is created when the user
        /// first switches to it.
        /// </summary>
        public ShelfPage(MainPage page, int index)
        {
            m_page = page;
            m_pageIndex = index;

            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode)
            {
                InitializeIconShelf();
                m_page.shelfPanoraItem.Content = m_icon_shelf;
            }
            else
            {
                InitializeListShelf();
                m_page.shelfPanoraItem.Content = m_list_shelf;
            }

            // 页面选择改变时
            m_page.PageSelectionChanged += new MainPage.OnPageSelectionChanged(OnPageSelectionChanged);
        }


        /// <summary>
        /// Builds the shared menu only once. The first item is an empty placeholder whose header
        /// and click handler SetBookMenu fills in for each book, so it must stay at index 0.
        /// </summary>
        public void IniBookMenu()
        {
            if (null != MyMenu)
                return;
            MyMenu = new ContextMenu();
            MenuItem null_item = new MenuItem();
            MyMenu.Items.Add(null_item);

            MenuItem miAbstract = new MenuItem() { Header = "查看摘要" };
            miAbstract.Click += OnMenuAbstract_Click;
            MyMenu.Items.Add(miAbstract);

            MenuItem miCatalog = new MenuItem() { Header = "查看目录" };
            miCatalog.Click += OnMenuCatalog_Click;
            MyMenu.Items.Add(miCatalog);

            MenuItem miRemove = new MenuItem() { Header = "删除" };
            miRemove.Click += OnMenuRemove_Click;
            MyMenu.Items.Add(miRemove);
        }

        /// <summary>
        /// Moves the shared menu to the given book. The previous owner is detached only if it still
        /// holds this menu, so a menu it later received elsewhere is left alone.
        /// </summary>
        public void SetBookMenu(BookShelfItem book)
        {
            IniBookMenu();

            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;
            if (bsitem != null)
            {
                ContextMenu cmenu = ContextMenuService.GetContextMenu(bsitem);
                if (cmenu == MyMenu)
                    ContextMenuService.SetContextMenu(bsitem, null);
            }

            MyMenu.DataContext = book;
            ContextMenuService.SetContextMenu(book, MyMenu);

            // Both handlers are removed before one is added, so repeated calls never stack
            // handlers on the placeholder item. The text is chosen by whether the update queue
            // reports the book as updating, e.g. an updating book reads "停止更新《name》" and triggers
            // a stop.
            MenuItem menuitem = (MenuItem)MyMenu.Items[0];
            menuitem.Click -= OnMenuStopUpdate_Click;
            menuitem.Click -= OnMenuUpdate_Click;
            StringBuilder new_text = new StringBuilder();
            if (UpdateQueue.getInstance().isUpdatingBook(book.BookInfo().bookid))
            {
                new_text.Append("停止更新《").Append(book.BookInfo().bookname).Append("》");
                menuitem.Click += OnMenuStopUpdate_Click;
            }
            else
            {
                new_text.Append("更新《").Append(book.BookInfo().bookname).Append("》");
                menuitem.Click += OnMenuUpdate_Click;
            }

            menuitem.Header = new_text.ToString();
        }

        /// <summary>
        /// 菜单：更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnMenuUpdate_Click(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= OnMenuUpdate_Click;

            // The handler has already detached itself from the item; SetBookMenu attaches the
            // right handler again the next time the menu is set for a book.
            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;
            UpdateQueue.getInstance().updateBook(bsitem.BookInfo().bookid);
            bsitem.showBookstat();
        }

        /// <summary>
        /// 菜单：停止更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnMenuStopUpdate_Click(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= OnMenuStopUpdate_Click;

            // Shows an in-progress message (second argument true), stops the queue for this book,
            // then resets the item that owns the menu.
            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;
            string str = "正在停止更新《" + bsitem.BookInfo().bookname + "》";
            m_page.Top_Progress.Show(str, true, true);

            UpdateQueue.getInstance().stopUpdateBook(bsitem.BookInfo().bookid);

            bsitem.showBookstatNoUpdate();
            bsitem.stopUpdateProgress();

            bookutility.BookStoreImpl.StoreReadSetting rs = (System.Windows.Application.Current as App).ReadSetting;
            // The menu's item lives in the active shelf; this block resets the matching item in
            // the other, non-active shelf (list when mode is 0, icon otherwise) so both views
            // agree.
            if (0 == rs.shelfMode)
            {
                if (null != m_list_shelf)
                {
                    BookShelfItem bsitem2 = m_list_shelf.FindChildren(bsitem.BookInfo().bookid);
                    if (null != bsitem2)
                    {
                        bsitem2.showBookstatNoUpdate();
                        bsitem2.stopUpdateProgress();
                    }
                }
            }
            else
            {
                if (null != m_icon_shelf)
                {
                    BookShelfItem bsitem2 = m_icon_shelf.FindChildren(bsitem.BookInfo().bookid);
                    if (null != bsitem2)
                    {
                        bsitem2.showBookstatNoUpdate();
                        bsitem2.stopUpdateProgress();
                    }
                }
            }

            // The same Show call with false marks the final message after the work is done.
            str = "已停止更新《" + bsitem.BookInfo().bookname + "》";
            m_page.Top_Progress.Show(str, false, true);
        }

        public void OnMenuAbstract_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_page)
                return;


            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;

            // Restores the progress bar's previous text before leaving for the abstract page;
            // inDatabase=1 tells that page the book is already stored.
            m_page.Top_Progress.RestoreLastText();

            string str = "/BookAbstractPage.xaml?inDatabase=1&bookid=" + bsitem.BookInfo().bookid;
            m_page.NavigationService.Navigate(new Uri(str, UriKind.Relative));
        }

        /// <summary>
        /// 菜单：目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnMenuCatalog_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_page)
                return;


            // Shows a loading message before navigating, with the third argument false unlike the
            // update messages.
            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;

            string str = "正在读取《" + bsitem.BookInfo().bookname + "》目录";
            m_page.Top_Progress.RestoreLastText();
            m_page.Top_Progress.Show(str, true, false);

            str = "/BookCatalogPage.xaml?bookid=" + bsitem.BookInfo().bookid;
            m_page.NavigationService.Navigate(new Uri(str, UriKind.Relative));
        }

        /// <summary>
        /// 菜单：删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnMenuRemove_Click(object sender, RoutedEventArgs e)
        {
            // The book is taken from the menu's DataContext, set by SetBookMenu when the menu was
            // last attached.
            BookShelfItem bsitem = (BookShelfItem)MyMenu.DataContext;
            StringBuilder text = new StringBuilder();
            text.Append("确定要删除《").Append(bsitem.BookInfo().bookname).Append("》吗？");

            MessageBoxResult mbr;
            try
            {
                mbr = MessageBox.Show(text.ToString(), "提示", MessageBoxButton.OKCancel);
            }
            catch(Exception)
            {
                //用户返回时直接删除的话，MessageBox会抛异常
                return;
            }

            // Only an explicit Cancel aborts; any other result goes on to delete.
            if (mbr == MessageBoxResult.Cancel)
                return;


            //删除了正在更新的书籍的正在更新的可能，先删除标记里的
            string str = "正在删除《" + bsitem.BookInfo().bookname + "》";
            m_page.Top_Progress.Show(str, true, true);
            // Called with the book id before the database record is removed.
            UpdateQueue.getInstance().isUpdatingStopBook(bsitem.BookInfo().bookid);

            //删除数据库里的记录
            BookStore.getInstance().removeBook(bsitem.BookInfo().bookid);

            // Both existing shelves are flagged, then only the active one is synced now; the
            // flagged inactive shelf still carries the flag when the user switches views.
            if (null != m_icon_shelf)
                m_icon_shelf.NeedUpdate = true;
            if (null != m_list_shelf)
                m_list_shelf.NeedUpdate = true;

            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode)
                m_icon_shelf.syncBooks();
            else
                m_list_shelf.syncBooks();

            str = "已成功删除《" + bsitem.BookInfo().bookname + "》";
            m_page.Top_Progress.Show(str, false, true);
        }

        /// <summary>
        /// 改变视图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnChangeMode_Click(object sender, EventArgs e)
        {
            // Flips the saved mode, persists it immediately, creates the target shelf if needed,
            // syncs it and swaps it into the panorama item. The button's icon and text are then
            // set to describe the mode it will switch back to.
            ApplicationBarIconButton abib = (ApplicationBarIconButton)sender;
            bookutility.BookStoreImpl.StoreReadSetting rs = (System.Windows.Application.Current as App).ReadSetting;
            if (0 == rs.shelfMode)
            {
                rs.shelfMode = 1;
                rs.saveStoreReadSetting();

                InitializeListShelf();
                m_list_shelf.syncBooks();
                m_page.shelfPanoraItem.Content = m_list_shelf;
                abib.IconUri = m_IconBtnUri;
                abib.Text = "图标模式";
            }
            else
            {
                rs.shelfMode = 0;
                rs.saveStoreReadSetting();

                InitializeIconShelf();
                m_icon_shelf.syncBooks();
                m_page.shelfPanoraItem.Content = m_icon_shelf;
                abib.IconUri = m_ListBtnUri;
                abib.Text = "列表模式";
            }
        }

        /// <summary>
        /// 停止所有更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnStopAllUpdate_Click(object sender, EventArgs e)
        {
            // With an empty queue nothing is stopped and only a notice is shown.
            int n_count = UpdateQueue.getInstance().getQueueCount();
            if (0 == n_count)
            {
                m_page.Top_Progress.Show("无任何更新", false, true);
                return;
            }

            m_page.Top_Progress.Show("正在全部停止更新", true, true);
            UpdateQueue.getInstance().stopUpdateAll();

            // Both shelves are reset regardless of the active mode. The icon shelf's Items are
            // rows (StackPanel) whose Children are BookIconItem controls, while the list shelf's
            // Items are BookListItem controls directly.
            if (null != m_icon_shelf)
            {
                foreach (StackPanel sp in m_icon_shelf.Items)
                {
                    foreach (BookIconItem item in sp.Children)
                    {
                        item.showBookstatNoUpdate();
                        item.stopUpdateProgress();
                    }
                }
            }

            if (null != m_list_shelf)
            {
                foreach (BookListItem item in m_list_shelf.Items)
                {
                    item.showBookstatNoUpdate();
                    item.stopUpdateProgress();
                }
            }

            m_page.Top_Progress.Show("已全部停止更新", false, true);
        }


        /// <summary>
        /// 全部更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnDownloadAll_Click(object sender, EventArgs e)
        {
            // Queues all books, then refreshes status only on the active shelf; the list shelf is
            // used when the mode is not 0 or when no icon shelf exists.
            UpdateQueue.getInstance().updateBooks();

            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode && null != m_icon_shelf)
            {
                foreach (StackPanel sp in m_icon_shelf.Items)
                {
                    foreach (BookShelfItem item in sp.Children)
                        item.showBookstat();
                }
            }
            else
            {
                if (null != m_list_shelf)
                {
                    foreach (BookShelfItem item in m_list_shelf.Items)
                        item.showBookstat();
                }
            }
        }

        /// <summary>
        /// Creates the icon shelf at most once, passing this page so the shelf can call back into
        /// it.
        /// </summary>
        private void InitializeIconShelf()
        {
            if(null == m_icon_shelf)
                m_icon_shelf = new IconShelf(this);
        }

        private void InitializeListShelf()
        {
            if(null == m_list_shelf)
                m_list_shelf = new ListShelf(this);
        }

        // 设置菜单栏
        public void SetApplicationBar()
        {
            // Clears whatever another page put on the shared application bar before adding this
            // page's buttons and menu item.
            m_page.ApplicationBar.Buttons.Clear();
            m_page.ApplicationBar.MenuItems.Clear();

            if (null == m_barBtns)
            {
                m_barBtns = new ApplicationBarIconButton[2];
                m_barBtns[0] = new ApplicationBarIconButton();
                // Button 0's initial icon and text depend on the mode at first build; afterwards
                // btnChangeMode_Click keeps them in step with the mode.
                if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode)
                {
                    m_barBtns[0].IconUri = m_ListBtnUri;
                    m_barBtns[0].Text = "列表模式";
                }
                else
                {
                    m_barBtns[0].IconUri = m_IconBtnUri;
                    m_barBtns[0].Text = "图标模式";
                }
                m_barBtns[0].Click += new EventHandler(btnChangeMode_Click);

                m_barBtns[1] = new ApplicationBarIconButton();
                m_barBtns[1].IconUri = new Uri("Images/btn_download.png", UriKind.Relative);
                m_barBtns[1].Text = "全部更新";
                m_barBtns[1].Click += new EventHandler(btnDownloadAll_Click);

                // 一个菜单项
                m_menuItems = new ApplicationBarMenuItem[1];
                m_menuItems[0] = new ApplicationBarMenuItem();
                m_menuItems[0].Text = "全部停止更新";
                m_menuItems[0].Click += new EventHandler(btnStopAllUpdate_Click);
            }

            foreach (ApplicationBarIconButton btn in m_barBtns)
                m_page.ApplicationBar.Buttons.Add(btn);
            foreach (ApplicationBarMenuItem mi in m_menuItems)
                m_page.ApplicationBar.MenuItems.Add(mi);

            // Called after the buttons and menu items are in place.
            m_page.AddApplicationBar();
        }

        // 在书架上找bookid书籍的控件
        public BookShelfItem FindChildren(int bookid)
        {
            // Looks in the icon shelf when mode is 0 and it exists, otherwise in the list shelf if
            // it exists; returns null when neither is available or the book is not found.
            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode && null != m_icon_shelf)
                return m_icon_shelf.FindChildren(bookid);
            else
            {
                if (null != m_list_shelf)
                    return m_list_shelf.FindChildren(bookid);
            }
            return null;
        }

        // ***************************************
        // 响应功能
        public int PageIndex
        {
            get { return m_pageIndex; }
        }

        /// <summary>
        /// Rebuilds the application bar only when the newly selected index equals this page's
        /// index.
        /// </summary>
        public void OnPageSelectionChanged(int index)
        {
            //自己被选中
            if (m_pageIndex != index)
                return;
            SetApplicationBar();
        }

        /// <summary>
        /// Flags both shelves so they rebuild their items, then syncs only the active one; the list
        /// shelf is synced when the mode is not 0 or the icon shelf is null.
        /// </summary>
        public void OnShelfPanoraItemLoaded(object sender, RoutedEventArgs e)
        {
            // 当程序发生换肤之类的事件的时候，UI需要全部清除后，重画，但书架里可以有优化的手段，
            // 只有一些变化控件需要更新，1，全部停止更新（可以一起做，但是会影响每本书的ProgressBar）2，换肤
            if (null != m_icon_shelf)
                m_icon_shelf.NeedUpdate = true;
            if (null != m_list_shelf)
                m_list_shelf.NeedUpdate = true;

            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode && null != m_icon_shelf)
            {
                m_icon_shelf.syncBooks();
            }
            else
            {
                if (null != m_list_shelf)
                    m_list_shelf.syncBooks();
            }
        }

        /// <summary>
        /// Handles progress reports from the update queue. Does nothing if the book has no control
        /// on the active shelf. Otherwise flags the shelf that is not being searched, then reacts
        /// by change type.
        /// </summary>
        public void OnUpdateQueueBookStatusChanged(int bookid, BookStatusChangeType ctype, int count, int current)
        {
            BookShelfItem bsitem = FindChildren(bookid);
            if (null == bsitem)
                return;

            // The list shelf is flagged when mode is 0 and it exists; otherwise the icon shelf is
            // flagged if it exists, which in list mode is the inactive one.
            if (0 == (System.Windows.Application.Current as App).ReadSetting.shelfMode && null != m_list_shelf)
            {
                m_list_shelf.NeedUpdate = true;
            }
            else
            {
                if (null != m_icon_shelf)
                    m_icon_shelf.NeedUpdate = true;
            }

            BookStore.BookView book = BookStore.getInstance().getBook(bookid);
            string str;
            switch(ctype)
            {
                case BookStatusChangeType.BSCT_UPDATE_RUNNING:
                {
                    StringBuilder sb = new StringBuilder();
                    // Example: count 5, current 5 finishes the update and stops the item's
                    // progress; count 5, current 2 shows "正在更新《name》2/5章" instead. In both cases
                    // the item's progress is then set from count and current.
                    if (current >= count)
                    {
                        sb.Append("《").Append(book.bookname).Append("》更新完成");
                        m_page.Top_Progress.Show(sb.ToString(), false, true);

                        bsitem.stopUpdateProgress();
                        // After at least one chapter, a book that is neither new nor already being
                        // read is marked in the store as read-not-finished and the in-memory flag
                        // is set to match, so the store is written only once.
                        if (current > 0 && !book.newbook && !book.reading)
                        { 
                            BookStoreImpl.getInstance().updateReadNotEnd(book.bookid);
                            book.reading = true;
                        }
                    }
                    else
                    {
                        sb.Append("正在更新《").Append(book.bookname).Append("》").Append(current).Append("/").Append(count).Append("章");
                        m_page.Top_Progress.Show(sb.ToString(), true, true);
                    }
                    bsitem.changeUpdateProgress(count, current);
                }
                break;

                case BookStatusChangeType.BSCT_UPDATE_DONE:
                {
                    // Only counts 0 and 1 are handled; any other count leaves the display
                    // unchanged.
                    switch(count)
                    {
                        case 0:
                        case 1:
                        {
                            // current above zero means chapters arrived and is treated like
                            // completion in BSCT_UPDATE_RUNNING, including the read-not-finished
                            // marking; zero reports that no new chapters were found.
                            if (current > 0)
                            {
                                if (!book.newbook && !book.reading)
                                {
                                    BookStoreImpl.getInstance().updateReadNotEnd(book.bookid);
                                    book.reading = true;
                                }
                                str = "《" + book.bookname + "》更新完成";
                            }
                            else
                                str = "《" + book.bookname + "》无更新章节";
                            m_page.Top_Progress.Show(str, false, true);

                            bsitem.stopUpdateProgress();
                        }
                        break;

                        default:
                        break;
                    }
                }
                break;

                // Total chapter count reports need no shelf change here.
                case BookStatusChangeType.BSCT_ALL_CHAPTER_COUNT:
                break;
            }
        }

        /// <summary>
        /// On a web function error the whole queue is stopped and every item on both shelves is
        /// reset, using the same traversal as btnStopAllUpdate_Click, before the progress bar is
        /// hidden.
        /// </summary>
        public void OnEventWebFuncError(WebFuncErrorCodes errcode)
        {
            UpdateQueue.getInstance().stopUpdateAll();

            if (null != m_icon_shelf)
            {
                foreach (StackPanel sp in m_icon_shelf.Items)
                {
                    foreach (BookIconItem item in sp.Children)
                    {
                        item.showBookstatNoUpdate();
                        item.stopUpdateProgress();
                    }
                }
            }

            if (null != m_list_shelf)
            {
                foreach (BookListItem item in m_list_shelf.Items)
                {
                    item.showBookstatNoUpdate();
                    item.stopUpdateProgress();
                }
            }

            m_page.Top_Progress.Hide();
        }

    }
}
