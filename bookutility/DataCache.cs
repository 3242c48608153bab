/*
 * Caches book records fetched through WebFunc and shows a dimming progress overlay while requests
 * run. DataCache is a single eagerly created instance whose constructor subscribes to WebFunc's
 * response events. Its public request methods reset the matching cache, register an error handler
 * through careWebFuncError, then start a WebFunc request. Responses merge BookModel records into
 * dictionaries keyed by book id and raise Event_BookInfoUpdate once per book. PopProgress
 * subscribes to DataCache's EventWebFuncError in Show and unsubscribes in Close, so a web error
 * reported while the overlay is up closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;


namespace bookutility
{
    // Popup进度条
    public class PopProgress : Grid
    {
        /// <summary>
        /// Non-null exactly while the overlay is attached to a grid; IsShow, Update and Close all
        /// decide by it.
        /// </summary>
        protected Grid m_parent = null;
        protected object m_parentContent = null;
        protected StackPanel m_content = new StackPanel();
        TextBlock m_msg = new TextBlock();
        ProgressBar m_bar = new ProgressBar();
        /// <summary>
        /// An empty Storyboard used only as a timer: its Duration is set to the timeout, and
        /// Completed runs OnTimeout, which closes the overlay.
        /// </summary>
        Storyboard m_story = new Storyboard();

        public PopProgress()
        {
            // Hooked once here, so every timed Begin in Show or Update ends in Close.
            m_story.Completed += OnTimeout;

            // Starts collapsed at a fixed 480 by 800 size; Show and Update make it visible.
            this.Visibility = Visibility.Collapsed;
            this.Height = 800;
            this.Width = 480;
            // An alpha of 200 out of 255 leaves the overlay mostly opaque over the parent grid's
            // other content.
            this.Background = new SolidColorBrush(Color.FromArgb(200, 15, 15, 15));

            m_content.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_content.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            m_content.Orientation = Orientation.Vertical;
            m_content.Height = 50;
            this.Children.Add(m_content);

            m_bar.Width = 480;
            m_bar.Foreground = new SolidColorBrush(Colors.Green);
            m_bar.Height = 15;
            // The bar only says that work is under way; it is hidden whenever a timeout is given.
            m_bar.IsIndeterminate = true;
            m_content.Children.Add(m_bar);

            m_msg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_content.Children.Add(m_msg);
        }

        /// <summary>
        /// Attached only between Show and Close; the error code is ignored and any reported error
        /// dismisses the overlay.
        /// </summary>
        public void OnEventWebFuncError(WebFuncErrorCodes errcode)
        {
            Close();
        }

        public bool IsShow()
        {
            return null != m_parent;
        }

        protected void OnTimeout(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Changes the message of an overlay that is already shown and does nothing otherwise. With
        /// timeout above 0 (4 seconds by default) the bar hides, the text turns red and the timer
        /// restarts, so Update("x") closes the overlay after 4 seconds. With 0 or less any pending
        /// timer stops and the green bar returns, so the overlay stays until Close.
        /// </summary>
        public void Update(string msg, int timeout = 4)
        {
            if (null == m_parent) return;
            if (timeout > 0)
            {
                m_bar.Visibility = System.Windows.Visibility.Collapsed;
                m_msg.Foreground = new SolidColorBrush(Colors.Red);
                // TimeSpan(days, hours, minutes, seconds), so the timeout counts whole seconds.
                m_story.Duration = new TimeSpan(0, 0, 0, timeout);
                m_story.Begin();
            }
            else
            {
                m_story.Stop();
                m_bar.Visibility = System.Windows.Visibility.Visible;
                m_msg.Foreground = new SolidColorBrush(Colors.Green);
            }
            m_msg.Text = msg;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes any earlier showing first, so the error handler is not added twice and the grid
        /// never gets this element twice. Unlike Update, the default timeout here is 0, which keeps
        /// the overlay up until Close or an error.
        /// </summary>
        public void Show(Grid parent, string msg = "正在加载...", int timeout = 0)
        {
            if (null != m_parent) Close();
            if (timeout > 0)
            {
                m_bar.Visibility = System.Windows.Visibility.Collapsed;
                m_msg.Foreground = new SolidColorBrush(Colors.Red);
                m_story.Duration = new TimeSpan(0, 0, 0, timeout);
                m_story.Begin();
            }
            else
            {
                m_bar.Visibility = System.Windows.Visibility.Visible;
                m_msg.Foreground = new SolidColorBrush(Colors.Green);
            }
            // Matched by the removal in Close; a new delegate built from the same target and
            // method compares equal, so the removal finds this one.
            DataCache.getInstance().EventWebFuncError += new DataCache.OnDataCacheWebFuncError(this.OnEventWebFuncError);
            m_parent = parent;
            // A Grid draws later children on top, so the overlay covers the parent's existing
            // content.
            m_parent.Children.Add(this);
            m_msg.Text = msg;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns at once when not shown, so a timeout or error arriving after a manual Close does
        /// nothing.
        /// </summary>
        public void Close()
        {
            if (null == m_parent) return;
            // Stopping the timer here keeps an old timeout from firing later and closing a new
            // Show of the same instance.
            m_story.Stop();
            m_parent.Children.Remove(this);
            DataCache.getInstance().EventWebFuncError -= new DataCache.OnDataCacheWebFuncError(this.OnEventWebFuncError);
            m_parent = null;
            m_parentContent = null;
        }
    }


    // DateCache : 缓存来自web的数据，负责向web进行查询等操作。
    public sealed class DataCache
    {
        // 排行榜目录长度
        public const int RANK_ALL_COUNT = 11;
        // 新书
        public const int RANK_HOT_NEW = -1;
        // 总排行榜
        public const int RANK_HOT_ALL = 0;
        // 玄幻奇幻
        public const int RANK_HOT_XUANHUANQIHUAN = 1;
        // 武侠仙侠
        public const int RANK_HOT_WUXIAXIANXIA = 3;
        // 历史军事
        public const int RANK_HOT_LISHIJUNSHI = 6;
        // 都市娱乐
        public const int RANK_HOT_DUSHIYULE = 9;
        // 竞技同人
        public const int RANK_HOT_JINGJITONGREN = 21;
        // 科幻游戏
        public const int RANK_HOT_KEHUANYOUXI = 15;
        // 悬疑灵异
        public const int RANK_HOT_XUANYILINGYI = 18;
        // 唯美言情
        public const int RANK_HOT_WEIMEIYANQING = 31;
        // 评论文集
        public const int RANK_HOT_PINGLUNWENJI = 24;

        /// <summary>
        /// Built when the type is first used; getInstance always returns this object, and the
        /// private constructor runs only once.
        /// </summary>
        private static DataCache s_instance = new DataCache();
        /// <summary>
        /// Every request goes through this WebFunc; the constructor wires its four response events
        /// to this cache.
        /// </summary>
        private WebFunc m_webfunc = new WebFunc();

        /// <summary>
        /// Placeholder cover images, loaded once in the constructor from relative resource paths.
        /// </summary>
        public BitmapImage DownloadingBitmap = null;
        public BitmapImage NoneBitmap = null;

        static public DataCache getInstance()
        {
            return s_instance;
        }

        // 排行榜分类信息
        public class RankHotNames
        {
            public int categoryid;
            public string categoryname;
            public string iconpath;

            public RankHotNames(int id, string name, string iconpath)
            {
                categoryid = id;
                categoryname = name;
                this.iconpath = iconpath;
            }
        }

        /// <summary>
        /// The 11 entries match RANK_ALL_COUNT; ids are the RANK_HOT_* values, listed in display
        /// order rather than numeric order.
        /// </summary>
        static public RankHotNames[] rankhotnames = new RankHotNames[] {
		    new RankHotNames(RANK_HOT_NEW, "新书", "Images/type/新书榜.png"),
		    new RankHotNames(RANK_HOT_ALL, "总排行", "Images/type/总排行.png"),
		    new RankHotNames(RANK_HOT_XUANHUANQIHUAN, "奇幻玄幻", "Images/type/奇幻玄幻.png"),
		    new RankHotNames(RANK_HOT_WUXIAXIANXIA, "武侠仙侠", "Images/type/武侠仙侠.png"),
		    new RankHotNames(RANK_HOT_LISHIJUNSHI, "历史军事", "Images/type/历史军事.png"),
		    new RankHotNames(RANK_HOT_DUSHIYULE, "都市娱乐", "Images/type/都市娱乐.png"),
		    new RankHotNames(RANK_HOT_JINGJITONGREN, "竞技同人", "Images/type/竞技同人.png"),
		    new RankHotNames(RANK_HOT_KEHUANYOUXI, "科幻游戏", "Images/type/科幻游戏.png"),
		    new RankHotNames(RANK_HOT_XUANYILINGYI, "悬疑灵异", "Images/type/悬疑灵异.png"),
		    new RankHotNames(RANK_HOT_WEIMEIYANQING, "唯美言情", "Images/type/唯美言情.png"),
		    new RankHotNames(RANK_HOT_PINGLUNWENJI, "评论文集", "Images/type/评论文集.png")
	    };

        // 书籍信息
        public sealed class BookInfo
        {
            WebFunc.BookModel bookmodel;
            Byte[] coverdata = null;
            ImageSource coverImage = null;

            public BookInfo(WebFunc.BookModel bm) { bookmodel = bm; }
            public int BookID { get { return bookmodel.bookId; } }
            public WebFunc.BookModel getBookModel() { return bookmodel; }
            /// <summary>
            /// The generic overload replaces non-string fields outright; for string fields overload
            /// resolution picks the string version below.
            /// </summary>
            static T updateAttribute<T>(T ov, T nv) { return nv; }
            /// <summary>
            /// Keeps the old text when the new one is empty: old "abc" with new "" stays "abc".
            /// </summary>
            static string updateAttribute(string ov, string nv) { return (nv.Length > 0) ? nv : ov; }

            /// <summary>
            /// Merges a newer record field by field, so a record with empty strings does not erase
            /// text already cached, while fields of other types take the new value.
            /// </summary>
            public void updateBookModel(WebFunc.BookModel bm)
            {
                this.bookmodel.authorId = updateAttribute(this.bookmodel.authorId, bm.authorId);
                this.bookmodel.authorName = updateAttribute(this.bookmodel.authorName, bm.authorName);
                this.bookmodel.authorization = updateAttribute(this.bookmodel.authorization, bm.authorization);
                this.bookmodel.bookId = updateAttribute(this.bookmodel.bookId, bm.bookId);
                this.bookmodel.bookName = updateAttribute(this.bookmodel.bookName, bm.bookName);
                this.bookmodel.categoryId = updateAttribute(this.bookmodel.categoryId, bm.categoryId);
                this.bookmodel.categoryName = updateAttribute(this.bookmodel.categoryName, bm.categoryName);
                this.bookmodel.coverUrl = updateAttribute(this.bookmodel.coverUrl, bm.coverUrl);
                this.bookmodel.createTime = updateAttribute(this.bookmodel.createTime, bm.createTime);
                this.bookmodel.description = updateAttribute(this.bookmodel.description, bm.description);
                this.bookmodel.level = updateAttribute(this.bookmodel.level, bm.level);
                this.bookmodel.parentCategoryId = updateAttribute(this.bookmodel.parentCategoryId, bm.parentCategoryId);
                this.bookmodel.parentCategoryName = updateAttribute(this.bookmodel.parentCategoryName, bm.parentCategoryName);
                this.bookmodel.serialStatus = updateAttribute(this.bookmodel.serialStatus, bm.serialStatus);
                this.bookmodel.status = updateAttribute(this.bookmodel.status, bm.status);
                this.bookmodel.totalClick = updateAttribute(this.bookmodel.totalClick, bm.totalClick);
                this.bookmodel.totalFavorite = updateAttribute(this.bookmodel.totalFavorite, bm.totalFavorite);
                this.bookmodel.totalRecommend = updateAttribute(this.bookmodel.totalRecommend, bm.totalRecommend);
                this.bookmodel.totalReject = updateAttribute(this.bookmodel.totalReject, bm.totalReject);
                this.bookmodel.totalWord = updateAttribute(this.bookmodel.totalWord, bm.totalWord);
                this.bookmodel.updateChapterId = updateAttribute(this.bookmodel.updateChapterId, bm.updateChapterId);
                this.bookmodel.updateChapterName = updateAttribute(this.bookmodel.updateChapterName, bm.updateChapterName);
                this.bookmodel.updateTime = updateAttribute(this.bookmodel.updateTime, bm.updateTime);
            }

            /// <summary>
            /// True once either a decoded image or non-empty raw bytes exist.
            /// </summary>
            public bool HasCoverData { get { return coverImage != null || (coverdata != null && coverdata.Length > 0); } }

            /// <summary>
            /// A null stream clears the bytes. Otherwise the whole stream is read with one Read
            /// call sized from Length; a shorter read drops the data instead of keeping a partial
            /// cover.
            /// </summary>
            public void setCover(Stream stream)
            {
                if (null == stream)
                {
                    coverdata = null;
                }
                else
                {
                    int length = (int)stream.Length;
                    coverdata = new Byte[length];
                    int haveloaded = stream.Read(coverdata, 0, length);
                    if (length != haveloaded) coverdata = null;
                }
            }

            public Byte[] getCoverData()
            {
                return coverdata;
            }

            /// <summary>
            /// Decodes the bytes on first call and caches the result, so later calls return the
            /// same ImageSource; returns null when there are no bytes.
            /// </summary>
            public ImageSource getCoverImage()
            {
                if (null != coverImage) return coverImage;
                if (null == coverdata || 0 >= coverdata.Length) return null;
                coverImage = BookStore.StreamToBitmapImage(new MemoryStream(coverdata));
                return coverImage;
            }
        }

        // 搜索结果
        int SearchResultCount = 0;
        /// <summary>
        /// -1 means no response has arrived since the last reset; search responses set it from the
        /// page model and rank responses set it to 1.
        /// </summary>
        int TotalPageCount = -1;
        /// <summary>
        /// Empty until doSearchNew runs; doSearchNext does nothing while it is empty.
        /// </summary>
        string m_searchkeyword = "";
        /// <summary>
        /// Holds search and book-info results keyed by book id.
        /// </summary>
        Dictionary<int, BookInfo> m_searchresult = new Dictionary<int, BookInfo>();

        // 排行榜结果
        int m_lastRankHotCategoryID = -1;
        /// <summary>
        /// Rank results keyed by book id for lookup, while m_rankhotsort keeps them in arrival
        /// order.
        /// </summary>
        Dictionary<int, BookInfo> m_rankhotresult = new Dictionary<int, BookInfo>();
        ICollection<BookInfo> m_rankhotsort = new List<BookInfo>();

        /// <summary>
        /// Private so s_instance stays the only instance; responses reach it through the events
        /// wired here.
        /// </summary>
        DataCache()
        {
            DownloadingBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/cover_downloading.png", UriKind.Relative));
            NoneBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/cover_none.png", UriKind.Relative));

            m_webfunc.SearchDownCoverResponse += new OnWebFuncSearchDownCoverResponse(this.OnWebFuncSearchDownCoverResponse);
            m_webfunc.SearchResponse += new OnWebFuncSearchResponse(this.OnWebFuncSearchResponse);
            m_webfunc.GetBookInfoResponse += new OnWebFuncGetBookInfoResponse(this.OnWebFuncGetBookInfoResponse);
            m_webfunc.GetRankHotResponse += new OnWebFuncGetRankHotResponse(this.OnWebFuncGetRankHotResponse);
        }

        // 查找XAML树中的控件
        public T FindChildOfType<T>(DependencyObject root) where T : class
        {
            // Breadth-first search that starts from root's children, so root itself is never
            // tested. Within one node children are scanned from last to first, so the shallowest
            // match with the highest index wins; null when nothing matches.
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }

                    queue.Enqueue(child);
                }
            }

            return null;
        }

        // 查找VisualState 
        public VisualStateGroup FindVisualState(FrameworkElement element, string name)
        {
            // Returns the first group with the given name, or null for a null element or no match.
            if (element == null) return null;
            IList groups = VisualStateManager.GetVisualStateGroups(element);
            foreach (VisualStateGroup group in groups)
                if (group.Name == name)
                    return group;
            return null;
        }

        // 当书籍的数据改变的时候告知侦听器
        public enum UpdateType
        {
            /// <summary>
            /// The int passed with each update is the book id for UT_SEARCH, UT_GETINFO and
            /// UT_DOWNCOVER (-1 for an empty search page) and the category for UT_RANKINFO.
            /// </summary>
            UT_SEARCH, UT_GETINFO, UT_DOWNCOVER, UT_RANKINFO
        };

        public delegate void OnDataCacheBookInfoUpdate(BookInfo info, UpdateType ut, int param); // BookID为某本书更新或param取决于UpdateType
        public delegate void OnDataCacheWebFuncError(WebFuncErrorCodes errcode);

        public event OnDataCacheBookInfoUpdate Event_BookInfoUpdate;
        private void fireBookInfoUpdate(BookInfo info, UpdateType ut, int param)
        {
            // The event is null when nothing is subscribed.
            if (null != Event_BookInfoUpdate) Event_BookInfoUpdate(info, ut, param);
        }

        /// <summary>
        /// Search results are checked before rank results. Because both add paths look here first,
        /// one BookInfo object can sit in both dictionaries.
        /// </summary>
        public BookInfo getBookInfo(int bookid)
        {
            BookInfo info = null;
            if (m_searchresult.TryGetValue(bookid, out info)) return info;
            if (m_rankhotresult.TryGetValue(bookid, out info)) return info;
            return null;
        }

        // 关于封面
        private void OnWebFuncSearchDownCoverResponse(int bookid, Stream result)
        {
            BookInfo info = getBookInfo(bookid);
            if (null == info) return;
            info.setCover(result);
            fireBookInfoUpdate(info, UpdateType.UT_DOWNCOVER, info.BookID);
        }

        /// <summary>
        /// Only works for cached books and uses their stored cover URL.
        /// </summary>
        public void downloadCover(int bookid)
        {
            BookInfo info = getBookInfo(bookid);
            if (null == info) return;
            m_webfunc.downCoverStart(bookid, info.getBookModel().coverUrl);
        }

        /// <summary>
        /// Needs no cache entry, but the response is dropped unless the book is cached by the time
        /// it arrives.
        /// </summary>
        public void downloadCover(int bookid, string coverurl)
        {
            m_webfunc.downCoverStart(bookid, coverurl);
        }

        // 关于查找
        private BookInfo addBookInfoSearchResult(WebFunc.BookModel bookmodel)
        {
            // A book already known from a rank list is merged, and that same object is stored
            // here; the indexer is used because Add would throw on an existing key.
            BookInfo info = getBookInfo(bookmodel.bookId);
            if (null == info)
            {
                info = new BookInfo(bookmodel);
                m_searchresult.Add(bookmodel.bookId, info);
            }
            else
            {
                info.updateBookModel(bookmodel);
                m_searchresult[bookmodel.bookId] = info;
            }
            return info;
        }

        /// <summary>
        /// An empty page is raised with null info and -1 and leaves the counters unchanged.
        /// Otherwise the page count is replaced and the result count accumulates, so two pages of
        /// 20 give 40.
        /// </summary>
        private void OnWebFuncSearchResponse(WebFunc.PageModel<WebFunc.BookModel> values, int pageNum)
        {
            if (0 == values.pageList.Count)
            {
                fireBookInfoUpdate(null, UpdateType.UT_SEARCH, -1);
                return;
            }
            TotalPageCount = values.pageCount;
            SearchResultCount += values.pageList.Count;
            foreach (WebFunc.BookModel bookmodel in values.pageList)
            {
                BookInfo info = addBookInfoSearchResult(bookmodel);
                fireBookInfoUpdate(info, UpdateType.UT_SEARCH, bookmodel.bookId);
            }
        }

        public int getSearchResultCount { get { return SearchResultCount; } }
        public int getTotalPageCount { get { return TotalPageCount; } }

        /// <summary>
        /// An empty keyword is ignored. Counters and the search cache are cleared before the
        /// request so results of an old keyword do not mix in; rank results are left as they are.
        /// </summary>
        public void doSearchNew(string keyword)
        {
            if (!(keyword.Length > 0)) return;
            TotalPageCount = -1;
            SearchResultCount = 0;
            m_searchkeyword = keyword;
            m_searchresult.Clear();
            // The handler is registered before the request starts, so an error from this request
            // reaches EventWebFuncError.
            careWebFuncError();
            m_webfunc.searchStart(m_searchkeyword);
        }

        public void doSearchNext()
        {
            if (!(m_searchkeyword.Length > 0)) return;
            careWebFuncError();
            m_webfunc.searcNext(m_searchkeyword);
        }

        /// <summary>
        /// Compares WebFunc's page counter with the last known page count; rank responses share
        /// TotalPageCount and set it to 1.
        /// </summary>
        public bool isSearchOver()
        {
            return m_webfunc.getSearchPageNum() >= TotalPageCount;
        }

        // 搜索小说(取得小说详情)
        private void OnWebFuncGetBookInfoResponse(WebFunc.BookModel bookmodel)
        {
            // A null record is ignored; otherwise it goes into the search cache, so getBookInfo
            // and downloadCover can find it.
            if (null == bookmodel) return;
            fireBookInfoUpdate(addBookInfoSearchResult(bookmodel), UpdateType.UT_GETINFO, bookmodel.bookId);
        }

        public void doGetBookInfo(int bookid)
        {
            careWebFuncError();
            m_webfunc.getBookInfo(bookid);
        }

        public void doGetBookInfo(string bookname)
        {
            careWebFuncError();
            m_webfunc.getBookInfoByName(bookname);
        }

        // 排行榜
        private void OnWebFuncGetRankHotResponse(ICollection<WebFunc.BookModel> values, int category)
        {
            // Rank lists arrive in one batch, hence one page. The counters are shared with search,
            // so after a rank request getSearchResultCount reports the rank count.
            TotalPageCount = 1;
            SearchResultCount += values.Count;
            foreach (WebFunc.BookModel bookmodel in values)
            {
                // May find an entry from the search cache; that object is then updated and also
                // stored under the rank key.
                BookInfo info = getBookInfo(bookmodel.bookId);
                if (null == info)
                {
                    info = new BookInfo(bookmodel);
                    m_rankhotresult.Add(bookmodel.bookId, info);
                }
                else
                {
                    info.updateBookModel(bookmodel);
                    m_rankhotresult[bookmodel.bookId] = info;
                }
                // Every record is appended, including a book that appears twice in one response.
                m_rankhotsort.Add(info);
                fireBookInfoUpdate(info, UpdateType.UT_RANKINFO, category);
            }
        }

        public int getCacheRankHotCategpryID() { return m_lastRankHotCategoryID; }
        /// <summary>
        /// Returns the live list, which the next rank request clears.
        /// </summary>
        public ICollection<BookInfo> getCacheRankHotResult() { return m_rankhotsort; }

        /// <summary>
        /// Clears the rank caches and shared counters and records category RANK_HOT_ALL (0) before
        /// asking WebFunc.
        /// </summary>
        public void getRankHotAll()
        {
            TotalPageCount = -1;
            SearchResultCount = 0;
            m_rankhotresult.Clear();
            m_rankhotsort.Clear();
            m_lastRankHotCategoryID = RANK_HOT_ALL;
            careWebFuncError();
            m_webfunc.getRankHotAll();
        }

        /// <summary>
        /// Same reset as getRankHotAll, but records the given category and passes it to WebFunc.
        /// </summary>
        public void getRankHot(int categoryid)
        {
            TotalPageCount = -1;
            SearchResultCount = 0;
            m_rankhotresult.Clear();
            m_rankhotsort.Clear();
            m_lastRankHotCategoryID = categoryid;
            careWebFuncError();
            m_webfunc.getRankHot(categoryid);
        }

        /// <summary>
        /// Same reset, recording RANK_HOT_NEW (-1) as the cached category.
        /// </summary>
        public void getRankNew()
        {
            TotalPageCount = -1;
            SearchResultCount = 0;
            m_rankhotsort.Clear();
            m_rankhotresult.Clear();
            m_lastRankHotCategoryID = RANK_HOT_NEW;
            careWebFuncError();
            m_webfunc.getRankNew();
        }

        // 注册查看错误
        public event OnDataCacheWebFuncError EventWebFuncError;

        /// <summary>
        /// Each request method calls this before starting its request, so an error from that
        /// request is forwarded to EventWebFuncError.
        /// </summary>
        private void careWebFuncError()
        {
            m_webfunc.addEventError(new OnWebFuncRequestError(this.OnWebFuncRequestError));
        }

        private void OnWebFuncRequestError(WebFuncErrorCodes errcode)
        {
            // Removes this handler from WebFunc's EventError before forwarding; the next request
            // method registers it again through careWebFuncError.
            m_webfunc.EventError -= new OnWebFuncRequestError(this.OnWebFuncRequestError);
            if (null != EventWebFuncError) EventWebFuncError(errcode);
        }

    }

}
