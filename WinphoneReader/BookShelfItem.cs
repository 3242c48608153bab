/*
 * Base class shared by the list and icon shelf items: a Grid holding a book view plus cover,
 * status and title controls, and the touch logic that opens the book. A touch start makes the item
 * the target of the page's book menu and arms a ManipulationCompleted handler. Any drag movement
 * or a hold disarms that handler, so only a plain tap reaches OnManipulationCompleted, which shows
 * a progress message and navigates to the content page for this book. Subclasses supply the
 * update-progress display through the abstract members.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using bookutility;

namespace WinphoneReader
{
    public abstract class BookShelfItem : Grid
    {
        public abstract void changeUpdateProgress(int count, int current);
        public abstract void stopUpdateProgress();
        protected abstract void hideUpdateProgress();
        public abstract void showUpdateCount();

        /// <summary>
        /// The owning page; the tap handler skips navigation when it or its Page is null.
        /// </summary>
        protected ShelfPage m_parent = null;

        /// <summary>
        /// Null until a subclass stores a view; every show method dereferences it.
        /// </summary>
        protected BookStore.BookView m_bookinfo = null;
        protected Image m_bookicon = new Image();
        protected Image m_bookstat = new Image();
        protected TextBlock m_bookname = new TextBlock();

        public BookShelfItem(ShelfPage parent)
        {
            m_parent = parent;

            ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(OnManipulationStarted);
            ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(OnManipulationDelta);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            Hold += new EventHandler<System.Windows.Input.GestureEventArgs>(OnHold);
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// A hold cancels the pending tap, so lifting the finger afterwards does not open the book.
        /// </summary>
        public void OnHold(object sender, RoutedEventArgs e)
        {
            ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
        }

        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loads the cover only once the item enters the visual tree, so m_bookinfo must be set
            // before the item is added to a shelf.
            showBookicon();
        }
		public ShelfPage MyParent
		{
            get { return m_parent; }
			set { m_parent = value; }
		}
		public BookStore.BookView BookInfo(){
			return m_bookinfo;
		}

		public void showBookicon(){

            m_bookicon.Source = m_bookinfo.getCoverImage();
            // When getCoverImage gives null, the shared NoneBitmap fills the slot instead.
            if(null == m_bookicon.Source)
                this.m_bookicon.Source = DataCache.getInstance().NoneBitmap;
		}
        public void showBookstat()
        {            
            // Priority order: an update in progress wins over the new flag, which wins over the
            // reading flag; with none of them the icon collapses and its source is cleared.
            if ( UpdateQueue.getInstance().isUpdatingBook(m_bookinfo.bookid) )
            {
                m_bookstat.Visibility = Visibility.Visible;
                m_bookstat.Source = (Application.Current as App).BookStatUpdating;
            }
            else if (m_bookinfo.newbook)
            {
                m_bookstat.Visibility = Visibility.Visible;
                m_bookstat.Source = (Application.Current as App).BookStatNew;
            }
            else if (m_bookinfo.reading)
            {
                m_bookstat.Visibility = Visibility.Visible;
                m_bookstat.Source = (Application.Current as App).BookStatRead;
            }
            else
            {
                m_bookstat.Visibility = Visibility.Collapsed;
                m_bookstat.Source = null;
            }
        }
        /// <summary>
        /// Same order as showBookstat but never consults the update queue, so the updating icon is
        /// never chosen here.
        /// </summary>
        public void showBookstatNoUpdate()
        {
            if (m_bookinfo.newbook)
            {
                m_bookstat.Visibility = Visibility.Visible;
                m_bookstat.Source = (Application.Current as App).BookStatNew;
            }
            else if (m_bookinfo.reading)
            {
                m_bookstat.Visibility = Visibility.Visible;
                m_bookstat.Source = (Application.Current as App).BookStatRead;
            }
            else
            {
                m_bookstat.Visibility = Visibility.Collapsed;
                m_bookstat.Source = null;
            }
        }
		public void showBookname(){
			m_bookname.Text = m_bookinfo.bookname;
		}
						
		
		protected void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
            MyParent.SetBookMenu(this);
            // Arms the tap handler. Removing a new delegate with the same target and method later
            // detaches this subscription, since delegates compare by target and method.
            ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
		}
		protected void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e){	
			// Any movement means a drag, so the tap is disarmed.
			ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
		}

        protected void OnManipulationCompleted(object sender, EventArgs e)
		{
			// Disarms first so each tap navigates only once.
			ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
			if(null != m_parent)
			if(null != m_parent.Page)
			{
				string msg = "正在读取《"+m_bookinfo.bookname+"》";
				m_parent.Page.Top_Progress.RestoreLastText();
				m_parent.Page.Top_Progress.Show(msg, true, false);
				// The book id travels as a query string; e.g. bookid 42 gives
				// /BookContentPage.xaml?bookid=42.
				string uri = "/BookContentPage.xaml?bookid=" + m_bookinfo.bookid;
				m_parent.Page.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
			}				
		}
    }
}
