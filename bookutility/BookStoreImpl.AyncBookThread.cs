/*
 * Runs the store's disk work on one background worker. Each nested task class wraps one job behind
 * runTask: adding a book, saving its info, status or cover, writing fetched chapters, or deleting
 * a book. AyncBookThread.runTask hands the task to a worker that starts on first use.
 * BookStoreImpl changes its in-memory cache first and then queues one of these tasks to persist
 * the change. RemoveBookTask keeps a file of ids whose deletion is pending, guarded by a static
 * AutoResetEvent, and the worker queues every id in that file again when it starts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Runtime.Serialization;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        /// <summary>
        /// Writes a book that BookStoreImpl.addBook has already put in the cache. It appends the id
        /// to the persisted id list, creates the book's folder tree, saves the item's info and
        /// status, and saves the cover if one is present.
        /// </summary>
        sealed class AddBookTask : Task
        {
            DataCache.BookInfo bookinfo;
            StoreCacheItem item;
            public AddBookTask(DataCache.BookInfo bookinfo, StoreCacheItem item) { this.bookinfo = bookinfo; this.item = item; }
            public bool cancelable() { return false; }
            public void runTask()
            {
                WebFunc.BookModel bookmodel = bookinfo.getBookModel();
                List<int> ids = loadBookids();
                // The id file is reloaded here instead of relying on memory. If the id is already
                // listed, none of the book's files are touched.
                if (ids.Contains(bookmodel.bookId))
                {
                    return;
                }
                // The id list is saved before any of the book's own files. If a step up to the
                // info save fails, the next startup finds the id without a loadable info file, and
                // loadBooks drops it.
                ids.Add(bookmodel.bookId);
                saveBookids(ids);
                FileIO.createBookPath(bookmodel.bookId);
                item.info.saveStoreBookInfo(bookmodel.bookId);
                item.status.saveStoreBookStatus(bookmodel.bookId);

                if (bookinfo.HasCoverData)
                    SaveBookCoverTask.saveStoreBookCover(bookinfo.BookID, bookinfo.getCoverData());
            }
        }

        /// <summary>
        /// Saves the info only if its dirty flag was set. isNeedSaveInfo clears the flag under the
        /// item's mutex, so when several of these tasks are queued for one item, the first one
        /// writes. The rest skip unless another update set the flag again in between.
        /// </summary>
        sealed class SaveBookInfoTask : Task
        {
            StoreCacheItem item;
            public SaveBookInfoTask(StoreCacheItem item) { this.item = item; }
            public void runTask()
            {
                if (item.isNeedSaveInfo())
                    item.saveInfo();
            }
            public bool cancelable() { return false; }
        }
        sealed class SaveBookCoverTask : Task
        {
            int bookid;
            byte[] datas;
            public SaveBookCoverTask(int bookid, byte[] datas) { this.bookid = bookid; this.datas = datas; }
            public void runTask()
            {
                saveStoreBookCover(bookid, datas);
            }
            public bool cancelable() { return false; }
            /// <summary>
            /// Shared by this task and AddBookTask. A null stream means the cover file could not be
            /// opened for writing, and the cover is then dropped without an error.
            /// </summary>
            public static void saveStoreBookCover(int bookid, byte[] datas)
            {
                Stream filestream = FileIO.openBookCoverFileWrite(bookid);
                if (null == filestream)
                    return;
                try
                {
                    filestream.Write(datas, 0, datas.Length);
                }
                finally
                {
                    filestream.Close();
                }
            }
        }

        /// <summary>
        /// Same test-and-clear pattern as SaveBookInfoTask, applied to the status file.
        /// </summary>
        sealed class SaveBookStatusTask : Task
        {
            StoreCacheItem item;
            public SaveBookStatusTask(StoreCacheItem item) { this.item = item; }
            public void runTask()
            {
                if (item.isNeedSaveStatus())
                    item.saveStatus();
            }

            public bool cancelable() { return false; }
        }

        /// <summary>
        /// Stores a batch of fetched chapters. It writes each chapter's text file, merges their
        /// entries into the chapter list files in one pass, and then updates the book's counts on
        /// the UI thread.
        /// </summary>
        sealed class UpdateChapterTask : Task
        {
            int m_bookid;
            List<WebFunc.ChapterModel> m_chaptermodels;
            /// <summary>
            /// Stays -1 when the batch is empty. Afterwards it holds the id of the last model in
            /// list order, not the largest id.
            /// </summary>
            int m_lastchapterid = -1;
            public UpdateChapterTask(int bookid, List<WebFunc.ChapterModel> chaptermodels) { m_bookid = bookid; m_chaptermodels = chaptermodels; }
            public void runTask()
            {
                List<BookStore.StoreChapterInfo> chapterinfos = new List<BookStore.StoreChapterInfo>();
                foreach (WebFunc.ChapterModel chaptermodel in m_chaptermodels)
                {
                    m_lastchapterid = chaptermodel.chapterId;
                    saveChapter(m_bookid, chapterinfos, chaptermodel);
                }
                // The chapter list is written once, after all content files, so each batch reloads
                // and rewrites the list files a single time.
                ChapterListStore.saveStoreChapterInfo(m_bookid, chapterinfos);
                // RunAction is posted to the dispatcher, so the store's status update and the
                // UpdateBooks callback run on the UI thread after this task has returned.
                Deployment.Current.Dispatcher.BeginInvoke(RunAction);
            }

            public bool cancelable() { return false; }

            void RunAction()
            {
                // With an empty batch nothing is called, so no UpdateBooks completion callback is
                // made for it.
                if (-1 != m_lastchapterid && m_chaptermodels.Count > 0)
                    BookStoreImpl.getInstance().updateBookStatusStoreChapterCount(m_bookid, m_chaptermodels.Count, m_lastchapterid);
            }
        }

        /// <summary>
        /// Deletes a book's files in two stages. The constructor renames the book folder on the
        /// caller's thread, and runTask later deletes the renamed tree on the worker. Pending ids
        /// are kept in s_removingbookids and mirrored to a file; s_mutex, created signaled, is the
        /// lock around both.
        /// </summary>
        sealed class RemoveBookTask : Task
        {
            private int m_bookid;
            static AutoResetEvent s_mutex = new AutoResetEvent(true);
            static List<int> s_removingbookids = new List<int>();
            /// <summary>
            /// Re-reads the file first so the new id joins what is on disk, then rewrites the whole
            /// list. Callers hold s_mutex.
            /// </summary>
            static void addRemovingBookIDS(int id)
            {
                loadRemovingBookIDS();
                s_removingbookids.Add(id);
                Stream filestream = FileIO.openRemovingBookidsFileWrite();
                if (null == filestream)
                    return;
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<int>));
                    ser.WriteObject(filestream, s_removingbookids);
                }
                finally
                {
                    filestream.Close();
                }
            }
            /// <summary>
            /// Works on the in-memory list without reloading and rewrites the file. If the file
            /// cannot be opened, the id stays recorded on disk and is retried at the next worker
            /// start.
            /// </summary>
            static void removeRemovingBookIDS(int id)
            {
                s_removingbookids.Remove(id);
                Stream filestream = FileIO.openRemovingBookidsFileWrite();
                if (null == filestream)
                    return;
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<int>));
                    ser.WriteObject(filestream, s_removingbookids);
                }
                finally
                {
                    filestream.Close();
                }
            }
            /// <summary>
            /// A missing or unopenable file yields an empty list and leaves s_removingbookids
            /// unchanged. Otherwise the static list is replaced by the file contents and a copy is
            /// returned, so callers can iterate it while the static list changes.
            /// </summary>
            static List<int> loadRemovingBookIDS()
            {
                Stream filestream = FileIO.openRemovingBookidsFileRead();
                if (null == filestream)
                    return new List<int>();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<int>));
                    Object o = ser.ReadObject(filestream);
                    s_removingbookids = (List<int>)o;
                    return new List<int>(s_removingbookids);
                }
                finally
                {
                    filestream.Close();
                }
            }

            /// <summary>
            /// The second argument is not read. This overload does not record the id, which matches
            /// ThreadStartRun, where the id already came from the removal file. If the rename
            /// fails, for example because it already happened, removeBookPrepare swallows the
            /// failure.
            /// </summary>
            public RemoveBookTask(int bookid, bool save) { m_bookid = bookid; FileIO.removeBookPrepare(bookid); }
            /// <summary>
            /// Runs where BookStoreImpl.removeBook is called. The id is recorded before the rename,
            /// so if the process stops before runTask, the id is still in the file for the next
            /// worker start.
            /// </summary>
            public RemoveBookTask(int bookid)
            {
                m_bookid = bookid;
                try
                {
                    s_mutex.WaitOne();
                    addRemovingBookIDS(bookid);
                }
                finally
                {
                    s_mutex.Set();
                }
                FileIO.removeBookPrepare(bookid);
            }
            /// <summary>
            /// If deleting the renamed tree throws, the id stays in the removal file and is queued
            /// again the next time the worker starts.
            /// </summary>
            public void runTask()
            {
                try
                {
                    FileIO.removeBook(m_bookid);
                }
                catch (Exception e)
                {
                    return;
                }
                try
                {
                    s_mutex.WaitOne();
                    removeRemovingBookIDS(m_bookid);
                }
                finally
                {
                    s_mutex.Set();
                }
            }
            public bool cancelable() { return true; }

            public static List<int> loadRemovingBooks()
            {
                try
                {
                    s_mutex.WaitOne();
                    return loadRemovingBookIDS();
                }
                finally
                {
                    s_mutex.Set();
                }
            }
        }

        /// <summary>
        /// Process-wide worker. prepareInstance creates and starts it on the first runTask call.
        /// stopThread stops it and clears the instance, so a later runTask starts a new one.
        /// </summary>
        sealed class AyncBookThread : ThreadTask
        {
            static AyncBookThread s_instance = null;
            static AyncBookThread prepareInstance()
            {
                if (null == s_instance)
                {
                    s_instance = new AyncBookThread();
                    s_instance.start();
                }
                return s_instance;
            }
            public static void runTask(Task task)
            {
                prepareInstance().pushTask(task);
            }
            public static void stopThread()
            {
                if (null != s_instance)
                {
                    s_instance.stop();
                    s_instance = null;
                }
            }

            AyncBookThread()
            {
            }
            /// <summary>
            /// On start, every id left in the removal file is queued again through the overload
            /// that does not append it a second time.
            /// </summary>
            override protected void ThreadStartRun()
            {
                foreach (int removebookid in RemoveBookTask.loadRemovingBooks())
                    pushTask(new RemoveBookTask(removebookid, false));
            }

        }
    }
}
