using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WebFunc;

namespace bookutility
{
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
}
