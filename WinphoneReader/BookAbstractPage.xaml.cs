/*
 * Shows one book's details, taken either from the local book store or from the DataCache,
 * depending on the navigation query. OnNavigatedTo fills m_book_db, and m_bookInfo for the cache
 * path, then subscribes to DataCache book-info updates until OnNavigatedFrom removes the handler.
 * When no description is at hand it asks DataCache for the book's info by name. The update handler
 * then stores the result, writes it back to the store for stored books and starts the cover
 * download, whose own update refreshes the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using bookutility;
using System.Windows.Media;
using System.Text;

namespace WinphoneReader
{
	public partial class BookAbstractPage : PhoneApplicationPage
	{
		DataCache.BookInfo m_bookInfo = null;
		BookStore.BookView m_book_db = null;
		/// <summary>
		/// Set to 1 only when the query carries inDatabase=1; the page then reads from the local
		/// store instead of m_bookInfo.
		/// </summary>
		int m_inDatabase = 0;

		public BookAbstractPage()
		{
			InitializeComponent();

			// set global variable brush.
			this.Background = (System.Windows.Application.Current as App).BackgroundBrush;
			this.Foreground = (System.Windows.Application.Current as App).ForegroundBrush;
		}

		private void OnDataCacheBookInfoUpdate(DataCache.BookInfo info, DataCache.UpdateType ut, int param)
		{
			int bookid;

			// Picks the id of whichever source this page shows, so updates for other books are
			// ignored; with no source loaded there is nothing to match.
			if (1 == m_inDatabase && null != m_book_db)
				bookid = m_book_db.bookid;
			else if (null != m_bookInfo)
				bookid = m_bookInfo.BookID;
			else
				return;

			if (info.BookID == bookid)
			{
				switch (ut)
				{
					case DataCache.UpdateType.UT_DOWNCOVER:
						if (1 == m_inDatabase)
							BookStore.getInstance().updateBookCover(info);
						SetBookicon();
						break;

					// Answers the doGetBookInfo request from navigation or refresh, so it also
					// closes the progress popup that refresh opened.
					case DataCache.UpdateType.UT_GETINFO:
						(System.Windows.Application.Current as App).Pop_Progress.Close();
						m_bookInfo = info;
						if (1 == m_inDatabase)
							BookStore.getInstance().updateBookDescription(info.getBookModel());
						SetDescription(info.getBookModel().description);

						SetBookinfo(info.BookID);

						string coverUrl = info.getBookModel().coverUrl;
						// An empty cover URL starts no download, so the image stays at its
						// placeholder.
						if (coverUrl.Length > 0)
							DataCache.getInstance().downloadCover(info.BookID, coverUrl);
						break;
				}
			}
		}

		private void SetBookinfo(int bookid)
		{
			text_top_center.Text = m_book_db.bookname;

			SetBookicon();

			textBookname.Text = m_book_db.bookname;
			StringBuilder info = new StringBuilder();
			
			info.Append("作者：").Append(m_book_db.author);
			info.Append("\r\n分类：").Append(m_book_db.category);
			// Click, word and update counts exist only in fetched DataCache info, so a stored book
			// shows just author and category until a refresh returns.
			if (null != m_bookInfo)
			{
				info.Append("\r\n总点击：").Append(m_bookInfo.getBookModel().totalClick);
				info.Append("\r\n总字数：").Append(m_bookInfo.getBookModel().totalWord);
				info.Append("\r\n更新：").Append(m_bookInfo.getBookModel().updateTime);
			}
			textInfo.Text = info.ToString();

			// Stored books, or cached books already added to the shelf, cannot be downloaded
			// again.
			if (1 == m_inDatabase ||
				BookStore.getInstance().isBookExistig(m_book_db.bookid))
			{
				button_download.Content = "已下载";
				button_download.IsEnabled = false;
			}
		}

		private void SetDescription(string text)
		{
            textAbstract.Text = text.Replace("<br/>", "\r\n");
			// Long text is moved from the grid into the scroll viewer, and short text back again,
			// so the same TextBlock is only ever a child of one of them.
			if (textAbstract.ActualHeight > scrollViewer.Height)
			{
				if (gridViewer.Children.Remove(textAbstract))
					scrollViewer.Content = textAbstract;	// addChild
				gridViewer.Visibility = Visibility.Collapsed;

				scrollViewer.Visibility = Visibility.Visible;
			}
			else
			{
				if (scrollViewer.Content != null)
				{
					scrollViewer.Content = null;
					gridViewer.Children.Add(textAbstract);
				}

				gridViewer.Visibility = Visibility.Visible;
				scrollViewer.Visibility = Visibility.Collapsed;
			}
		}

		private void SetBookicon()
		{
			ImageSource image = null;
			// Stored books with no cover show the "none" bitmap; cached books show the downloading
			// bitmap until a cover update arrives.
			if (1 == m_inDatabase)
			{
				if (null == m_book_db)
					return;
				image = m_book_db.getCoverImage();
				if (null == image)
					image = DataCache.getInstance().NoneBitmap;
			}
			else
			{
				if (null == m_bookInfo)
					return;
				image = m_bookInfo.getCoverImage();
				if (null == image)
					image = DataCache.getInstance().DownloadingBitmap;
			}

			this.bookimage.Source = image;
		}

		protected override void OnNavigatedTo(NavigationEventArgs args)
		{
			// Subscribed before any early return, so the handler is always paired with the removal
			// in OnNavigatedFrom.
			DataCache.getInstance().Event_BookInfoUpdate += OnDataCacheBookInfoUpdate;

			int bookid = -1;
			IDictionary<string, string> query = this.NavigationContext.QueryString;
			if (query.ContainsKey("bookid"))
			{
				bookid = int.Parse(query["bookid"]);
				if (-1 == bookid)
					return;
			}

			if (query.ContainsKey("inDatabase"))
			{
				m_inDatabase = int.Parse(query["inDatabase"]);
				// An inDatabase value other than 1 loads nothing and leaves the page empty.
				if (1 != m_inDatabase)
					return;

				m_book_db = BookStore.getInstance().getBook(bookid);
				if (null == m_book_db)
					return;
			}
			else
			{
				m_bookInfo = DataCache.getInstance().getBookInfo(bookid);
				if (null == m_bookInfo)
					return;
				// Wraps the cached model so SetBookinfo can read the same fields for both sources.
				m_book_db = new BookStore.BookView(m_bookInfo.getBookModel());
			}
			
			// Stored books show their saved description; cached books without one fetch it, and
			// the result arrives through OnDataCacheBookInfoUpdate.
			if (null == m_bookInfo ||
				m_book_db.description.Length>0)
				SetDescription(m_book_db.description);
			else
				DataCache.getInstance().doGetBookInfo(m_book_db.bookname);// 取得信息

			SetBookinfo(bookid);
				
			base.OnNavigatedTo(args);
		}

		private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
		{
			(System.Windows.Application.Current as App).Pop_Progress.Close();
		}

		protected override void OnNavigatedFrom(NavigationEventArgs args)
		{
			DataCache.getInstance().Event_BookInfoUpdate -= OnDataCacheBookInfoUpdate;
		}

		private void buttonForward_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.NavigationService.GoBack();
			}
			catch (Exception)
			{
				;
			}
		}

		private void buttonDownload_Click(object sender, RoutedEventArgs e)
		{
			if (BookStore.getInstance().isBookExistig(m_bookInfo.BookID))
			{
				button_download.Content = "已下载";
				button_download.IsEnabled = false;
				return;
			}

			BookStore.getInstance().addBook(m_bookInfo);// 加入书架
			// Queues the newly shelved book so its content gets updated.
			UpdateQueue.getInstance().addNewBook(m_bookInfo.BookID);

			button_download.Content = "已下载";
			button_download.IsEnabled = false;
		}

		private void buttonRefresh_Click(object sender, RoutedEventArgs e)
		{
			if (1 == m_inDatabase)
			{
				if (null == m_book_db)
					return;

				(System.Windows.Application.Current as App).Pop_Progress.Show(this.LayoutRoot, "正在加载...", 0);

				// The progress popup opened above is closed by the UT_GETINFO update or when the
				// page unloads.
				DataCache.getInstance().doGetBookInfo(m_book_db.bookname);// 取得信息
			}
			else
			{
				if (null == m_bookInfo)
					return;

				(System.Windows.Application.Current as App).Pop_Progress.Show(this.LayoutRoot, "正在加载...", 0);

				DataCache.getInstance().doGetBookInfo(m_bookInfo.getBookModel().bookName);// 取得信息
			}
		}
	}
}
