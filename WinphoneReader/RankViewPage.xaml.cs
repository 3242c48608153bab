/*
 * Shows the book list for one ranking chosen by the index query parameter. It requests the data
 * from DataCache and fills a FindBookList as DataCache reports results through its update event. A
 * progress popup covers the page while loading. The popup closes on the first matching result or
 * when the page unloads. Refresh repeats the request for the current ranking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using bookutility;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WinphoneReader
{
    public partial class RankViewPage : PhoneApplicationPage
    {
        /// <summary>
        /// Stays -1 until a ranking is loaded. It is both the rankhotnames index and the guard used
        /// by the event handlers.
        /// </summary>
        public int TypeIndex { get; set; }

        private FindBookList m_findlist = null;

        public RankViewPage()
        {
            InitializeComponent();
            m_findlist = new FindBookList(this);
            ContentPanel.Children.Add(m_findlist);
            this.TypeIndex = -1;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Subscribes on every arrival, including the early returns. OnNavigatedFrom removes
            // the handler, so updates reach the page only while it is shown.
            bookutility.DataCache.getInstance().Event_BookInfoUpdate += OnDataCacheBookInfoUpdate;

            IDictionary<string, string> queryStrings = this.NavigationContext.QueryString;
            int index = -1;
            if (queryStrings.ContainsKey("index"))
            {
                // int.Parse throws on a non-numeric value. A negative index returns before any
                // loading.
                index = int.Parse(queryStrings["index"]);
                if (index < 0)
                    return;
            }
            else
            {
                base.OnNavigatedTo(e);
                return;
            }

            // Returning with the same index keeps the list already loaded instead of requesting it
            // again.
            if (index == TypeIndex)
            {
                base.OnNavigatedTo(e);
                return;
            }

            ((App)(Application.Current)).Pop_Progress.Show(LayoutRoot, "正在加载...", 0);
            this.TypeIndex = index;
            this.m_findlist.ClearBooks();

            // Index 0 requests the new-books ranking. Any other index requests the hot ranking for
            // that entry's category id.
            if (0 == TypeIndex)
                bookutility.DataCache.getInstance().getRankNew();
            else
                bookutility.DataCache.getInstance().getRankHot(bookutility.DataCache.rankhotnames[TypeIndex].categoryid);

            text_top_center.Text = bookutility.DataCache.rankhotnames[TypeIndex].categoryname;
            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Sized once on load so the list fills the content area below the top bar.
            m_findlist.Height = ContentPanel.ActualHeight - LayoutTop.ActualHeight;
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)(Application.Current)).Pop_Progress.Close();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs args)
        {
            bookutility.DataCache.getInstance().Event_BookInfoUpdate -= OnDataCacheBookInfoUpdate;
        }

        /// <summary>
        /// Rank results count only when param equals the category id of the current TypeIndex, so
        /// replies for another ranking are dropped. A match closes the progress popup and adds the
        /// book. Once the list holds getSearchResultCount books, icon downloads start. Cover
        /// updates refresh the icon of the matching book.
        /// </summary>
        private void OnDataCacheBookInfoUpdate(bookutility.DataCache.BookInfo info, bookutility.DataCache.UpdateType ut, int param)
        {
            if (this.TypeIndex < 0)
                return;

            switch (ut)
            {
                case bookutility.DataCache.UpdateType.UT_RANKINFO:
                    if (bookutility.DataCache.rankhotnames[TypeIndex].categoryid == param)
                    {
                        ((App)(Application.Current)).Pop_Progress.Close();
                        this.m_findlist.AddBook(info);
                        if (this.m_findlist.BookCount >= bookutility.DataCache.getInstance().getSearchResultCount)
                        {
                            this.m_findlist.DownloadStartIcons();
                        }
                    }
                    break;
                case bookutility.DataCache.UpdateType.UT_DOWNCOVER:
                    this.m_findlist.updateBookIcon(info.BookID);
                    break;
            }
        }

        /// <summary>
        /// GoBack throws when there is no page to return to. Such exceptions are swallowed, so the
        /// button then does nothing.
        /// </summary>
        private void buttonForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NavigationService.GoBack();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Repeats the loading steps of OnNavigatedTo for the current TypeIndex without changing
        /// it.
        /// </summary>
        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (TypeIndex < 0)
                return;

            ((App)(Application.Current)).Pop_Progress.Show(LayoutRoot, "正在加载...", 0);
            this.m_findlist.ClearBooks();

            if (0 == TypeIndex)
                bookutility.DataCache.getInstance().getRankNew();
            else
                bookutility.DataCache.getInstance().getRankHot(bookutility.DataCache.rankhotnames[TypeIndex].categoryid);
        }
    }
}
