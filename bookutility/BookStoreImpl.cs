/*
 * Keeps the stored books behind a single instance. On first use it loads every stored id into
 * m_books and m_booknames and deletes books whose info file cannot be read. Public methods update
 * the cached StoreBookInfo, StoreBookStatus and BookView on the caller's thread, then queue the
 * matching disk write with AyncBookThread.runTask, so disk state follows the cache after a delay.
 * Chapter batches are written on the worker, and their counts come back through the UI dispatcher
 * to updateBookStatusStoreChapterCount, which notifies UpdateBooks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Media;

namespace bookutility
{
    public sealed partial class BookStoreImpl : IBookStore
    {
        /// <summary>
        /// Created when the class is first used; its constructor loads every book from disk on that
        /// thread.
        /// </summary>
        static BookStoreImpl m_instance = new BookStoreImpl();
        Dictionary<int, StoreCacheItem> m_books = new Dictionary<int, StoreCacheItem>();
        /// <summary>
        /// Lowercased book name mapped to id, filled by loadBooks, so name lookups ignore case.
        /// </summary>
        Dictionary<string, int> m_booknames = new Dictionary<string, int>();

        private BookStoreImpl()
        {
            loadBooks();
        }

        public static BookStoreImpl getInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Any failure, including an unreadable or unparsable file, yields an empty list.
        /// </summary>
        static List<int> loadBookids()
        {
            Stream filestream = FileIO.openBookidsFileRead();
            if (null == filestream)
                return new List<int>();
            try
            {
                DataContractSerializer ser = new DataContractSerializer(typeof(List<int>));
                Object o = ser.ReadObject(filestream);
                return (List<int>)o;
            }
            catch (Exception e)
            {
                return new List<int>();
            }
            finally
            {
                filestream.Close();
            }
        }

        static void saveBookids(List<int> ids)
        {
            Stream filestream = FileIO.openBookidsFileWrite();
            try
            {
                DataContractSerializer ser = new DataContractSerializer(typeof(List<int>));
                ser.WriteObject(filestream, ids);
            }
            finally
            {
                filestream.Close();
            }
        }

        /// <summary>
        /// Ids whose item has no view, because no info file could be loaded, are collected and
        /// their files deleted. The id list is rewritten only if at least one id was bad.
        /// </summary>
        void loadBooks()
        {
            List<int> ids = loadBookids();
            List<int> badids = new List<int>();
            foreach (int bookid in ids)
            {
                StoreCacheItem item = new StoreCacheItem(bookid);
                if (null == item.view)
                {
                    badids.Add(bookid);
                }
                else
                {
                    m_books.Add(bookid, item);
                    m_booknames.Add(item.info.bookname.ToLower(), bookid);
                }
            }
            foreach (int badid in badids)
            {
                FileIO.removeBook(badid);
                ids.Remove(badid);
            }
            if (badids.Count > 0)
                saveBookids(ids);
        }
        public int Count()
        {
            return m_books.Count;
        }

        public bool isBookExistig(int bookid)
        {
            return m_books.ContainsKey(bookid);
        }
        public bool isBookExistig(string bookname)
        {
            return m_booknames.ContainsKey(bookname.ToLower());
        }

        public BookStore.BookView getBook(int bookid)
        {
            StoreCacheItem item = null;
            if (m_books.TryGetValue(bookid, out item))
                return item.view;
            return null;
        }

        StoreCacheItem getBookCache(int bookid)
        {
            StoreCacheItem item = null;
            if (m_books.TryGetValue(bookid, out item))
                return item;
            return null;
        }

        public ICollection<BookStore.BookView> getBooks()
        {
            List<BookStore.BookView> l = new List<BookStore.BookView>();
            foreach (StoreCacheItem item in m_books.Values)
            {
                l.Add(item.view);
            }
            return l;
        }

        /// <summary>
        /// Returns null for an id already cached. The item and its view enter the cache at once;
        /// AddBookTask writes the files afterwards on the worker.
        /// </summary>
        public BookStore.BookView addBook(DataCache.BookInfo bookinfo)
        {
            if (m_books.ContainsKey(bookinfo.BookID))
                return null;
            StoreCacheItem item = new StoreCacheItem(bookinfo);
            m_books.Add(bookinfo.BookID, item);
            AyncBookThread.runTask(new AddBookTask(bookinfo, item));
            return item.view;
        }
        /// <summary>
        /// The stored info and the shown view both change under the item lock, then a save task is
        /// queued. An unknown id is ignored.
        /// </summary>
        public void updateBookDescription(WebFunc.BookModel bookinfo)
        {
            StoreCacheItem item = getBookCache(bookinfo.bookId);
            if (null == item)
                return;
            item.lockMutex();
            try
            {
                item.info.description = bookinfo.description;
                item.view.description = bookinfo.description;
                item.infoUpdated();
            }
            finally
            {
                item.unlockMutex();
            }
            AyncBookThread.runTask(new SaveBookInfoTask(item));
        }
        /// <summary>
        /// Reads on the calling thread; returns null when the cover file cannot be opened.
        /// </summary>
        public ImageSource getBookCover(int bookid)
        {
            Stream filestream = FileIO.openBookCoverFileRead(bookid);
            if (null == filestream)
                return null;
            try
            {
                return BookStore.StreamToBitmapImage(filestream);
            }
            finally
            {
                filestream.Close();
            }
        }

        public void updateBookCover(DataCache.BookInfo bookinfo)
        {
            if (bookinfo.HasCoverData && isBookExistig(bookinfo.BookID))
                AyncBookThread.runTask(new SaveBookCoverTask(bookinfo.BookID, bookinfo.getCoverData()));
        }

        /// <summary>
        /// Callers change status fields before calling. This method flags the status dirty and
        /// copies it into the view under the lock, then queues the save.
        /// </summary>
        void doUpdateBookStatus(StoreCacheItem item)
        {
            item.lockMutex();
            try
            {
                item.statusUpdated();
                item.updateBookViewStatus();
            }
            finally
            {
                item.unlockMutex();
            }
            AyncBookThread.runTask(new SaveBookStatusTask(item));
        }
        /// <summary>
        /// Returns false for an unknown book or an unchanged count, and true when the count changed
        /// and a save was queued.
        /// </summary>
        public bool updateBookAllChapterCount(int bookid, int count)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return false;
            if (item.status.allchaptercount == count)
                return false;
            item.status.allchaptercount = count;
            doUpdateBookStatus(item);
            return true;
        }
        /// <summary>
        /// Sets the stored count to an absolute value recounted by BookReading.loadChapterList,
        /// unlike updateBookStatusStoreChapterCount, which adds to it.
        /// </summary>
        bool updateBookStoreChapterCount(int bookid, int count)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return false;
            if (item.status.storechaptercount == count)
                return false;
            item.status.storechaptercount = count;
            doUpdateBookStatus(item);
            return true;
        }

        /// <summary>
        /// Makes the stored count equal to the total, so getUpdateChapterCount becomes 0.
        /// </summary>
        public void bookNoMoreChapter(int bookid)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return;
            if (item.status.storechaptercount != item.status.allchaptercount)
            {
                item.status.storechaptercount = item.status.allchaptercount;
                doUpdateBookStatus(item);
            }
        }

        /// <summary>
        /// For a book not in the store, completion is reported to UpdateBooks at once with count 0,
        /// and nothing is written.
        /// </summary>
        public void setBookFirstChapter(int bookid, WebFunc.ChapterModel chaptermodel)
        {
            if (isBookExistig(bookid))
            {
                List<WebFunc.ChapterModel> l = new List<WebFunc.ChapterModel>();
                l.Add(chaptermodel);
                AyncBookThread.runTask(new UpdateChapterTask(bookid, l));
            }
            else
                UpdateQueue.UpdateBooks.getInstance().onBookStoreSetBookChaptersDone(bookid, 0);
        }
        public void setBookChapters(int bookid, List<WebFunc.ChapterModel> chaptermodels)
        {
            if (isBookExistig(bookid))
                AyncBookThread.runTask(new UpdateChapterTask(bookid, chaptermodels));
            else
                UpdateQueue.UpdateBooks.getInstance().onBookStoreSetBookChaptersDone(bookid, 0);
        }

        /// <summary>
        /// Runs on the worker. Text is stored as UTF-16 little-endian bytes without a byte order
        /// mark, the same encoding getChapterContent decodes. A failure to open the file throws out
        /// of the task.
        /// </summary>
        static void saveChapter(int bookid, List<BookStore.StoreChapterInfo> chapterinfos, WebFunc.ChapterModel chaptermodel)
        {
            chapterinfos.Add(new BookStore.StoreChapterInfo(chaptermodel));
            Stream file = FileIO.openBookChapterFileWrite(bookid, chaptermodel.chapterId);
            try
            {
                byte[] buff = Encoding.Unicode.GetBytes(chaptermodel.content);
                file.Write(buff, 0, buff.Length);
            }
            finally
            {
                file.Close();
            }
        }
        /// <summary>
        /// Returns null when the file cannot be opened and an empty string for an empty file.
        /// Otherwise the buffer is sized to the file length, a single Read call fills it, and only
        /// the bytes that call reports are decoded.
        /// </summary>
        public string getChapterContent(int bookid, int chapterid)
        {
            Stream file = FileIO.openBookChapterFileRead(bookid, chapterid);
            if (null == file)
                return null;
            try
            {
                long length = file.Length;
                if (length <= 0)
                    return "";
                byte[] buffer = new byte[length];
                int readed = file.Read(buffer, 0, buffer.Length);
                return Encoding.Unicode.GetString(buffer, 0, readed);
            }
            finally
            {
                file.Close();
            }
        }
        /// <summary>
        /// Called on the UI thread from UpdateChapterTask. Adds the batch size to the stored count
        /// and records the last chapter id. The UpdateBooks callback runs even when the book is no
        /// longer cached.
        /// </summary>
        void updateBookStatusStoreChapterCount(int bookid, int count, int lastchapterid)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null != item)
            {
                item.status.storechaptercount += count;
                item.status.lastchapterid = lastchapterid;
                doUpdateBookStatus(item);
            }
            UpdateQueue.UpdateBooks.getInstance().onBookStoreSetBookChaptersDone(bookid, count);
        }

        /// <summary>
        /// Opening a book clears newbook and reachend, so the view shows it as reading.
        /// </summary>
        public void updateReadStatus(int bookid, int chapterid, int readPos)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return;
            item.status.newbook = false;
            item.status.reachend = false;
            item.status.currentchapterid = chapterid;
            item.status.readPos = readPos;
            doUpdateBookStatus(item);
        }
        /// <summary>
        /// Marks the end as reached, which makes the view's reading flag false.
        /// </summary>
        public void updateReadToEnd(int bookid, int chapterid, int readPos)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return;
            item.status.newbook = false;
            item.status.reachend = true;
            item.status.currentchapterid = chapterid;
            item.status.readPos = readPos;
            doUpdateBookStatus(item);
        }
        public void updateReadNotEnd(int bookid)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return;
            item.status.reachend = false;
            doUpdateBookStatus(item);
        }
        public void updateReadPos(int bookid, int readPos)
        {
            StoreCacheItem item = getBookCache(bookid);
            if (null == item)
                return;
            item.status.readPos = readPos;
            doUpdateBookStatus(item);
        }

        /// <summary>
        /// Membership is checked in the persisted id list, not in the cache. First the id list is
        /// rewritten and the cache entry removed. Then the RemoveBookTask constructor records the
        /// id and renames the folder on this thread, and only after that is the delete queued.
        /// </summary>
        public void removeBook(int bookid)
        {
            List<int> ids = loadBookids();
            if (false == ids.Remove(bookid))
                return;
            saveBookids(ids);
            m_books.Remove(bookid);
            AyncBookThread.runTask(new RemoveBookTask(bookid));
        }
        public void uninitialize()
        {
            AyncBookThread.stopThread();
        }

        /// <summary>
        /// Each call returns an independent reader with its own current chapter.
        /// </summary>
        public IBookReading createBookReading() { return new BookReading(); }
    }
}
