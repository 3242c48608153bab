// 库（bookutility）：书架存储、更新队列、Web 数据缓存与 WebFunc，对着进程内的书站替身
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media.Imaging;
using bookutility;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test. It
        /// clears the shelf, restores the default read setting and the server catalog, and detaches
        /// handlers that earlier tests left on the singletons.
        /// </summary>
        public LibraryTests() { Phone.Reset(); }

        [Fact]
        public void AddedBookGetsEveryChapterFromTheServer()
        {
            // Fetch blocks until DataCache reports UT_GETINFO for this exact book name.
            DataCache.BookInfo info = Phone.Fetch("完美世界");
            List<string> events = new List<string>();
            // Each status change is flattened to "type count current" so the whole sequence can be
            // compared in order with one assertion.
            Phone.OnStatus((id, ctype, count, current) => events.Add(ctype + " " + count + " " + current));
            // The book goes into the store before it is queued, the same order Phone.Shelve uses.
            BookStore.getInstance().addBook(info);
            UpdateQueue.getInstance().addNewBook(info.BookID);
            Phone.Until(() => events.Contains("BSCT_UPDATE_DONE 0 22"));

            // The list is compared whole, so no other events may occur. The count event carries
            // zeros, the running events carry the total of 22 with the current index (reported
            // here at 1, 21 and 22 only), and the done event carries 0 and the final index.
            Assert.Equal(new[] { "BSCT_ALL_CHAPTER_COUNT 0 0", "BSCT_UPDATE_RUNNING 22 1", "BSCT_UPDATE_RUNNING 22 21", "BSCT_UPDATE_RUNNING 22 22", "BSCT_UPDATE_DONE 0 22" }, events);
            BookStore.BookView view = BookStore.getInstance().getBook(info.BookID);
            // After a complete download no chapters are counted as new, and the last chapter id is
            // that of the final chapter received.
            Assert.Equal(0, view.updatechaptercount);
            Assert.Equal(1004212, view.lastchapterid);
            IBookReading reading = BookStore.getInstance().createBookReading();
            reading.setBook(info.BookID);
            // The two tomes hold 10 and 12 chapters, which together make the 22 reported while
            // running.
            Assert.Equal(new[] { 10, 12 }, reading.getTomes().Select(t => reading.getChapterList(t).Count));
            Assert.Equal("<p>他一口气闯过了九关，阁中长老大为惊讶。</p>", BookStore.getInstance().getChapterContent(info.BookID, 1004109));
        }

        [Fact]
        public void SearchGoesPageByPageUntilOver()
        {
            List<string> found = new List<string>();
            // Every book in a search result arrives as its own info event, so the count of names
            // shows how many results have come in.
            Phone.OnBookInfo((info, ut, param) => found.Add(info.getBookModel().bookName));
            DataCache.getInstance().doSearchNew("永生");
            Phone.Until(() => 2 == found.Count);
            // The first page returned only two books and more pages remain, so the search is not
            // over yet.
            Assert.False(DataCache.getInstance().isSearchOver());
            // doSearchNext continues the query that doSearchNew started; after this page
            // isSearchOver turns true.
            DataCache.getInstance().doSearchNext();
            Phone.Until(() => 3 == found.Count);
            Assert.Equal(new[] { "永生", "永生诀", "永生之门" }, found);
            Assert.True(DataCache.getInstance().isSearchOver());
        }

        [Fact]
        public void SearchWithoutResultSaysSo()
        {
            int param = 0;
            // A search with no hits is reported as a UT_SEARCH event with param -1. The filter on
            // ut keeps other update types from overwriting param.
            Phone.OnBookInfo((info, ut, p) => { if (DataCache.UpdateType.UT_SEARCH == ut) param = p; });
            DataCache.getInstance().doSearchNew("没有这本书");
            Phone.Until(() => -1 == param);
        }

        [Fact]
        public void RankListOfOneCategoryComesMostClickedFirst()
        {
            DataCache.getInstance().getRankHot(DataCache.RANK_HOT_WUXIAXIANXIA);
            // The rank request is asynchronous, so the test waits until the cached result holds
            // all three books before checking their order.
            Phone.Until(() => 3 == DataCache.getInstance().getCacheRankHotResult().Count);
            Assert.Equal(new[] { "笑傲江湖", "诛仙", "修真世界" }, DataCache.getInstance().getCacheRankHotResult().Select(b => b.getBookModel().bookName));
        }

        [Fact]
        public void BookInfoByNameBringsTheDescription()
        {
            WebFunc.BookModel book = Phone.Fetch("笑傲江湖").getBookModel();
            Assert.Equal(1005, book.bookId);
            Assert.Equal("金庸", book.authorName);
            Assert.StartsWith("华山派大弟子令狐冲", book.description);
        }

        [Fact]
        public void DownloadedCoverIsKeptAndDecoded()
        {
            DataCache.BookInfo info = Phone.Fetch("诛仙");
            int cover = 0;
            // For UT_DOWNCOVER the param carries the book id, 1001 for this title.
            Phone.OnBookInfo((i, ut, param) => { if (DataCache.UpdateType.UT_DOWNCOVER == ut) cover = param; });
            DataCache.getInstance().downloadCover(info.BookID);
            Phone.Until(() => 1001 == cover);
            // The raw cover bytes are kept on the BookInfo, and getCoverImage decodes them into a
            // 6×8 WriteableBitmap.
            Assert.True(info.HasCoverData);
            WriteableBitmap bmp = Assert.IsType<WriteableBitmap>(info.getCoverImage());
            Assert.Equal(6, bmp.PixelWidth);
            Assert.Equal(8, bmp.PixelHeight);
        }

        [Fact]
        public void UpdateInfoCountsNewChaptersOfShelfBooks()
        {
            // The server first offers only the first 4 chapters of book 1001, so the shelf holds
            // 4. Catalog(null) then restores the full catalog, and the server has 2 chapters the
            // shelf lacks.
            Phone.Catalog(Phone.Keep(1001, 4));
            int id = Phone.Shelve("诛仙");
            Phone.Catalog(null);
            bool counted = false;
            // The |= keeps the flag true once the count event for this book has been seen,
            // whatever events follow.
            Phone.OnStatus((bookid, ctype, count, current) => counted |= bookid == id && BookStatusChangeType.BSCT_ALL_CHAPTER_COUNT == ctype);
            UpdateQueue.getInstance().getUpdateInfos();
            Phone.Until(() => counted);
            // getUpdateInfos only counts the new chapters and does not download them, so
            // updatechaptercount becomes 2.
            Assert.Equal(2, BookStore.getInstance().getBook(id).updatechaptercount);
        }

        [Fact]
        public void StopUpdateAllEmptiesTheQueue()
        {
            DataCache.BookInfo info = Phone.Fetch("完美世界");
            BookStore.getInstance().addBook(info);
            UpdateQueue.getInstance().addNewBook(info.BookID);
            // Queuing is synchronous: the book counts as updating before any download has run.
            Assert.True(UpdateQueue.getInstance().isUpdatingBook(info.BookID));
            UpdateQueue.getInstance().stopUpdateAll();
            // Wait lets any work already dispatched settle. The assertions then show that nothing
            // was downloaded or stored after the stop.
            WindowsPhone.PhoneHost.Wait();
            Assert.Equal(0, UpdateQueue.getInstance().getQueueCount());
            Assert.Equal(0, BookStore.getInstance().getBook(info.BookID).lastchapterid);
            Assert.Null(BookStore.getInstance().getChapterContent(info.BookID, 1004101));
        }

        [Fact]
        public void RemovedBookLeavesStoreAndStorage()
        {
            int id = Phone.Shelve("永生");
            Assert.NotNull(BookStore.getInstance().getChapterContent(id, 1002101));
            BookStore.getInstance().removeBook(id);
            // The store forgets the book at once, but its storage directory is deleted later, so
            // that deletion is polled with Until.
            Assert.False(BookStore.getInstance().isBookExistig(id));
            Phone.Until(() => !IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("books/book1002mvb"));
            Assert.Null(BookStore.getInstance().getChapterContent(id, 1002101));
        }

        [Fact]
        public void ReadStatusAndReadSettingAreSavedAndLoadedAgain()
        {
            int id = Phone.Shelve("永生");
            BookStore.getInstance().updateReadStatus(id, 1002201, 42);
            // Flush stops the store's writer thread after it finishes its pending writes, so the
            // status is on disk before it is loaded back.
            Phone.Flush();
            BookStoreImpl.StoreBookStatus status = BookStoreImpl.StoreBookStatus.loadStoreBookStatus(id);
            Assert.Equal(42, status.readPos);
            Assert.Equal(1002201, status.currentchapterid);
            // Recording a read position clears the newbook flag.
            Assert.False(status.newbook);

            BookStoreImpl.StoreReadSetting setting = BookStoreImpl.StoreReadSetting.loadStoreReadSetting();
            // Reset deleted books/readsetting, so loading here yields the default font size of 26.
            Assert.Equal(26, setting.fontSize);
            setting.fontSize = 30;
            setting.flipOpen = true;
            setting.saveStoreReadSetting();
            setting = BookStoreImpl.StoreReadSetting.loadStoreReadSetting();
            Assert.Equal(30, setting.fontSize);
            Assert.True(setting.flipOpen);
        }

        [Fact]
        public void ReadingMovesAcrossTomesAndStopsAtBothEnds()
        {
            int id = Phone.Shelve("永生");
            IBookReading reading = BookStore.getInstance().createBookReading();
            reading.setBook(id);
            Assert.Equal(1002101, reading.getCurrentStoreChapterInfo().chapterId);
            // previousChapter at the first chapter returns null and does not move. The next call
            // therefore still lands on 1002102.
            Assert.Null(reading.previousChapter());
            // Array initializers evaluate left to right, so the three calls step through the
            // chapters in order, crossing from tome 1 into tome 2.
            Assert.Equal(new[] { 1002102, 1002201, 1002202 }, new[] { reading.nextChapter(), reading.nextChapter(), reading.nextChapter() }.Select(c => c.chapterId));
            Assert.Null(reading.nextChapter());
            Assert.Equal(new[] { 1002201, 1002102, 1002101 }, new[] { reading.previousChapter(), reading.previousChapter(), reading.previousChapter() }.Select(c => c.chapterId));
            Assert.Null(reading.previousChapter());
        }

        [Fact]
        public void ChapterListOverManyFilesKeepsEachChapterOnce()
        {
            DataCache.BookInfo info = Phone.Fetch("武林外传");
            BookStore.getInstance().addBook(info);
            // Chapters 1–60 fall in tome 1 and 61–130 in tome 2, which gives the expected counts
            // of 60 and 70.
            List<WebFunc.ChapterModel> chapters = Enumerable.Range(1, 130).Select(i => new WebFunc.ChapterModel { chapterId = i, tomeId = i <= 60 ? 1 : 2, ordernum = i, chapterName = "第" + i + "章", content = "<p>" + i + "</p>" }).ToList();
            // This is a second entry with chapter id 7. The expected count of 60 for tome 1 shows
            // that a duplicate id is stored only once.
            chapters.Add(new WebFunc.ChapterModel { chapterId = 7, tomeId = 1, ordernum = 7, chapterName = "第七章", content = "<p>7</p>" });
            BookStore.getInstance().setBookChapters(info.BookID, chapters);
            Phone.Flush();
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            // Storing these 130 distinct chapters produces chapter-list file c1 but no c2.
            Assert.True(isf.FileExists("books/book1006/chapterlist/c1"));
            Assert.False(isf.FileExists("books/book1006/chapterlist/c2"));

            IBookReading reading = BookStore.getInstance().createBookReading();
            reading.setBook(info.BookID);
            Assert.Equal(new[] { 60, 70 }, reading.getTomes().Select(t => reading.getChapterList(t).Count));
            Assert.Equal("第七章", reading.setCurrentChapter(7).chapterName);

            // 已存下的章节改了名，再存时文件里也改
            chapters[6].chapterName = "第柒章";
            // chapters[6] is chapter id 7, because the range starts at 1. Saving just that entry
            // must rewrite its stored name, not add a new chapter.
            BookStore.getInstance().setBookChapters(info.BookID, chapters.GetRange(6, 1));
            Phone.Flush();
            // A fresh reading object makes the chapter list load again from the store after Flush.
            reading = BookStore.getInstance().createBookReading();
            reading.setBook(info.BookID);
            Assert.Equal("第柒章", reading.setCurrentChapter(7).chapterName);
        }

        [Fact]
        public void UnreachableServerRaisesNetException()
        {
            // FreePort returns a port that was just released, so nothing listens on it and the
            // request fails at the network level.
            WebFunc.ServerUrl = "http://127.0.0.1:" + Phone.FreePort() + "/";
            WebFunc web = new WebFunc();
            // WFEC_CANCELLED serves only as a starting value different from the expected error.
            WebFuncErrorCodes error = WebFuncErrorCodes.WFEC_CANCELLED;
            web.addEventError(e => error = e);
            web.getBookChapterCount(1001);
            Phone.Until(() => WebFuncErrorCodes.WFEC_NET_EXCEPTION == error);
        }

        [Fact]
        public void RefusedParameterRaisesBadRequestParam()
        {
            WebFunc web = new WebFunc();
            List<WebFuncErrorCodes> errors = new List<WebFuncErrorCodes>();
            OnWebFuncRequestError h = e => errors.Add(e);
            web.addEventError(h);
            // The same handler is registered twice. The single expected entry means addEventError
            // keeps one copy per handler.
            web.addEventError(h);
            web.getBookChapterCount(9999);
            Phone.Until(() => errors.Count > 0);
            // Wait gives any second callback time to arrive before the list is checked for exactly
            // one error.
            WindowsPhone.PhoneHost.Wait();
            Assert.Equal(new[] { WebFuncErrorCodes.WFEC_BAD_REQUEST_PARAM }, errors);
        }
    }
}
