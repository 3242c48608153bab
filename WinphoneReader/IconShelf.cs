/*
 * Shows the books as a grid of cover icons. The ListBox items are horizontal StackPanels, each
 * holding up to ColumnCount BookIconItem controls. syncBooks rebuilds the rows from the book store
 * in store order, reusing existing items for books still present, and runs only when NeedUpdate is
 * set. addBook fills the last row before opening a new one, and m_bookcount counts the books
 * placed.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using bookutility;


namespace WinphoneReader
{   
    public class IconShelf : ListBox
    {
        /// <summary>
        /// Set true by the constructor; syncBooks clears it, so callers set it again to force the
        /// next rebuild.
        /// </summary>
        private bool m_needupdate = false;
        public bool NeedUpdate
        {
            get { return m_needupdate; }
            set { m_needupdate = value; }
        }
        public const int ColumnCount = 3;
        public const int RowHeight = 182;
        public const int ColumnWidth = 139;
        private ShelfPage m_parent = null;
        public ShelfPage MyParent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }
        /// <summary>
        /// Incremented by addBook, decremented by removeBook and reset by syncBooks; addSampleBook
        /// uses it for the next sample id.
        /// </summary>
        private int m_bookcount = 0;

        public IconShelf(ShelfPage page)
        {   
            m_parent = page;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Margin = new Thickness(6,0,0,0);
            NeedUpdate = true;
        }
        public BookShelfItem FindChildren(int bookid)
        {
            // Every item is cast to StackPanel and every child to BookIconItem; any other content
            // would throw InvalidCastException.
            foreach (StackPanel panel in Items)
            {
                foreach (BookIconItem book in panel.Children)
                {
                    if (bookid == book.BookInfo().bookid)
                        return book;
                }
            }
            return null;
        }
        public void syncBooks()
        {
            if (!NeedUpdate)
                return;
            NeedUpdate = false;

            IBookStore store = BookStore.getInstance();
            Dictionary<int, BookIconItem> bookmap = new Dictionary<int,BookIconItem>();
            foreach (StackPanel panel in Items)
            {
                foreach (BookIconItem book in panel.Children)
                {
                    if (store.isBookExistig(book.BookInfo().bookid))
                        bookmap.Add(book.BookInfo().bookid, book);
                }                
                // Detaches the kept items from their old row so addBook can place them into new
                // panels, since an element can have only one parent.
                panel.Children.Clear();

            }
            Items.Clear();
            m_bookcount = 0;

            foreach (BookStore.BookView item in store.getBooks())
            {
                BookIconItem book = null;
                // Books new to the shelf get a fresh item; kept ones are refreshed in place with
                // the store's current view.
                if( !bookmap.TryGetValue(item.bookid, out book))
                {
                    book = new BookIconItem(m_parent,this);
                    book.Initialize(item);
                }
                else
                    book.SetItemInfo(item);

                addBook(book);
            }
        }
        public void addBook(BookIconItem book)
        {
            // Example with ColumnCount 3: the 7th book finds the last row full and starts a third
            // row, giving rows of 3, 3 and 1.
            if (Items.Count > 0)
            {
                StackPanel lastpanel = (StackPanel)Items[Items.Count - 1];
                if (lastpanel.Children.Count < ColumnCount)
                {
                    lastpanel.Children.Add(book);
                    m_bookcount++;
                    return;
                }
            }
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(book);
            Items.Add(panel);
            m_bookcount++;
        }
        public bool removeBook(int bookid)
        {
            foreach (StackPanel panel in Items)
            {                
                foreach (BookIconItem book in panel.Children)
                {
                    if (book.BookInfo().bookid == bookid)
                    {
                        m_bookcount--;
                        // The row is not repacked, so it is left shorter or empty, and later books
                        // still go only into the last row.
                        return panel.Children.Remove(book);
                    }
                }
            }
            return false;
        }
        public void addSampleBook()
        {
            BookStore.BookView book = new BookStore.BookView();
            book.bookid = m_bookcount;
            book.bookname = "书名" + m_bookcount;
            book.author = "作者" + m_bookcount;
            book.category = "分类" + m_bookcount;
            this.addBookByInfo(book);
        }
        public void addBookByInfo(BookStore.BookView bookinfo)
        {
            BookIconItem sample = new BookIconItem(m_parent,this);
            sample.Initialize(bookinfo);
            this.addBook(sample);
        }
    }
}
