/*
 * Keeps a book's chapter list in chunk files of at most 100 entries inside its chapterlist folder.
 * An index file named infos holds one ChapterListFileInfo, a chunk index and entry count, per
 * chunk, and chunk n is stored as c followed by n. saveStoreChapterInfo builds a ChapterListStore
 * that loads the index and every chunk, merges the new entries, and writes back the index and the
 * chunks that changed. Nothing is cached between calls; each save reloads from disk. BookReading
 * also uses the static loaders to read the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        /// <summary>
        /// Describes one chunk file. getFree clamps at zero, so a chunk holding 100 or more entries
        /// counts as full; a count of 97 leaves 3 free.
        /// </summary>
        public sealed class ChapterListFileInfo
        {
            const int PerFileChapterInfoCount = 100;
            public int index { get; set; }
            public int count { get; set; }
            public int getFree()
            {
                int cc = PerFileChapterInfoCount - count;
                if (cc < 0)
                    cc = 0;
                return cc;
            }
        }

        sealed class ChapterListStore
        {
            /// <summary>
            /// Entries of one chunk, plus a flag saying the chunk must be rewritten.
            /// </summary>
            sealed class SaveItem
            {
                public List<BookStore.StoreChapterInfo> infos;
                public bool modified = false;
            }

            const string fileinfoname = "infos";
            int bookid;
            List<ChapterListFileInfo> listfileinfo;
            Dictionary<int, SaveItem> savevalues = new Dictionary<int, SaveItem>();
            /// <summary>
            /// Loads every chunk named by the index into savevalues, keyed by chunk index.
            /// </summary>
            public ChapterListStore(int bookid)
            {
                listfileinfo = loadChapterListFileInfo(bookid);
                foreach (ChapterListFileInfo info in listfileinfo)
                {
                    SaveItem si = new SaveItem();
                    si.infos = loadChapterListInfo(bookid, info.index);
                    savevalues.Add(info.index, si);
                }
                this.bookid = bookid;
            }

            public static List<ChapterListFileInfo> loadChapterListFileInfo(int bookid)
            {
                Stream filestream = FileIO.openBookChapterListFileRead(bookid, fileinfoname);
                if (null == filestream)
                    return new List<ChapterListFileInfo>();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<ChapterListFileInfo>));
                    Object o = ser.ReadObject(filestream);
                    return (List<ChapterListFileInfo>)o;
                }
                finally
                {
                    filestream.Close();
                }
            }

            /// <summary>
            /// Only the last chunk receives new entries. With no chunks, chunk 0 is created. When
            /// the last chunk is full, the new chunk's index is the current chunk count, so full
            /// chunks 0 and 1 give index 2.
            /// </summary>
            ChapterListFileInfo getLastFileInfo()
            {
                if (0 == listfileinfo.Count)
                {
                    ChapterListFileInfo info = new ChapterListFileInfo();
                    info.count = 0;
                    info.index = 0;
                    listfileinfo.Add(info);
                    return info;
                }
                ChapterListFileInfo last = listfileinfo[listfileinfo.Count - 1];
                if (last.getFree() > 0)
                    return last;
                ChapterListFileInfo info2 = new ChapterListFileInfo();
                info2.count = 0;
                info2.index = listfileinfo.Count;
                listfileinfo.Add(info2);
                return info2;
            }
            /// <summary>
            /// Besides reporting a match by chapterId, this copies the new name, order number and
            /// tome onto the stored entry and marks its chunk for rewriting. The chunk's count is
            /// unchanged. Each call scans every chunk.
            /// </summary>
            bool isChapterAlreadyExisting(BookStore.StoreChapterInfo info)
            {
                foreach (var v in savevalues)
                {
                    foreach (BookStore.StoreChapterInfo i in v.Value.infos)
                    {
                        if (i.chapterId == info.chapterId)
                        {
                            i.chapterName = info.chapterName;
                            i.ordernum = info.ordernum;
                            i.tomeId = info.tomeId;
                            v.Value.modified = true;
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// Creates the chunk's entry on demand and marks it modified, since the caller appends
            /// to the returned list.
            /// </summary>
            public List<BookStore.StoreChapterInfo> getListFromValues(int index)
            {
                SaveItem si = null;
                if (false == savevalues.TryGetValue(index, out si))
                {
                    si = new SaveItem();
                    si.infos = new List<BookStore.StoreChapterInfo>();
                    savevalues.Add(index, si);
                }
                si.modified = true;
                return si.infos;
            }

            /// <summary>
            /// A chapter repeated within the same input is caught by the scan too. The first copy
            /// was already appended to savevalues, so the later one updates it instead of being
            /// added again.
            /// </summary>
            public void addChapterInfos(List<BookStore.StoreChapterInfo> infos)
            {
                foreach (BookStore.StoreChapterInfo i in infos)
                {
                    if (isChapterAlreadyExisting(i))
                        continue;
                    ChapterListFileInfo info = getLastFileInfo();
                    info.count++;
                    List<BookStore.StoreChapterInfo> la = getListFromValues(info.index);
                    la.Add(i);
                }
            }

            /// <summary>
            /// The opener uses FileMode.Create, which truncates, so the index is replaced as a
            /// whole.
            /// </summary>
            static void saveChapterListFileInfo(int bookid, List<ChapterListFileInfo> infos)
            {
                Stream filestream = FileIO.openBookChapterListFileWrite(bookid, fileinfoname);
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<ChapterListFileInfo>));
                    ser.WriteObject(filestream, infos);
                }
                finally
                {
                    filestream.Close();
                }
            }
            /// <summary>
            /// A chunk that cannot be opened reads as empty.
            /// </summary>
            public static List<BookStore.StoreChapterInfo> loadChapterListInfo(int bookid, int index)
            {
                Stream filestream = FileIO.openBookChapterListFileRead(bookid, "c" + index);
                if (null == filestream)
                    return new List<BookStore.StoreChapterInfo>();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<BookStore.StoreChapterInfo>));
                    Object o = ser.ReadObject(filestream);
                    return (List<BookStore.StoreChapterInfo>)o;
                }
                finally
                {
                    filestream.Close();
                }
            }
            static void saveChapterListInfo(int bookid, int index, List<BookStore.StoreChapterInfo> infos)
            {
                Stream filestream = FileIO.openBookChapterListFileWrite(bookid, "c" + index);
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(List<BookStore.StoreChapterInfo>));
                    ser.WriteObject(filestream, infos);
                }
                finally
                {
                    filestream.Close();
                }
            }

            /// <summary>
            /// The index is written on every save; chunks are written only when modified.
            /// </summary>
            public void doSave()
            {
                saveChapterListFileInfo(bookid, listfileinfo);
                foreach (var v in savevalues)
                {
                    if (v.Value.modified)
                        saveChapterListInfo(bookid, v.Key, v.Value.infos);
                }
            }

            public static void saveStoreChapterInfo(int bookid, List<BookStore.StoreChapterInfo> infos)
            {
                ChapterListStore ls = new ChapterListStore(bookid);
                ls.addChapterInfos(infos);
                ls.doSave();
            }
        }
    }
}
