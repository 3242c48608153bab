/*
 * Shows the books as a single-column ListBox of BookListItem rows, each RowHeight pixels tall.
 * syncBooks rebuilds the items from the book store in store order when NeedUpdate is set, reusing
 * rows whose books still exist and creating rows for the others.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using bookutility;


namespace WinphoneReader
{
    public class ListShelf : ListBox
    {
        private bool m_needupdate = false;
        public bool NeedUpdate
        {
            get { return m_needupdate; }
            set { m_needupdate = value; }
        }
        /// <summary>
        /// Read by each BookListItem constructor as its Height, so a change affects only rows
        /// created afterwards.
        /// </summary>
        private int m_rowheight;
        public int RowHeight
        {
            get { return m_rowheight; }
            set { m_rowheight = value; }
        }
        private ShelfPage m_parent = null;
        public ShelfPage MyParent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }
        public ListShelf(ShelfPage page)
        {   
            m_parent = page;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            RowHeight = 115;
            NeedUpdate = true;
        }
        public BookShelfItem FindChildren(int bookid)
        {
            // Every item is cast to BookListItem; any other content would throw
            // InvalidCastException.
            foreach (BookListItem book in Items)
            {
                if (bookid == book.BookInfo().bookid)
                    return book;
            }
            return null;
        }
        public void syncBooks()
        {
            if (!NeedUpdate)
                return;
            NeedUpdate = false;

            IBookStore store = BookStore.getInstance();
            Dictionary<int, BookListItem> bookmap = new Dictionary<int, BookListItem>();
            foreach (BookListItem book in Items)
            {
                if( store.isBookExistig(book.BookInfo().bookid) )
                    bookmap.Add(book.BookInfo().bookid, book);
            }
            // Removing all items first lets the kept rows be added back in the store's order.
            Items.Clear();

            foreach (BookStore.BookView item in store.getBooks())
            {
                BookListItem book = null;
                if (!bookmap.TryGetValue(item.bookid, out book))
                {
                    book = new BookListItem(m_parent,this);
                    book.Initialize(item);
                }
                else
                    book.SetItemInfo(item);

                addBook(book);
            }
        }
        public void addBook(BookListItem book)
        {
            Items.Add(book);
        }
        public bool removeBook(int bookid)
        {
            foreach (BookListItem book in Items)
            {
                if (book.BookInfo().bookid == bookid)
                    return Items.Remove(book);
            }
            return false;
        }
        public void addSampleBook()
        {
            BookStore.BookView book = new BookStore.BookView();
            // The current item count serves as id and name suffix; e.g. with 4 rows the sample
            // gets id 4.
            book.bookid = Items.Count;
            book.bookname = "书名" + Items.Count;
            book.author = "作者" + Items.Count;
            book.category = "分类" + Items.Count;
            addBookByInfo(book);
        }
        public void addBookByInfo(BookStore.BookView bookinfo)
        {
            BookListItem sample = new BookListItem(m_parent,this);
            sample.Initialize(bookinfo);
            // Adds to Items directly, with the same effect as addBook.
            Items.Add(sample);
        }
    }

}
