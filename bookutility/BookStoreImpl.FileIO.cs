/*
 * Maps the store's data to paths in the application's isolated storage under the books folder. The
 * files bookids, readsetting and removingbookids sit at that root. Each book has a folder named
 * book plus its id, holding info, status, cover, a chapterlist folder and a two-level tree of 20
 * by 20 folders for chapter text. Read openers turn any open failure into null and mostly create
 * the missing folders so a later write can open its file. Write openers, apart from the
 * removal-list and cover writers, let exceptions reach the caller, and callers close the returned
 * streams.
 */
using System;
using System.Windows;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        static class FileIO
        {
            const string root_path = "books";
            const string bookidsfilename = "bookids";
            const string readsettingfilename = "readsetting";
            const string removingbookfilenameprefix = "mvb";
            const string removingbookidsfilename = "removingbookids";
            const string bookchapterlistpath = "chapterlist";
            const string bookinfofilename = "info";
            const string bookstatusfilename = "status";
            const string bookcoverfilename = "cover";

            public static Stream openBookidsFileRead()
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                try
                {
                    return isf.OpenFile(root_path + "/" + bookidsfilename, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    // Any open failure, not only a missing file, is reported as absent. Creating
                    // the root here lets a following openBookidsFileWrite succeed, since that
                    // method creates no folders.
                    isf.CreateDirectory(root_path);
                }
                return null;
            }
            public static Stream openBookidsFileWrite()
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // FileMode.Create truncates an existing file, so the whole id list is replaced.
                return isf.OpenFile(root_path + "/" + bookidsfilename, FileMode.Create, FileAccess.Write);
            }
            /// <summary>
            /// Fan-out per level of the chapter folder tree: 20 times 20 gives 400 leaf folders per
            /// book.
            /// </summary>
            const int ChapterSubDirCount = 20;
            /// <summary>
            /// Pre-creates the book folder, its chapterlist folder, and every two-level c folder
            /// that getBookChapterPath can produce for non-negative ids.
            /// </summary>
            public static void createBookPath(int bookid)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                string bookroot = getBookPath(bookid);
                isf.CreateDirectory(bookroot);
                string chapterlistroot = getBookChapterListPath(bookid);
                isf.CreateDirectory(chapterlistroot);
                for (int i = 0; i < ChapterSubDirCount; ++i)
                {
                    string bookpath = bookroot + "/c" + i;
                    isf.CreateDirectory(bookpath);
                    for (int j = 0; j < ChapterSubDirCount; ++j)
                    {
                        string path = bookpath + "/c" + j;
                        isf.CreateDirectory(path);
                    }
                }
            }
            public static Stream openRemovingBookidsFileRead()
            {
                try
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    return isf.OpenFile(root_path + "/" + removingbookidsfilename, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            public static Stream openRemovingBookidsFileWrite()
            {
                try
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    return isf.OpenFile(root_path + "/" + removingbookidsfilename, FileMode.Create, FileAccess.Write);
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            public static Stream openReadSettingFileRead()
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                try
                {
                    return isf.OpenFile(root_path + "/" + readsettingfilename, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    isf.CreateDirectory(root_path);
                }
                return null;
            }
            public static Stream openReadSettingFileWrite()
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                return isf.OpenFile(root_path + "/" + readsettingfilename, FileMode.Create, FileAccess.Write);
            }

            static string getBookPath(int bookid)
            {
                return root_path + "/" + "book" + bookid;
            }

            /// <summary>
            /// The first listing is a probe: if it throws, for instance because the folder does not
            /// exist, nothing is deleted. Otherwise files are deleted first, then each subfolder
            /// recursively, and finally the folder itself, which is empty by then.
            /// </summary>
            static void deleteDirectoryRecursive(IsolatedStorageFile isf, string dir)
            {
                string p = dir + "/*.*";
                try
                {
                    isf.GetFileNames(p);
                }
                catch (Exception e)
                {
                    return;
                }
                string s;
                foreach (string f in isf.GetFileNames(p))
                {
                    s = dir + "/" + f;
                    isf.DeleteFile(s);
                }
                foreach (string d in isf.GetDirectoryNames(p))
                {
                    s = dir + "/" + d;
                    deleteDirectoryRecursive(isf, s);
                }
                isf.DeleteDirectory(dir);
            }

            /// <summary>
            /// Renames the book folder by appending the removing prefix to its path, so
            /// books/book42 gets that prefix added to its end. Any failure, including a missing
            /// folder or an existing target, is swallowed, so the call can be repeated.
            /// </summary>
            public static void removeBookPrepare(int bookid)
            {
                try
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    string path = getBookPath(bookid);
                    string tmp = path + removingbookfilenameprefix;
                    isf.MoveDirectory(path, tmp);
                }
                catch (Exception e)
                {

                }
            }
            /// <summary>
            /// Deletes the renamed folder, not the normal book folder. Exceptions are passed on,
            /// and RemoveBookTask uses them to keep the id recorded.
            /// </summary>
            public static void removeBook(int bookid)
            {
                try
                {
                    IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                    string path = getBookPath(bookid) + removingbookfilenameprefix;
                    deleteDirectoryRecursive(isf, path);
                }
                catch (Exception e)
                {
                    throw;
                }
            }

            /// <summary>
            /// On failure, creates the root and book folders and returns null; loadStoreBookInfo
            /// treats that null as a missing book.
            /// </summary>
            static Stream openOneBookFileRead(int bookid, string filename)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                string bookroot = getBookPath(bookid);
                try
                {
                    return isf.OpenFile(bookroot + "/" + filename, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    isf.CreateDirectory(root_path);
                    isf.CreateDirectory(bookroot);
                }
                return null;
            }
            /// <summary>
            /// Creates no folders, so the book folder must already exist.
            /// </summary>
            static Stream openOneBookFileWrite(int bookid, string filename)
            {
                string bookroot = getBookPath(bookid);
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                return isf.OpenFile(bookroot + "/" + filename, FileMode.Create, FileAccess.Write);
            }

            public static Stream openBookInfoFileRead(int bookid)
            {
                return openOneBookFileRead(bookid, bookinfofilename);
            }
            public static Stream openBookInfoFileWrite(int bookid)
            {
                return openOneBookFileWrite(bookid, bookinfofilename);
            }
            public static Stream openBookStatusFileRead(int bookid)
            {
                return openOneBookFileRead(bookid, bookstatusfilename);
            }
            public static Stream openBookStatusFileWrite(int bookid)
            {
                return openOneBookFileWrite(bookid, bookstatusfilename);
            }
            public static Stream openBookCoverFileRead(int bookid)
            {
                return openOneBookFileRead(bookid, bookcoverfilename);
            }
            /// <summary>
            /// The only per-book write opener that returns null on failure; saveStoreBookCover then
            /// skips the write.
            /// </summary>
            public static Stream openBookCoverFileWrite(int bookid)
            {
                try
                {
                    return openOneBookFileWrite(bookid, bookcoverfilename);
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            static string getBookChapterListPath(int bookid)
            {
                return getBookPath(bookid) + "/" + bookchapterlistpath;
            }
            /// <summary>
            /// Same pattern as openOneBookFileRead: on failure it creates the chapterlist folder so
            /// a later write can open its file.
            /// </summary>
            public static Stream openBookChapterListFileRead(int bookid, string filename)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                string clp = getBookChapterListPath(bookid);
                try
                {
                    return isf.OpenFile(clp + "/" + filename, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {
                    isf.CreateDirectory(root_path);
                    isf.CreateDirectory(clp);
                }
                return null;
            }
            public static Stream openBookChapterListFileWrite(int bookid, string filename)
            {
                string clp = getBookChapterListPath(bookid);
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                return isf.OpenFile(clp + "/" + filename, FileMode.Create, FileAccess.Write);
            }

            /// <summary>
            /// Spreads chapter files over the tree. i is the id modulo 20, and j is the id divided
            /// by 20, modulo 20. For id 1234: 1234 modulo 20 is 14, and 1234 divided by 20 is 61,
            /// whose remainder modulo 20 is 1, so the file is c14/c1/c1234 inside the book folder.
            /// </summary>
            static string getBookChapterPath(int bookid, int chapterid)
            {
                int i = chapterid % ChapterSubDirCount;
                int j = (chapterid / ChapterSubDirCount) % ChapterSubDirCount;
                return getBookPath(bookid) + "/c" + i + "/c" + j;
            }
            /// <summary>
            /// Creates the folder even when reading, then opens the file. Any failure gives null,
            /// which getChapterContent passes on as null.
            /// </summary>
            public static Stream openBookChapterFileRead(int bookid, int chapterid)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                string cp;
                try
                {
                    cp = getBookChapterPath(bookid, chapterid);
                    isf.CreateDirectory(cp);
                    return isf.OpenFile(cp + "/c" + chapterid, FileMode.Open, FileAccess.Read);
                }
                catch (Exception e)
                {

                }
                return null;
            }
            /// <summary>
            /// Ensures the folder exists, then opens with FileMode.Create, replacing any earlier
            /// text for this chapter. Failures propagate to saveChapter.
            /// </summary>
            public static Stream openBookChapterFileWrite(int bookid, int chapterid)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                string cp = getBookChapterPath(bookid, chapterid);
                isf.CreateDirectory(cp);
                return isf.OpenFile(cp + "/c" + chapterid, FileMode.Create, FileAccess.Write);
            }
        }
    }

}
