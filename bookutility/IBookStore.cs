/*
 * Local library of downloaded books, looked up by id or by name. Entries are created from a
 * DataCache.BookInfo and then filled from web models: description, cover, total chapter count,
 * first chapter, chapter lists and per-chapter reading progress. createBookReading hands out an
 * IBookReading for reading stored books.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace bookutility
{
	public interface IBookStore
	{
		void uninitialize();
		int Count();
		bool isBookExistig(int bookid);
		bool isBookExistig(string bookname);
		BookStore.BookView getBook(int bookid);
		ICollection<BookStore.BookView> getBooks();
		ImageSource getBookCover(int bookid);
		BookStore.BookView addBook(DataCache.BookInfo bookinfo);
		void updateBookDescription(WebFunc.BookModel bookinfo);
		void updateBookCover(DataCache.BookInfo bookinfo);
		bool updateBookAllChapterCount(int bookid, int count);
		void bookNoMoreChapter(int bookid);
		void setBookFirstChapter(int bookid, WebFunc.ChapterModel chaptermodels);
		void setBookChapters(int bookid, List<WebFunc.ChapterModel> chaptermodels);
		string getChapterContent(int bookid, int chapterid);
		void updateReadStatus(int bookid, int chapterid, int readPos);
		void updateReadToEnd(int bookid, int chapterid, int readPos);
		void removeBook(int bookid);
		void updateReadPos(int bookid, int readPos);
		IBookReading createBookReading();
	}
}
