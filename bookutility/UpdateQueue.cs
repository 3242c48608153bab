/*
 * Gives callers one facade over two nested singleton workers, each of which makes web requests
 * through its own WebFunc object. GetUpdateInfo sends every shelved book's lastchapterid in a
 * single request. For each book reported as updated, it fetches the total chapter count and writes
 * it to the store. UpdateBooks keeps a list whose head is the book being updated and drives it
 * through a chain of asynchronous responses. The chain runs from chapter count, to first chapter
 * or chapter list, to BookStore calling back onBookStoreSetBookChaptersDone, and repeats until
 * enough chapters arrive. Progress and completion reach listeners through EventStatusChanged, and
 * a web error empties the list and raises EventWebFuncError.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// 书籍更新控制单元，负责对在书架上的所有书进行更新
namespace bookutility
{
    // 书更新 - 更新队列业务类
    public sealed class UpdateQueue
    {
        // 构造函数
        private UpdateQueue()
        {
        }

        public static UpdateQueue getInstance()
        {
            return s_instance;
        }

        // 获取所有正在架上的书的更新信息
        public void getUpdateInfos()
        {
            // Only starts the request. Results arrive later through GetUpdateInfo's response
            // handlers, and listeners learn of them through EventStatusChanged.
            GetUpdateInfo.getInstance().doStartGetUpdateInfo();
        }

        // 获取当前书更新队列长度
        public int getQueueCount()
        {
            // The count includes the head, which is the book currently being updated.
            return UpdateBooks.getInstance().getQueueCount();
        }

        // 更新所有在架书籍
        public void updateBooks()
        {
            UpdateBooks.getInstance().updateBooks();
        }

        // 判断书籍是否正在更新队列中
        public bool isUpdatingBook(int bookid)
        {
            return UpdateBooks.getInstance().isUpdatingBook(bookid);
        }

        // 取消更新书籍
        public bool isUpdatingStopBook(int bookid)
        {
            // Removes the book from the queue when present and returns true. If it is not queued,
            // the queue is unchanged and false is returned.
            return UpdateBooks.getInstance().isUpdatingStopBook(bookid);
        }

        // 更新指定书籍
        public void updateBook(int bookid)
        {
            UpdateBooks.getInstance().updateBook(bookid);
        }

        // 停止所有书籍更新
        public void stopUpdateAll()
        {
            UpdateBooks.getInstance().stopUpdateAll();
        }

        // 停止更新书籍
        public void stopUpdateBook(int bookid)
        {
            UpdateBooks.getInstance().stopUpdateBook(bookid);
        }

        // 添加新书
        public void addNewBook(int bookid)
        {
            // Queues the book exactly as a single update would. updateBook's false result, for a
            // book already queued or not in the store, is dropped.
            UpdateBooks.getInstance().updateBook(bookid);
        }

        // 以下为实现

        // 取得初始UpdateQueue实例
        private static UpdateQueue s_instance = new UpdateQueue();

        private sealed class GetUpdateInfo
        {
            // Web函数对象
            private WebFunc m_webfunc = new WebFunc();

            // 初始函数
            private GetUpdateInfo()
            {
                m_webfunc.GetChapterCountResponse += OnWebFuncGetChapterCountResponse;
                m_webfunc.GetUpdateInfoResponse += OnWebFuncGetUpdateInfoResponse;
            }

            // 获取静态实例
            public static GetUpdateInfo getInstance()
            {
                return s_instance;
            }

            // 获取所有书的更新信息
            public void doStartGetUpdateInfo()
            {
                var books = BookStore.getInstance().getBooks();
                // An empty shelf sends no request at all.
                if (books.Count <= 0) return;

                var bcl = new WebFunc.BookChapterList();
                foreach (var b in books)
                {
                    // Each book is paired with the last chapter ID stored locally, which gives the
                    // server the point to compare from.
                    bcl.add(b.bookid, b.lastchapterid);
                }

                m_webfunc.getBookUpdateInfo(bcl);
            }

            // Web函数收到更新信息回调
            private void OnWebFuncGetUpdateInfoResponse(List<WebFunc.BookUpdateInfoModel> updateinfos)
            {
                foreach (var info in updateinfos)
                {
                    // Books without updates are skipped. Each updated book gets its own
                    // chapter-count request.
                    if(info.isHasUpdate) doGetBookChapterCount(info.bookId);
                }
            }

            // 获取书的章节数
            private void doGetBookChapterCount(int bookid)
            {
                m_webfunc.getBookChapterCount(bookid);
            }

            // Web函数收到书的章节数回调。此时，应将书的章节总数更新本地BookStore数据库，并上报给控制模块，完成本次更新任务
            private void OnWebFuncGetChapterCountResponse(int bookid, int count)
            {
                // The return value of updateBookAllChapterCount is ignored here, so the event
                // fires for every count response. UpdateBooks, by contrast, fires only when that
                // call returns true.
                BookStore.getInstance().updateBookAllChapterCount(bookid, count);
                fireEvent(bookid, BookStatusChangeType.BSCT_ALL_CHAPTER_COUNT);
            }

            // 通知上层函数
            private void fireEvent(int bookid, BookStatusChangeType ctype)
            {
                OnUpdateQueueBookStatusChanged ch = UpdateQueue.getInstance().EventStatusChanged;
                // For this notification, the count and current arguments are always 0.
                if (null != ch) ch(bookid, ctype, 0, 0);
            }

            // 取得初始GetUpdateInfo实例
            private static GetUpdateInfo s_instance = new GetUpdateInfo();
        }

        // 管理所有要更新的书的队列
        public sealed class UpdateBooks
        {
            // 申明更新章节信息结构体
            private sealed class UpdateItem
            {
                public int bookid;
                public int updatedcount;
                public int needcount;

                /// <summary>
                /// needcount starts from the stored updatechaptercount. A value of 0 means the
                /// count is unknown, and tryUpdateBookFromQueue first asks the server for it.
                /// </summary>
                public UpdateItem(BookStore.BookView bv)
                {
                    bookid = bv.bookid;
                    updatedcount = 0;
                    needcount = bv.updatechaptercount;
                }

                /// <summary>
                /// With needcount 5, batches of 3 and then 2 chapters bring updatedcount to 5 and
                /// the item is done. With needcount 0 this is already true, but
                /// tryUpdateBookFromQueue tests for zero before it tests isDone.
                /// </summary>
                public bool isDone { get { return updatedcount >= needcount; } }
            }

            // 更新队列，头部为正在更新中的书
            private List<UpdateItem> m_updatequeue = new List<UpdateItem>();

            // Web函数对象
            private WebFunc m_webfunc = new WebFunc();

            // 构造函数
            private UpdateBooks()
            {
                // All three responses go to handlers that act only when the response's bookid
                // matches the head of the queue.
                m_webfunc.GetChapterCountResponse += OnWebFuncGetChapterCountResponse;
                m_webfunc.GetChapterListResponse += OnWebFuncGetChapterListResponse;
                m_webfunc.GetFirstChapterInfoResponse += OnWebFuncGetFirstChapterInfoResponse;
            }

            public static UpdateBooks getInstance()
            {
                return s_instance;
            }

            // 不管当前是否正在更新过程中，都在更新的时候重新取得本地所有书籍信息
            public bool updateBooks()
            {
                BookStore.outDebug("updatebooks.updateBooks start m_updatequeue.Count = {0}", m_updatequeue.Count);
                // Emptiness is captured before adding because a chain already running picks up new
                // items by itself. Calling tryUpdateBookFromQueue again would send a second
                // request for the same head.
                bool isfirstupdate = 0 == m_updatequeue.Count;

                // Registers the error handler before any request. OnWebFuncRequestError
                // unsubscribes itself when it fires.
                careWebFuncError();

                // 取得当前本地书籍信息
                var books = BookStore.getInstance().getBooks();
                foreach (var book in books)
                {
                    // 如果正在更新中，则不再重复更新
                    if (isUpdatingBook(book.bookid)) continue;

                    // Books already queued are skipped here and in updateBook, so neither method
                    // adds a bookid that is already in the queue.
                    m_updatequeue.Add(new UpdateItem(book));
                }

                // Starts the chain only from an empty queue. Otherwise the new items wait behind
                // the current head.
                if (isfirstupdate) tryUpdateBookFromQueue();

                BookStore.outDebug("updatebooks.updateBooks end m_updatequeue.Count = {0}", m_updatequeue.Count);
                return true;
            }

            // 更新单本书
            public bool updateBook(int bookid)
            {
                BookStore.outDebug("updatebooks.updateBook start bookid = {0} m_updatequeue.Count = {1}", bookid, m_updatequeue.Count);
                try
                {
                    // 如果正在更新中，则不再重复更新
                    if (isUpdatingBook(bookid)) return false;

                    careWebFuncError();

                    BookStore.BookView bv = BookStore.getInstance().getBook(bookid);
                    if (null == bv) return false;

                    bool isfirstupdate = 0 == m_updatequeue.Count;
                    m_updatequeue.Add(new UpdateItem(bv));
                    if (isfirstupdate) tryUpdateBookFromQueue();

                    return true;
                }
                finally
                {
                    // The finally block logs on every exit path, including both early returns.
                    BookStore.outDebug("updatebooks.updateBook end bookid = {0} m_updatequeue.Count = {1}", bookid, m_updatequeue.Count);
                }
            }

            // 获取更新队列中的元素
            private UpdateItem getUpdateItem(int bookid)
            {
                // Linear search by bookid that returns the first match, or null when the book is
                // not queued.
                foreach (var t in m_updatequeue)
                {
                    if (bookid == t.bookid) return t;
                }
                return null;
            }

            // 判断书籍是否正在更新
            public bool isUpdatingBook(int bookid)
            {
                foreach (var t in m_updatequeue)
                {
                    if (bookid == t.bookid) return true;
                }
                return false;
            }

            // 判断书籍是否正在更新中 - 如果存在于队列中，则停止
            public bool isUpdatingStopBook(int bookid)
            {
                foreach (var t in m_updatequeue)
                {
                    if (bookid == t.bookid)
                    {
                        // Removing inside the foreach works only because the method returns before
                        // the enumerator moves on. If the head is removed, the next item starts
                        // only when the removed book's pending response arrives and fails the head
                        // check.
                        m_updatequeue.Remove(t);
                        return true;
                    }
                }
                return false;
            }

            // 停止所有书的更新
            public void stopUpdateAll()
            {
                // Responses that arrive after the clear find an empty queue and are ignored by
                // every handler.
                m_updatequeue.Clear();
            }

            // 获取进度
            public int getQueueCount()
            {
                return m_updatequeue.Count;
            }

            // 停止更新指定的书籍
            public void stopUpdateBook(int bookid)
            {
                foreach (var t in m_updatequeue)
                {
                    if(bookid == t.bookid)
                    {
                        // The break leaves the loop before the enumerator moves on, so removing
                        // during the foreach does not throw. As with isUpdatingStopBook, removing
                        // the head leaves the next item waiting for the old book's response.
                        m_updatequeue.Remove(t);
                        break;
                    }
                }
            }

            // 通知上层函数
            private void fireEvent(int bookid, BookStatusChangeType ctype, int count, int current)
            {
                OnUpdateQueueBookStatusChanged ch = UpdateQueue.getInstance().EventStatusChanged;
                if (null != ch) ch(bookid, ctype, count, current);
            }

            private void fireEvent(int bookid, BookStatusChangeType ctype)
            {
                fireEvent(bookid, ctype, 0, 0);
            }

            // 通知上层函数，单本书已更新完毕
            private void onUpdateDone(int bookid, int code, int count)
            {
                // code is 0 (update_done_succeed) or 1 (update_done_nomore) and travels in the
                // event's count slot. The number of chapters received travels in the current slot.
                fireEvent(bookid, BookStatusChangeType.BSCT_UPDATE_DONE, code, count);
            }

            // 尝试更新下一本书
            private void tryUpdateBookFromQueue()
            {
                // 如果更新队列为空，则表示此时应结束更新
                if (0 == m_updatequeue.Count)
                {
                    // An empty queue ends the chain. Nothing more is requested until updateBooks
                    // or updateBook starts it again.
                    BookStore.outDebug("updatebooks.tryUpdateBookFromQueue 0 == m_updatequeue.Count", new object[0]);
                    return;
                }

                // 头部数据为正在更新中的数据
                var task = m_updatequeue[0];

                // 尝试获取这本书的信息
                BookStore.BookView bv = BookStore.getInstance().getBook(task.bookid);
                // A book deleted from the store after being queued is dropped without a done
                // event, and the next book is tried. This recursion runs once for each missing
                // book in a row.
                if (null == bv)
                {
                    BookStore.outDebug("updatebooks.tryUpdateBookFromQueue null == bv bookid = {0}", task.bookid);
                    // 摘除头部
                    m_updatequeue.RemoveAt(0);

                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // With the count unknown, the server is asked first.
                // OnWebFuncGetChapterCountResponse sets needcount and continues from there.
                if (0 == task.needcount)
                {
                    // 需要获取章节数
                    m_webfunc.getBookChapterCount(bv.bookid);
                    return;
                }

                // A head that already has all the chapters it needs is reported with code 0 and
                // removed without any request.
                if (task.isDone)
                {
                    BookStore.outDebug("updatebooks.tryUpdateBookFromQueue task.isDone bookid = {0}", task.bookid);

                    onUpdateDone(task.bookid, 0, task.updatedcount);

                    // 摘除头部
                    m_updatequeue.RemoveAt(0);

                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // A lastchapterid of 0 means there is no stored chapter to continue from, so the
                // first chapter is requested. Otherwise the list after that ID is fetched.
                if (0 == bv.lastchapterid)
                {
                    // 如果这本书的所有章节为空，则获取这本书的第一个章节
                    m_webfunc.getBookFirstChapterInfo(bv.bookid);
                }
                else
                {
                    // 从此本地最新章节往后更新章节目录
                    m_webfunc.getBookChapterList(bv.bookid, bv.lastchapterid);
                }
            }

            // Web函数收到章节列表信息。此时，应该将目录列表写入本地BookStore数据库，并触发继续更新本书章节列表过程
            private void OnWebFuncGetChapterListResponse(int bookid, List<WebFunc.ChapterModel> chaptermodels)
            {
                // 取得正在更新中的书本结构体
                if (0 == m_updatequeue.Count)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterListResponse 0 == m_updatequeue.Count bookid = {0}", bookid);
                    return;
                }

                var task = m_updatequeue[0];
                // A response for a book that is no longer the head, for example one that was
                // stopped, is dropped. The chain then restarts for the real head.
                if (bookid != task.bookid)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterListResponse bookid != task.bookid bookid = {0} task.bookid={1}", bookid, task.bookid);
                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // A null list counts as no more chapters: the book is marked so, reported with
                // code 1 and 0 chapters, and the chain moves on. A non-null list goes to
                // setBookChapters, and the chain resumes only when BookStore calls
                // onBookStoreSetBookChaptersDone.
                if (null == chaptermodels)
                {
                    // 当请求不到数据时，将此书视为结束
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterListResponse null == chaptermodels bookid = {0}", bookid);

                    // 置为无新章节
                    BookStore.getInstance().bookNoMoreChapter(bookid);
                    // 摘除头部
                    m_updatequeue.RemoveAt(0);

                    // 激发完成事件
                    onUpdateDone(bookid, 1, 0);
                    // 更新下一本
                    tryUpdateBookFromQueue();
                    return;
                }

                // 将数据写入本书，内部会调用正在更新中的管理函数实现继续调用尝试函数
                BookStore.getInstance().setBookChapters(bookid, chaptermodels);
            }

            // Web函数收到用于书的第一个章节的信息。此时，应将这一个章节信息写入到BookStore中
            private void OnWebFuncGetFirstChapterInfoResponse(int bookid, WebFunc.ChapterModel chaptermodel)
            {
                // 取得正在更新中的书本结构体
                if (0 == m_updatequeue.Count)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetFirstChapterInfoResponse 0 == m_updatequeue.Count bookid = {0}", bookid);
                    return;
                }

                var task = m_updatequeue[0];
                if (bookid != task.bookid)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetFirstChapterInfoResponse bookid != task.bookid bookid = {0} task.bookid={1}", bookid, task.bookid);
                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // Treated like a null chapter list, except that bookNoMoreChapter is not called.
                if (null == chaptermodel)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetFirstChapterInfoResponse null == chaptermodel bookid = {0}", bookid);
                    // 摘除头部
                    m_updatequeue.RemoveAt(0);
                    // 激发完成事件
                    onUpdateDone(bookid, 1, 0);
                    // 刷新下一本
                    tryUpdateBookFromQueue();
                    return;
                }

                // 尝试获取这本书的信息
                BookStore.BookView bv = BookStore.getInstance().getBook(task.bookid);
                // After setBookFirstChapter, nothing in this method advances the queue. Continuing
                // is left to the store's callback.
                if (null == bv)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetFirstChapterInfoResponse null == bv bookid = {0}", bookid);
                    // 摘除头部
                    m_updatequeue.RemoveAt(0);
                    // 继续更新下以本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // 将数据写入本书
                BookStore.getInstance().setBookFirstChapter(bookid, chaptermodel);
            }

            // BookStore对书本章节更新完成后的激发函数
            public void onBookStoreSetBookChaptersDone(int bookid, int count)
            {
                // 取得正在更新中的书本结构体
                if (0 == m_updatequeue.Count)
                {
                    BookStore.outDebug("updatebooks.onBookStoreSetBookChaptersDone 0 == m_updatequeue.Count bookid = {0}", bookid);
                    return;
                }

                var task = m_updatequeue[0];
                if (bookid != task.bookid)
                {
                    // 如果激发这个函数的不是当前正在更新的书，则按照规则继续更新下一本
                    BookStore.outDebug("updatebooks.onBookStoreSetBookChaptersDone bookid != task.bookid bookid = {0} task.bookid={1}", bookid, task.bookid);
                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                BookStore.BookView bv = BookStore.getInstance().getBook(task.bookid);
                // A book missing from the store is dropped without a done event.
                if (null == bv)
                {
                    // 如果找不到这本书，则继续摘除，并继续更新下一本。
                    BookStore.outDebug("updatebooks.onBookStoreSetBookChaptersDone null == nv bookid = {0}", bookid);
                    m_updatequeue.RemoveAt(0);
                    tryUpdateBookFromQueue();
                    return;
                }

                // 此时，已获得所需的类容，激发事件
                task.updatedcount += count;
                // count is added before the progress event is raised. With needcount 10 and
                // batches of 6 and 4, the RUNNING events carry (10, 6) and then (10, 10), followed
                // by done with code 0 and 10.
                fireEvent(bookid, BookStatusChangeType.BSCT_UPDATE_RUNNING, task.needcount, task.updatedcount);

                // A book that is not yet done stays at the head. tryUpdateBookFromQueue then
                // requests the next batch from its current lastchapterid.
                if (task.isDone)
                {
                    BookStore.outDebug("updatebooks.onBookStoreSetBookChaptersDone task.isDone bookid = {0}", bookid);
                    // 这本书已更新完成，摘除头部
                    m_updatequeue.RemoveAt(0);

                    // 激发完成事件
                    onUpdateDone(bookid, 0, task.updatedcount);
                }

                // 继续更新下一本书
                tryUpdateBookFromQueue();
            }

            // Web函数收到书的章节数回调。此时，应将书的章节总数更新本地BookStore数据库，并摘除当前的书更新信息，继续更新下一本书
            private void OnWebFuncGetChapterCountResponse(int bookid, int count)
            {
                // 取得正在更新中的书本结构体
                if (0 == m_updatequeue.Count)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterCountResponse 0 == m_updatequeue.Count bookid = {0}", bookid);
                    return;
                }

                var task = m_updatequeue[0];
                if (bookid != task.bookid)
                {
                    // This log text names the chapter-list handler although it comes from the
                    // count handler.
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterListResponse bookid != task.bookid bookid = {0} task.bookid={1}", bookid, task.bookid);
                    // 继续更新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // 写入数据库在此处写：当在一次更新书架的过程中，文章的目录发生变化时，这个判断完全可以移到下面的if判断内部，降低写db的次数
                // 但事实情况是，当网站的数据发生变化时，基本上在获取章节列表的时候，一定会发现章节列表和本地数据不一致，大部分情况下章节数会有变化。
                // 所以下面的分支的执行概率是很高的，所以这两个判断的前后位置是可以互换的。将来如果搜索书或者加载更多的话，在搜索页面或者更多页面同样会用到这个函数
                // 为了不影响速度，在此刻判断是否章节数发生变化
                if (BookStore.getInstance().updateBookAllChapterCount(bookid, count))
                    fireEvent(bookid, BookStatusChangeType.BSCT_ALL_CHAPTER_COUNT);

                // The book is read after the count write, so updatechaptercount is whatever the
                // store holds once that write is done.
                BookStore.BookView bookview = BookStore.getInstance().getBook(bookid);
                if (null == bookview)
                {
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterCountResponse null == bookview bookid = {0}", bookid);
                    m_updatequeue.RemoveAt(0);
                    tryUpdateBookFromQueue();
                    return;
                }

                // Nothing pending means the book is finished with code 1 and 0 chapters, and the
                // chain goes on to the next book.
                if (0 == bookview.updatechaptercount)
                {
                    // 没有任何更新，就将当前处理中的书摘除
                    BookStore.outDebug("updatebooks.OnWebFuncGetChapterCountResponse 0 == bookview.updatechaptercount bookid = {0}", bookid);
                    m_updatequeue.RemoveAt(0);

                    // 激发一个完成事件
                    onUpdateDone(bookid, 1, 0);
                    // 尝试跟新下一本书
                    tryUpdateBookFromQueue();
                    return;
                }

                // 至此，已知书籍总章节数，和最新的章节ID，设置下队列信息，方便后面的对比
                task.needcount = bookview.updatechaptercount;

                // Uses the same first-chapter or chapter-list choice as tryUpdateBookFromQueue,
                // now that needcount is known.
                if (0 == bookview.lastchapterid)
                {
                    // 这本书极有可能什么都没了，包括章节信息。此时应该尝试获取第一章
                    m_webfunc.getBookFirstChapterInfo(bookid);
                }
                else
                {
                    // 从此本地最新章节往后更新章节目录
                    m_webfunc.getBookChapterList(bookid, bookview.lastchapterid);
                }
            }

            // 处理Web函数的异常事件
            private void careWebFuncError()
            {
                // Called on each entry to updateBooks and updateBook, before any request that the
                // handler must cover.
                m_webfunc.addEventError(OnWebFuncRequestError);
            }

            // Web函数返回异常响应
            private void OnWebFuncRequestError(WebFuncErrorCodes errcode)
            {
                // Unsubscribes, drops every queued book, and then raises EventWebFuncError. The
                // next updateBooks or updateBook call registers the handler again.
                m_webfunc.EventError -= OnWebFuncRequestError;
                m_updatequeue.Clear();
                UpdateQueue.getInstance().triggleWebFuncError(errcode);
            }

            // 取得初始UpdateBooks实例
            private static UpdateBooks s_instance = new UpdateBooks();
        }

        // 更新完成回执成功码
        public const int update_done_succeed = 0;

        // 更新完成回执码：此书不唯一，但也没有版本，操作正常结束
        public const int update_done_nomore = 1;

        // 取得新章节时上层监听函数
        public event OnUpdateQueueBookStatusChanged EventStatusChanged;

        // Web函数发生错误
        public event OnUpdateQueueWebFuncError EventWebFuncError;

        // 触发Web函数错误消息
        private void triggleWebFuncError(WebFuncErrorCodes errcode)
        {
            // Raised only when a listener is attached. Otherwise the error is dropped after the
            // queue is cleared.
            if (null != EventWebFuncError) EventWebFuncError(errcode);
        }
    }
}
