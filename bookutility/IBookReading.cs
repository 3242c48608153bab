/*
 * Reading session over one stored book: choose the book by view or id, list tomes and their
 * chapters, step between chapters, and record the read position.
 */
using static bookutility.BookStore;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace bookutility
{
	public interface IBookReading
	{
		void setBook(BookStore.BookView view);
		void setBook(int bookid);
		BookStore.BookView getBookView();
		List<int> getTomes();
		StoreChapterInfo setCurrentChapter(int chapterid);
		StoreChapterInfo getCurrentStoreChapterInfo();

		List<StoreChapterInfo> getChapterList(int tomeid);

		StoreChapterInfo nextChapter();
		StoreChapterInfo previousChapter();
		void updateCurrentReadStatus(int readPos = 0);
		void updateCurrentReadToEnd(int readPos);
	}
}
