/*
 * Runs a keyword book search page. A search can start from the navigation query string, the Enter
 * key or the search button; each one shows a progress popup, clears the FindBookList and asks the
 * DataCache singleton for a new search. Results come back one book per UT_SEARCH event on
 * Event_BookInfoUpdate. The page subscribes to that event while it is the navigation target, and
 * cover downloads report back on the same event as UT_DOWNCOVER.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using bookutility;
using System.Windows.Navigation;
using System.Windows.Input;

namespace WinphoneReader
{
    public partial class FindBookPage : PhoneApplicationPage
    {
        /// <summary>
        /// Result list created in the constructor and placed in ContentPanel; every search path
        /// clears it first, so each new search starts from an empty list.
        /// </summary>
        private FindBookList m_findlist = null;

        public FindBookPage()
        {
            InitializeComponent();

            m_findlist = new FindBookList(this);
            this.ContentPanel.Children.Add(m_findlist);
        }

        protected override void OnNavigatedTo(NavigationEventArgs args)
        {
            // Added on every arrival and removed in OnNavigatedFrom, so the handler is attached
            // only while the page is shown.
            DataCache.getInstance().Event_BookInfoUpdate += this.OnDataCacheBookInfoUpdate;

            string keyword = null;
            IDictionary<string, string> querys = this.NavigationContext.QueryString;
            if (querys.ContainsKey("keyword"))
            {
                keyword = querys["keyword"];
                // An empty keyword parameter leaves the current text and results as they are.
                if (0 == keyword.Length) { base.OnNavigatedTo(args); return; }
            }

            // Arriving with the same keyword already in the box skips the search and keeps the
            // results already listed.
            if (keyword == this.keywordText.Text)
                base.OnNavigatedTo(args);
            else
            {
                (Application.Current as App).Pop_Progress.Show(this.LayoutRoot, "正在加载...", 0);
                this.keywordText.Text = keyword;
                m_findlist.ClearBooks();
                DataCache.getInstance().doSearchNew(keyword);
                base.OnNavigatedTo(args);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs args)
        {
            DataCache.getInstance().Event_BookInfoUpdate -= this.OnDataCacheBookInfoUpdate;
        }

        private void keywordText_KeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Enter == e.Key)
            {
                // Takes focus off the text box before the text is trimmed and searched.
                this.Focus();
                this.keywordText.Text = this.keywordText.Text.Trim();
                if (0 == this.keywordText.Text.Length) return;
                (Application.Current as App).Pop_Progress.Show(this.LayoutRoot, "正在加载...", 0);
                m_findlist.ClearBooks();
                DataCache.getInstance().doSearchNew(this.keywordText.Text);
            }
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            this.keywordText.Text = this.keywordText.Text.Trim();
            if (0 == this.keywordText.Text.Length) return;
            (Application.Current as App).Pop_Progress.Show(this.LayoutRoot, "正在加载...", 0);
            m_findlist.ClearBooks();
            DataCache.getInstance().doSearchNew(this.keywordText.Text);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the list to fill the space below the top bar; for example, a 700 pixel panel
            // with a 100 pixel bar gives 600.
            m_findlist.Height = this.ContentPanel.ActualHeight - this.LayoutTop.ActualHeight;
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).Pop_Progress.Close();
        }

        private void OnDataCacheBookInfoUpdate(DataCache.BookInfo info, DataCache.UpdateType ut, int param)
        {
            switch (ut)
            {
                case DataCache.UpdateType.UT_SEARCH:
                    (Application.Current as App).Pop_Progress.Close();
                    // A param of -1 means the search found nothing; otherwise each event carries
                    // one result book.
                    if (-1 == param) MessageBox.Show("无符合条件的结果！");
                    else
                    {
                        m_findlist.AddBook(info);
                        // The batch counts as complete once the list holds getSearchResultCount
                        // books, for example on the 20th event for a count of 20. Only then are
                        // cover icons requested and the "more" text shown or hidden, depending on
                        // isSearchOver.
                        if (m_findlist.BookCount >= DataCache.getInstance().getSearchResultCount)
                        {
                            m_findlist.DownloadStartIcons();

                            // 是否还有数据
                            if (DataCache.getInstance().isSearchOver()) m_findlist.moreTextVisible(false);
                            else m_findlist.moreTextVisible(true);
                        }
                    }
                    break;
                case DataCache.UpdateType.UT_DOWNCOVER:
                    // A finished cover download refreshes that book's icon; other update types are
                    // ignored.
                    m_findlist.updateBookIcon(info.BookID);
                    break;
            }
        }
    }
}
