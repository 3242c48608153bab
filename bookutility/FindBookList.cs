/*
 * Shows found or ranked books as one FindBookListItem per row, with an optional "更多..." row kept
 * last. AddBook inserts before that row and BookCount leaves it out. Tapping the row hides it and
 * asks DataCache for the next search page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;

namespace bookutility
{
    // 搜索和排行榜的书籍列表，每行一个FindBookListItem；末尾的“更多”一行请求下一页搜索结果
    public class FindBookList : ListBox
    {
        private PhoneApplicationPage m_page = null;
        /// <summary>
        /// This single row is reused for every page, and it is either absent or the last item.
        /// </summary>
        private TextBlock m_moreText = new TextBlock();

        public int RowHeight
        {
            get { return 120; }
        }

        public FindBookList(PhoneApplicationPage page)
        {
            m_page = page;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            m_moreText.Text = "更多...";
            m_moreText.FontSize = 24;
            m_moreText.HorizontalAlignment = HorizontalAlignment.Center;
            m_moreText.Tap += OnMoreTap;
        }

        public int BookCount
        {
            // With 3 books and the "更多..." row shown, Items.Count is 4 and BookCount is 3.
            get { return Items.Contains(m_moreText) ? Items.Count - 1 : Items.Count; }
        }

        public void ClearBooks()
        {
            // This also drops the "更多..." row, so it stays hidden until moreTextVisible(true) is
            // called again.
            Items.Clear();
        }

        public void AddBook(DataCache.BookInfo bookinfo)
        {
            FindBookListItem item = new FindBookListItem(m_page, this);
            item.Initialize(bookinfo);
            // Inserting at BookCount puts the book just before the "更多..." row when that row is
            // shown, or at the end when it is not.
            Items.Insert(BookCount, item);
        }

        // 开始下载所有行的封面
        public void DownloadStartIcons()
        {
            foreach (object item in Items)
            {
                if (item is FindBookListItem)
                    ((FindBookListItem)item).DownloadBookIcon();
            }
        }

        public void updateBookIcon(int bookid)
        {
            foreach (object item in Items)
            {
                if (item is FindBookListItem && bookid == ((FindBookListItem)item).BookInfo().BookID)
                    ((FindBookListItem)item).updateBookIcon();
            }
        }

        // 显示或隐藏“更多”一行
        public void moreTextVisible(bool visible)
        {
            // Removing first means two calls with true still leave only one copy of the row.
            Items.Remove(m_moreText);
            if (visible)
                Items.Add(m_moreText);
        }

        private void OnMoreTap(object sender, GestureEventArgs e)
        {
            // The row is hidden before the request, so a second tap cannot send another one; the
            // row returns only when moreTextVisible(true) is called again.
            moreTextVisible(false);
            DataCache.getInstance().doSearchNext();
        }
    }
}
