/*
 * Builds one row of the list-style bookshelf: a fixed-height Grid whose cover image, status icon,
 * title, author, category and pending-chapter counter are placed by margins alone. Initialize must
 * run once after construction. It adds the child controls, then calls SetItemInfo, which stores
 * the book view and refreshes every text and icon from it. The update-progress overrides only
 * recolor the counter and redisplay it: green while an update runs, red otherwise.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using bookutility;

namespace WinphoneReader
{
    public class BookListItem : BookShelfItem
    {
        /// <summary>
        /// Owning list; only its RowHeight is read, to size this row.
        /// </summary>
        private ListShelf m_shelf;
        private TextBlock m_bookauth = new TextBlock();
        private TextBlock m_booktype = new TextBlock();
        /// <summary>
        /// Left edge shared by the status icon, title and author, so those controls line up in one
        /// column right of the cover.
        /// </summary>
        public int SecondLineLeft = 115;

        private Grid m_updateGrid = new Grid();
        private TextBlock m_updateBar = new TextBlock();
        private TextBlock m_updateCount = new TextBlock();
        public BookListItem(ShelfPage parent, ListShelf listshelf)
            : base(parent)
        {            
            m_shelf = listshelf;

            Height = m_shelf.RowHeight;
            Background = new SolidColorBrush(Colors.Transparent);
            FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        public void Initialize(BookStore.BookView bookinfo)
        {
            // Starts with the shared downloading placeholder; the base class swaps in the real
            // cover when the item is loaded.
            m_bookicon.Margin = new Thickness(15, 5, 323, 5);
            m_bookicon.Stretch = System.Windows.Media.Stretch.Fill;
            m_bookicon.Source = DataCache.getInstance().DownloadingBitmap;
            Children.Add(m_bookicon);

            m_bookstat.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            m_bookstat.Margin = new Thickness(SecondLineLeft, 65, 240, 5);
            m_bookstat.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            m_bookstat.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            Children.Add(m_bookstat);

            m_bookname.Margin = new Thickness(SecondLineLeft, 8, 0, 45);
            m_bookname.FontSize = 24;
            Children.Add(m_bookname);

            m_bookauth.Margin = new Thickness(SecondLineLeft, 45, 0, 0);
            m_bookauth.FontSize = 18;
            Children.Add(m_bookauth);

            m_booktype.Margin = new Thickness(335, 45, 0, 0);
            m_booktype.FontSize = 20;
            Children.Add(m_booktype);

            // Holds the counter between the author column and the right edge; showUpdateCount
            // collapses it when the book has no update.
            m_updateGrid.Margin = new Thickness(215, 45, 80, 0);
            Children.Add(m_updateGrid);

            // Must come after the children are added, since m_bookinfo stays null until it is
            // stored here and every show method reads it.
            SetItemInfo(bookinfo);
            m_updateBar.TextWrapping = System.Windows.TextWrapping.Wrap;
            m_updateBar.Foreground = m_parent.Green_Brush;
            m_updateBar.FontSize = 18;
            m_updateCount.FontSize = 18;
            m_updateCount.Foreground = m_parent.Red_Brush;

            m_updateGrid.Children.Add(m_updateCount);

            showUpdateCount();
        }
        public override void showUpdateCount()
        {
            // A book with hasupdate set and, say, updatechaptercount 5 shows "5" followed by the
            // fixed suffix; otherwise the whole grid collapses.
            if (m_bookinfo.hasupdate)
            {
                m_updateGrid.Visibility = Visibility.Visible;
                m_updateCount.Text = m_bookinfo.updatechaptercount.ToString();
                m_updateCount.Text += "章待更新";
            }
            else
                m_updateGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Also used by ListShelf.syncBooks to refresh a reused row with fresh store data without
        /// rebuilding its controls.
        /// </summary>
        public void SetItemInfo(BookStore.BookView bookinfo)
        {
            m_bookinfo = bookinfo;
            showBookstat();
            showBookname();
            showBookauth();
            showBooktype();
            showUpdateCount();
        }
        public void showBookauth()
        {
            m_bookauth.Text = m_bookinfo.author;
        }
        public void showBooktype()
        {
            m_booktype.Text = m_bookinfo.category;
        }
		
        /// <summary>
        /// count and current are ignored; only the color switches to green to mark a running
        /// update.
        /// </summary>
        public override void changeUpdateProgress(int count, int current)
        {
            m_updateCount.Foreground = m_parent.Green_Brush;
            showUpdateCount();
        }

        /// <summary>
        /// Also refreshes the status icon, because showBookstat picks the updating icon only while
        /// the update queue lists this book.
        /// </summary>
        public override void stopUpdateProgress()
        {
            m_updateCount.Foreground = m_parent.Red_Brush;
            showUpdateCount();
            showBookstat();
        }
        protected override void hideUpdateProgress()
        {
            m_updateCount.Foreground = m_parent.Red_Brush;
            showUpdateCount();
        }
    }

}
