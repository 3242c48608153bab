/*
 * A Grid row for a found-book list that shows a book's cover, name, author, category and click
 * count, with a button that adds the book to the local store. Initialize must run first: it binds
 * the BookInfo through SetBookInfo and builds the child controls, and the tap and download
 * handlers both read that BookInfo. A tap opens the book's abstract page. The mouse-up handler is
 * attached only when a manipulation starts and is removed again on any drag delta, so scrolling
 * the list does not open the page. The cover is requested from DataCache once and later read back
 * through updateBookIcon.
 */
using System;
using static bookutility.DataCache;
using static bookutility.WebFunc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace bookutility
{
	public class FindBookListItem : System.Windows.Controls.Grid
	{	
		/// <summary>
		/// Left margin of the name, author and category texts, so they start to the right of the
		/// cover image.
		/// </summary>
		const int SecondLineLeft = 120;
		public bool HasDownIcon { get; set; }
		PhoneApplicationPage m_page = null;
		BookInfo m_bookinfo = null;
		FindBookList m_listshelf = null;
		Image m_bookicon =  new Image();
		TextBlock m_bookname =  new TextBlock();
		TextBlock m_bookauth = new TextBlock();
		TextBlock m_booktype = new TextBlock();	
		TextBlock m_totalClick = new TextBlock();
		Button m_download = new Button();
		
		public FindBookListItem(PhoneApplicationPage page, FindBookList listshelf)
		{
			m_page = page;
			m_listshelf = listshelf;
			this.Height = m_listshelf.RowHeight;
			this.ManipulationStarted += new System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs>(OnManipulationStarted);
			this.ManipulationDelta += new System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs>(OnManipulationDelta);
			this.HasDownIcon = false;

		}
		private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Detaches itself so the next tap needs a new ManipulationStarted; -= with a fresh
			// delegate works because delegates with the same target and method compare equal.
			this.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
			if(null != m_page)
			{
				// Needs m_bookinfo set by Initialize or SetBookInfo; for example bookId 1024 gives
				// "/BookAbstractPage.xaml?bookid=1024".
				string param = "/BookAbstractPage.xaml?bookid=" + m_bookinfo.getBookModel().bookId;
				m_page.NavigationService.Navigate(new Uri(param, UriKind.Relative));
			}
		}
		private void OnManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs  e)
		{
			Grid g = (Grid)sender;
			g.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
		}
		private void OnManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs  e)
		{
			Grid g = (Grid)sender;
            // Any drag delta marks the touch as a scroll rather than a tap, so the pending
            // navigation handler is dropped.
            g.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
		}
        public PhoneApplicationPage Page
		{
			set { m_page = value; }
			get { return m_page; }
		}
		public DataCache.BookInfo BookInfo()
		{
			return m_bookinfo;
		}
		public void DownloadBookIcon()
		{
			// The first call only asks DataCache to fetch the cover; later calls copy in whatever
			// cover the BookInfo now holds.
			if(this.HasDownIcon)
			{
				this.updateBookIcon();
			}
			else
			{
				this.HasDownIcon = true;
				DataCache.getInstance().downloadCover(m_bookinfo.BookID);
			}
		}
		public void updateBookIcon()
		{
			ImageSource imageSource = m_bookinfo.getCoverImage();
			// With no cover available yet the row shows NoneBitmap rather than keeping the
			// downloading image.
			if(null == imageSource)
				m_bookicon.Source = DataCache.getInstance().NoneBitmap;
			else
				m_bookicon.Source = imageSource;
		}
		public void Initialize(DataCache.BookInfo bookinfo)
		{
			this.SetBookInfo(bookinfo);
			m_bookicon.Margin = new Thickness(20,6,380,8);
			m_bookicon.Stretch = Stretch.Fill;
			this.Children.Add(m_bookicon);

			m_bookname.Margin = new Thickness(SecondLineLeft,10,0, 0);
			m_bookname.FontSize = 24;
			this.Children.Add(m_bookname);

			m_bookauth.Margin = new Thickness(SecondLineLeft,50,0,0);
			m_bookauth.FontSize = 18;
			this.Children.Add(m_bookauth);

			m_booktype.Margin = new Thickness(SecondLineLeft,0,250,10);
			m_booktype.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
			m_booktype.FontSize = 18;
			m_booktype.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255,100,100,100));
			this.Children.Add(m_booktype);

			m_download.Padding = new Thickness(0);
			m_download.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
			m_download.BorderThickness = new Thickness(0.5);
			m_download.Margin = new Thickness(385,30,10,30);
			m_download.FontSize = 16;
			// Must follow SetBookInfo, because the default argument makes LoadDownButton ask
			// BookStore about m_bookinfo's id.
			LoadDownButton();
			m_download.Click += OnDownloadClick;
			this.Children.Add(m_download);
			
			
			m_totalClick.Margin = new Thickness(235,50,100, 0);
			m_totalClick.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255,200,50,50));
			m_totalClick.FontSize = 16;
			this.Children.Add(m_totalClick);

		}
		public void OnDownloadClick(object sender, RoutedEventArgs e)
		{
	    	// Keeps the button press from also counting as a tap on the row and navigating away.
	    	this.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
			if(BookStore.getInstance().isBookExistig(m_bookinfo.BookID))
			{
				LoadDownButton(1);
			}
			else
			{
				// A book not yet stored is added to BookStore and queued on UpdateQueue; passing 1
				// then shows it as downloaded without querying the store again.
				BookStore.getInstance().addBook(m_bookinfo);
				UpdateQueue.getInstance().addNewBook(m_bookinfo.BookID);
				LoadDownButton(1);
			}
		}
		public void LoadDownButton(int param = -1)
		{
			// param 0 forces the not-downloaded look, 1 forces the downloaded look, and any other
			// value, such as the default -1, asks BookStore by the book's id.
			bool bookDown;
			if(0==param)
				bookDown = false;
			else if(1==param)
				bookDown = true;
			else
				bookDown = BookStore.getInstance().isBookExistig(m_bookinfo.BookID);
			if(bookDown)
			{
				// A stored book gets a disabled button, so this row cannot add it a second time.
				m_download.Content = "已下载";
				m_download.IsEnabled = false;
			}
			else
			{
				m_download.Content = "下载";
				m_download.IsEnabled = true;
			}
		}
		public void SetBookInfo(DataCache.BookInfo bookinfo)
		{
			m_bookinfo = bookinfo;
			BookModel book = m_bookinfo.getBookModel();
			m_bookname.Text = book.bookName;
			m_bookauth.Text = book.authorName;
			m_booktype.Text = book.categoryName;
			m_totalClick.Text = "总点击：" + book.totalClick.ToString();
			// The icon shows the downloading image until DownloadBookIcon or updateBookIcon
			// replaces it.
			m_bookicon.Source = DataCache.getInstance().DownloadingBitmap;
		}

	}
}
