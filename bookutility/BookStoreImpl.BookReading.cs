/*
 * Keeps a reading position in one stored book. setBook reads every chapter list file into per-tome
 * lists keyed by tome id. For a book opened before, it restores the saved current chapter;
 * otherwise it takes the first chapter of the first tome. nextChapter and previousChapter step
 * within a tome and cross into the neighbouring tome at its edges, with tomes ordered as the
 * dictionary enumerates its keys. The update methods send the position to the BookStoreImpl
 * singleton, which persists it, and copy it onto the held BookView.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        sealed class BookReading : IBookReading
        {
            BookStore.BookView m_bookview = null;
            BookStore.StoreChapterInfo m_currentchapter = null;
            /// <summary>
            /// Maps tome id to its chapters, in the order they were read from the list files c0, c1
            /// and so on. An entry is created only when a chapter is added, so every listed tome
            /// has at least one chapter, which lets the navigation code take element 0.
            /// </summary>
            Dictionary<int, List<BookStore.StoreChapterInfo>> m_chapterlist = new Dictionary<int, List<BookStore.StoreChapterInfo>>();

            public BookReading()
            {

            }

            /// <summary>
            /// Clears the previous state before loading. loadChapterList sets the current chapter
            /// only when the book is not new and a stored chapter matches its saved
            /// currentchapterid. Otherwise the fallback picks the first chapter of the first tome,
            /// and a book with no stored chapters leaves it null.
            /// </summary>
            public void setBook(BookStore.BookView view)
            {
                m_bookview = view;
                m_currentchapter = null;
                m_chapterlist.Clear();
                loadChapterList();
                if (null == m_currentchapter)
                {
                    IList<int> tomes = getTomes();
                    if (tomes.Count > 0)
                    {
                        IList<BookStore.StoreChapterInfo> chapterinfos = getChapterList(tomes[0]);
                        if (chapterinfos.Count > 0)
                            m_currentchapter = chapterinfos[0];
                    }
                }
            }
            /// <summary>
            /// Needs both a book and a current chapter to be set.
            /// </summary>
            public void updateCurrentReadStatus(int readPos)
            {
                BookStoreImpl.getInstance().updateReadStatus(m_bookview.bookid, m_currentchapter.chapterId, readPos);
                m_bookview.currentchapterid = m_currentchapter.chapterId;
                m_bookview.readPos = readPos;
            }
            /// <summary>
            /// Also sets reading to false locally, matching the store's rule that a book counts as
            /// reading only when it is neither new nor at its end.
            /// </summary>
            public void updateCurrentReadToEnd(int readPos)
            {
                BookStoreImpl.getInstance().updateReadToEnd(m_bookview.bookid, m_currentchapter.chapterId, readPos);
                m_bookview.currentchapterid = m_currentchapter.chapterId;
                m_bookview.readPos = readPos;
                m_bookview.reading = false;
            }
            /// <summary>
            /// Passes whatever getBook returns, which is null for an id not in the store.
            /// </summary>
            public void setBook(int bookid)
            {
                setBook(BookStoreImpl.getInstance().getBook(bookid));
            }
            public BookStore.BookView getBookView()
            {
                return m_bookview;
            }

            /// <summary>
            /// Unlike getChapterList, this adds an empty list for an unknown tome. It is called
            /// while loading, so a tome appears when its first chapter is read.
            /// </summary>
            List<BookStore.StoreChapterInfo> getTomeList(int tomeid)
            {
                List<BookStore.StoreChapterInfo> l;
                if (m_chapterlist.TryGetValue(tomeid, out l))
                    return l;
                l = new List<BookStore.StoreChapterInfo>();
                m_chapterlist.Add(tomeid, l);
                return l;
            }

            void loadChapterList()
            {
                List<ChapterListFileInfo> infos = ChapterListStore.loadChapterListFileInfo(m_bookview.bookid);
                foreach (ChapterListFileInfo info in infos)
                {
                    List<BookStore.StoreChapterInfo> chapterinfos = ChapterListStore.loadChapterListInfo(m_bookview.bookid, info.index);
                    foreach (BookStore.StoreChapterInfo chapterinfo in chapterinfos)
                    {
                        getTomeList(chapterinfo.tomeId).Add(chapterinfo);
                        if (false == m_bookview.newbook && m_bookview.currentchapterid == chapterinfo.chapterId)
                            m_currentchapter = chapterinfo;
                    }
                }
                // The total across all tomes becomes the store's storechaptercount. The store
                // queues a status save only when that number changed.
                int totalcount = 0;
                foreach (List<BookStore.StoreChapterInfo> l in m_chapterlist.Values)
                {
                    totalcount += l.Count;
                }
                BookStoreImpl.getInstance().updateBookStoreChapterCount(m_bookview.bookid, totalcount);
            }

            static int Comparison(BookStore.StoreChapterInfo x, BookStore.StoreChapterInfo y)
            {
                return x.ordernum - y.ordernum;
            }

            public List<int> getTomes()
            {
                List<int> l = new List<int>(m_chapterlist.Keys);
                return l;
            }
            /// <summary>
            /// An unknown tome gives a fresh empty list that is not stored, so adding to it does
            /// not change this reader.
            /// </summary>
            public List<BookStore.StoreChapterInfo> getChapterList(int tomeid)
            {
                List<BookStore.StoreChapterInfo> l;
                if (false == m_chapterlist.TryGetValue(tomeid, out l))
                    l = new List<BookStore.StoreChapterInfo>();
                return l;
            }

            /// <summary>
            /// Returns at once when the id matches the current chapter; otherwise searches every
            /// tome. An unknown id clears the current chapter to null, after which nextChapter and
            /// previousChapter return null until another chapter is set.
            /// </summary>
            public BookStore.StoreChapterInfo setCurrentChapter(int chapterid)
            {
                if (null != m_currentchapter)
                {
                    if (chapterid == m_currentchapter.chapterId)
                        return m_currentchapter;
                }

                foreach (List<BookStore.StoreChapterInfo> l in m_chapterlist.Values)
                {
                    foreach (BookStore.StoreChapterInfo chapter in l)
                        if (chapterid == chapter.chapterId)
                        {
                            m_currentchapter = chapter;
                            return m_currentchapter;
                        }
                }
                m_currentchapter = null;
                return m_currentchapter;
            }
            public BookStore.StoreChapterInfo getCurrentStoreChapterInfo()
            {
                return m_currentchapter;
            }
            /// <summary>
            /// Example: tomes are 1 and 2, tome 1 holds a and b, and the current chapter is b. Its
            /// index 1 plus 1 equals the count 2, so the method moves to tome 2 and returns that
            /// tome's first chapter. At the last chapter of the last tome it returns null and keeps
            /// the current chapter.
            /// </summary>
            public BookStore.StoreChapterInfo nextChapter()
            {
                if (null == m_currentchapter)
                    return null;
                List<BookStore.StoreChapterInfo> chapterlist = getChapterList(m_currentchapter.tomeId);
                int index = chapterlist.LastIndexOf(m_currentchapter);
                if (-1 == index || index + 1 == chapterlist.Count)
                {
                    //解决某些章节丢失需要手动添加任几章节
                    List<int> tomelist = getTomes();
                    index = tomelist.LastIndexOf(m_currentchapter.tomeId);
                    // The current chapter's tome is not among the loaded tomes, so navigation
                    // restarts at the first chapter of the first tome.
                    if (-1 == index)
                    {
                        if (0 == tomelist.Count)
                        {
                            m_currentchapter = null;
                            return null;
                        }
                        chapterlist = getChapterList(tomelist[0]);
                        m_currentchapter = chapterlist[0];
                    }
                    else
                    {
                        if (index + 1 == tomelist.Count)
                        {
                            return null;
                        }
                        chapterlist = getChapterList(tomelist[index + 1]);
                        m_currentchapter = chapterlist[0];
                    }
                }
                else
                {
                    m_currentchapter = chapterlist[index + 1];
                }
                return m_currentchapter;
            }
            /// <summary>
            /// Mirror of nextChapter. Stepping back from a tome's first chapter lands on the last
            /// chapter of the previous tome. From the first chapter of the first tome it returns
            /// null without moving.
            /// </summary>
            public BookStore.StoreChapterInfo previousChapter()
            {
                if (null == m_currentchapter)
                    return null;
                List<BookStore.StoreChapterInfo> chapterlist = getChapterList(m_currentchapter.tomeId);
                int index = chapterlist.IndexOf(m_currentchapter);
                if (-1 == index || 0 == index)
                {
                    //解决某些章节丢失需要手动添加任几章节
                    List<int> tomelist = getTomes();
                    index = tomelist.IndexOf(m_currentchapter.tomeId);
                    if (-1 == index)
                    {
                        if (0 == tomelist.Count)
                        {
                            m_currentchapter = null;
                            return null;
                        }
                        chapterlist = getChapterList(tomelist[0]);
                        m_currentchapter = chapterlist[0];
                    }
                    else
                    {
                        if (0 == index)
                            return null;
                        chapterlist = getChapterList(tomelist[index - 1]);
                        m_currentchapter = chapterlist[chapterlist.Count - 1];
                    }
                }
                else
                {
                    m_currentchapter = chapterlist[index - 1];
                }
                return m_currentchapter;
            }
        }

    }
}
