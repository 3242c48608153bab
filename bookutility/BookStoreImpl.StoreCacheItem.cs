/*
 * Holds one stored book in memory: its info, its status, and the BookView shown to the UI, which
 * updateBookViewStatus keeps in step with the status. Callers change fields and set a dirty flag
 * while holding the item's mutex. The background save tasks test and clear the same flags under
 * that mutex before writing.
 */
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        sealed class StoreCacheItem
        {
            public StoreBookInfo info;
            public StoreBookStatus status;
            public BookStore.BookView view;
            /// <summary>
            /// Created signaled, so it works as a lock: lockMutex waits and resets it, and
            /// unlockMutex signals it again. It is not reentrant, so a thread that locks twice
            /// without unlocking blocks.
            /// </summary>
            AutoResetEvent m_mutex = new AutoResetEvent(true);
            /// <summary>
            /// A missing info file leaves view null, which loadBooks uses to drop the book.
            /// </summary>
            public StoreCacheItem(int bookid)
            {
                info = StoreBookInfo.loadStoreBookInfo(bookid);
                status = StoreBookStatus.loadStoreBookStatus(bookid);
                if (null != info && null != status)
                    view = makeBookView(bookid, info, status);
                else
                    view = null;
            }
            /// <summary>
            /// Builds the item from fetched data without touching disk; AddBookTask writes the
            /// files. The status starts out new.
            /// </summary>
            public StoreCacheItem(DataCache.BookInfo bookinfo)
            {
                info = new StoreBookInfo(bookinfo.getBookModel());
                status = new StoreBookStatus();
                view = makeBookView(bookinfo.BookID, info, status);
                if (bookinfo.HasCoverData)
                    view.setCoverImage(bookinfo.getCoverImage());
            }

            volatile bool m_needsaveinfo = false;
            volatile bool m_needsavestatus = false;
            public void infoUpdated() { m_needsaveinfo = true; }
            public void statusUpdated() { m_needsavestatus = true; }

            /// <summary>
            /// Test-and-clear under the mutex. Because the flag is cleared before the write, an
            /// update flagged during a save stays set for the next queued task.
            /// </summary>
            public bool isNeedSaveInfo() { lockMutex(); try { bool need = m_needsaveinfo; m_needsaveinfo = false; return need; } finally { unlockMutex(); } }
            public void saveInfo() { info.saveStoreBookInfo(view.bookid); }

            public bool isNeedSaveStatus() { lockMutex(); try { bool need = m_needsavestatus; m_needsavestatus = false; return need; } finally { unlockMutex(); } }
            public void saveStatus() { status.saveStoreBookStatus(view.bookid); }

            public void lockMutex() { m_mutex.WaitOne(); }
            public void unlockMutex() { m_mutex.Set(); }

            /// <summary>
            /// reading is true only for a book that was opened and is not at its end; newbook false
            /// with reachend true gives false.
            /// </summary>
            public void updateBookViewStatus()
            {
                view.updatechaptercount = status.getUpdateChapterCount();
                view.reading = false == status.newbook && false == status.reachend;
                view.newbook = status.newbook;
                view.lastchapterid = status.lastchapterid;
                view.currentchapterid = status.currentchapterid;
                view.readPos = status.readPos;
            }

            static BookStore.BookView makeBookView(int bookid, StoreBookInfo info, StoreBookStatus status)
            {
                BookStore.BookView view = new BookStore.BookView();
                view.bookid = bookid;
                view.bookname = info.bookname;
                view.author = info.authorname;
                view.category = info.categoryname;
                view.description = info.description;
                view.updatechaptercount = status.getUpdateChapterCount();
                view.newbook = status.newbook;
                view.reading = false == status.newbook && false == status.reachend;
                view.lastchapterid = status.lastchapterid;
                view.currentchapterid = status.currentchapterid;
                view.readPos = status.readPos;
                return view;
            }
        }
    }

}
