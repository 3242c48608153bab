/*
 * Client for the novel site's JSON interface. Each public query method builds a relative query;
 * request prepends ServerUrl, get performs the HTTP GET on one shared HttpClient, and the body is
 * read as Result<T>. A zero code passes data to the matching event, posted on the UI dispatcher,
 * while a nonzero code, an unsuccessful status, a network exception or unreadable JSON goes to
 * fireError and EventError instead. Cover downloads skip the Result wrapper and hand the raw bytes
 * over as a MemoryStream. The search page number is per-instance state shared by searchStart and
 * searcNext.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static bookutility.WebFunc;

namespace bookutility
{
	/// <summary>
	/// Handler shape for book status changes; ctype tells which of count and current is meaningful.
	/// </summary>
	public delegate void OnUpdateQueueBookStatusChanged(int bookid, BookStatusChangeType ctype, int count, int current);
	public delegate void OnUpdateQueueWebFuncError(WebFuncErrorCodes errcode);

	public delegate void OnWebFuncGetBookInfoResponse(BookModel bookmodel);
	public delegate void OnWebFuncRequestError(WebFuncErrorCodes errcode);

	public delegate void OnWebFuncGetChapterCountResponse(int bookid, int count);

	public delegate void OnWebFuncGetChapterListResponse(int bookid, List<ChapterModel> chaptermodels);

	public delegate void OnWebFuncGetChapterInfoResponse(int bookid, ChapterModel chaptermodel);

	public delegate void OnWebFuncGetFirstChapterInfoResponse(int bookid, ChapterModel chaptermodel);

	public delegate void OnWebFuncSearchResponse(PageModel<BookModel> values, int pageNum);

	public delegate void OnWebFuncSearchDownCoverResponse(int bookid, Stream result);

	public delegate void OnWebFuncGetRankHotResponse(System.Collections.Generic.ICollection<BookModel> values, int category);

	public delegate void OnWebFuncGetUpdateInfoResponse(List<BookUpdateInfoModel> updateinfos);

	// Web函数：向小说站点的接口发出请求，每次调用一个HTTP GET，应答在界面线程的调度器上以事件激发
	public sealed class WebFunc
	{
		// 服务器地址（设置项）
		public static string ServerUrl = "http://api.reader.example/";

		/// <summary>
		/// One static client serves every instance and every request, so connections are reused
		/// instead of opening a new client per call.
		/// </summary>
		static HttpClient s_client = new HttpClient();

		// 最近一次请求的搜索页码
		int m_searchPageNum = 0;

		public event OnWebFuncGetBookInfoResponse GetBookInfoResponse;
		public event OnWebFuncGetChapterCountResponse GetChapterCountResponse;
		public event OnWebFuncGetChapterListResponse GetChapterListResponse;
		public event OnWebFuncGetFirstChapterInfoResponse GetFirstChapterInfoResponse;
		public event OnWebFuncSearchResponse SearchResponse;
		public event OnWebFuncSearchDownCoverResponse SearchDownCoverResponse;
		public event OnWebFuncGetRankHotResponse GetRankHotResponse;
		public event OnWebFuncGetUpdateInfoResponse GetUpdateInfoResponse;
		public event OnWebFuncRequestError EventError;

		// 书籍信息
		public sealed class BookModel
		{
			public int authorId;
			public string authorName;
			public int authorization;
			public int bookId;
			public string bookName;
			public int categoryId;
			public string categoryName;
			public string coverUrl;
			public string createTime;
			public string description;
			public int level;
			public int parentCategoryId;
			public string parentCategoryName;
			public int serialStatus;
			public int status;
			public int totalClick;
			public int totalFavorite;
			public int totalRecommend;
			public int totalReject;
			public int totalWord;
			public int updateChapterId;
			public string updateChapterName;
			public string updateTime;

			// 字符串字段不为null
			[System.Runtime.Serialization.OnDeserializing]
			void onDeserializing(System.Runtime.Serialization.StreamingContext c)
			{
				// DataContractJsonSerializer runs no constructors or field initializers, so this
				// hook, which runs before values are assigned, leaves any string missing from the
				// JSON empty instead of null.
				authorName = bookName = categoryName = coverUrl = createTime = description = parentCategoryName = updateChapterName = updateTime = "";
			}
		}

		// 章节信息
		public sealed class ChapterModel
		{
			public int chapterId;
			public int tomeId;
			public int ordernum;
			public string chapterName;
			public string content;
		}

		// 分页结果
		public sealed class PageModel<T>
		{
			public List<T> pageList;
			public int pageCount;
		}

		// 书的更新信息
		public sealed class BookUpdateInfoModel
		{
			public int bookId;
			public bool isHasUpdate;
		}

		// 询问更新信息的书与其本地最新章节
		public sealed class BookChapterList
		{
			List<string> m_books = new List<string>();

			public void add(int bookid, int lastchapterid)
			{
				// Each entry is "bookid:lastchapterid"; add(12,340) then add(15,7) makes ToString
				// return "12:340,15:7".
				m_books.Add(bookid + ":" + lastchapterid);
			}

			public override string ToString()
			{
				return string.Join(",", m_books);
			}
		}

		// 接口的应答：code为0时data为结果，否则为WebFuncErrorCodes
		public sealed class Result<T>
		{
			public int code;
			public T data;
		}

		// 同一处理函数只加一次
		public void addEventError(OnWebFuncRequestError handler)
		{
			// Removing an absent handler does nothing, so repeated registrations through this
			// method leave one subscription.
			EventError -= handler;
			EventError += handler;
		}

		public void searchStart(string keyword)
		{
			// A new keyword restarts paging at page 1.
			m_searchPageNum = 1;
			doSearch(keyword, m_searchPageNum);
		}

		public void searcNext(string keyword)
		{
			// Without a prior searchStart the counter goes from 0 to 1, so the first page is still
			// requested; no upper limit against pageCount is checked here.
			m_searchPageNum++;
			doSearch(keyword, m_searchPageNum);
		}

		public int getSearchPageNum()
		{
			return m_searchPageNum;
		}

		void doSearch(string keyword, int page)
		{
			// The lambda captures this request's page, so the response reports the page it asked
			// for even if m_searchPageNum has moved on since.
			request<PageModel<BookModel>>("search?keyword=" + Uri.EscapeDataString(keyword) + "&page=" + page, r => { if (null != SearchResponse) SearchResponse(r, page); });
		}

		public void getBookInfo(int bookid)
		{
			request<BookModel>("bookinfo?bookid=" + bookid, r => { if (null != GetBookInfoResponse) GetBookInfoResponse(r); });
		}

		public void getBookInfoByName(string bookname)
		{
			request<BookModel>("bookinfo?bookname=" + Uri.EscapeDataString(bookname), r => { if (null != GetBookInfoResponse) GetBookInfoResponse(r); });
		}

		public void getRankNew()
		{
			getRankHot(DataCache.RANK_HOT_NEW);
		}

		public void getRankHotAll()
		{
			getRankHot(DataCache.RANK_HOT_ALL);
		}

		public void getRankHot(int category)
		{
			// category is echoed in the event so handlers can tell the new-book list from the hot
			// lists.
			request<List<BookModel>>("rank?category=" + category, r => { if (null != GetRankHotResponse) GetRankHotResponse(r, category); });
		}

		public void getBookChapterCount(int bookid)
		{
			// The answer is a bare count, so the captured bookid is passed back alongside it.
			request<int>("chaptercount?bookid=" + bookid, r => { if (null != GetChapterCountResponse) GetChapterCountResponse(bookid, r); });
		}

		public void getBookFirstChapterInfo(int bookid)
		{
			request<ChapterModel>("firstchapter?bookid=" + bookid, r => { if (null != GetFirstChapterInfoResponse) GetFirstChapterInfoResponse(bookid, r); });
		}

		// lastchapterid之后的章节，至多20章，没有时为null
		public void getBookChapterList(int bookid, int lastchapterid)
		{
			request<List<ChapterModel>>("chapterlist?bookid=" + bookid + "&lastchapterid=" + lastchapterid, r => { if (null != GetChapterListResponse) GetChapterListResponse(bookid, r); });
		}

		public void getBookUpdateInfo(BookChapterList books)
		{
			// The list's ToString text goes into the query unescaped, for example
			// "updateinfo?books=12:340,15:7".
			request<List<BookUpdateInfoModel>>("updateinfo?books=" + books, r => { if (null != GetUpdateInfoResponse) GetUpdateInfoResponse(r); });
		}

		// 封面地址为服务器给出的绝对地址
		public void downCoverStart(int bookid, string coverUrl)
		{
			get(coverUrl, body => Deployment.Current.Dispatcher.BeginInvoke(() => { if (null != SearchDownCoverResponse) SearchDownCoverResponse(bookid, new MemoryStream(body)); }));
		}

		/// <summary>
		/// Example: getBookChapterCount(7) sends "chaptercount?bookid=7"; a body of
		/// {"code":0,"data":42} raises GetChapterCountResponse(7, 42) on the UI thread, while any
		/// nonzero code raises EventError with that code instead.
		/// </summary>
		void request<T>(string query, Action<T> answer)
		{
			get(ServerUrl + query, body =>
			{
				Result<T> r;
				try
				{
					// A body that is not valid JSON for Result<T> is reported as WFEC_BAD_RESULT,
					// and answer is not called.
					r = (Result<T>)new DataContractJsonSerializer(typeof(Result<T>)).ReadObject(new MemoryStream(body));
				}
				catch (Exception)
				{
					fireError(WebFuncErrorCodes.WFEC_BAD_RESULT);
					return;
				}
				// A nonzero code is cast straight to WebFuncErrorCodes, so a number with no named
				// member still reaches handlers as that number.
				if (0 != r.code)
					fireError((WebFuncErrorCodes)r.code);
				else
					Deployment.Current.Dispatcher.BeginInvoke(() => answer(r.data));
			});
		}

		/// <summary>
		/// As async void it cannot be awaited; callers learn the outcome only through done or
		/// EventError.
		/// </summary>
		async void get(string url, Action<byte[]> done)
		{
			byte[] body;
			try
			{
				HttpResponseMessage response = await s_client.GetAsync(url);
				// An unsuccessful status is reported without reading the body, and done is not
				// called.
				if (!response.IsSuccessStatusCode)
				{
					fireError(WebFuncErrorCodes.WFEC_UNKNOW_WEB_RESPONSE_ERROR);
					return;
				}
				body = await response.Content.ReadAsByteArrayAsync();
			}
			catch (Exception)
			{
				fireError(WebFuncErrorCodes.WFEC_NET_EXCEPTION);
				return;
			}
			// done runs outside the try, so only the request and the body read are mapped to
			// WFEC_NET_EXCEPTION.
			done(body);
		}

		void fireError(WebFuncErrorCodes errcode)
		{
			// The handler is looked up when the posted action runs, so a handler added after the
			// request was sent still receives the error.
			Deployment.Current.Dispatcher.BeginInvoke(() => { if (null != EventError) EventError(errcode); });
		}
	}
}
