/*
 * Shows a book's table of contents as a tappable list with a vertical slider beside it for fast
 * jumping. The page shares one reading object through the App, so the chosen book and chapter
 * carry across pages. On forward navigation it rebuilds the list from the book's tomes and
 * chapters; on back navigation it only reselects the current chapter. The slider is inverted: its
 * top (Maximum) maps to list index 0. Slider position, list scrolling and the ScrollViewer's
 * scroll states are kept in step in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Markup;
using System.Windows.Media;
using WinphoneReader;
using bookutility;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WinphoneReader
{
    public partial class BookCatalogPage : PhoneApplicationPage
    {
        private const int RowHeight = 50;
        private IBookReading m_reading=null;
        /// <summary>
        /// Title line, filled in OnNavigatedTo with the book name wrapped in 《》.
        /// </summary>
        private TextBlock m_caption =new TextBlock();
        private ListBox m_listbox = new ListBox();
        private DataTemplate m_dataTemplate = new DataTemplate();
        /// <summary>
        /// Flat list of every chapter across all tomes, bound as the ListBox ItemsSource, so
        /// changes to it drive the visible rows.
        /// </summary>
        private CatalogDataList m_datalist=new CatalogDataList();
        /// <summary>
        /// Found lazily on first Loaded; its null state also guards against hooking the
        /// scroll-state event twice.
        /// </summary>
        private ScrollViewer m_scrollViewer=null;
        /// <summary>
        /// Vertical slider whose Value runs opposite to the list index, Value = Maximum - index.
        /// </summary>
        private Slider m_slider=new Slider();
        /// <summary>
        /// Bottom label for the slider, showing the total chapter count; firstText is the fixed "1"
        /// at the top.
        /// </summary>
        private TextBlock m_countText=new TextBlock();

        // 构造函数
        public BookCatalogPage()
        {
            InitializeComponent();
            //背景色、前景色
            this.Background = (Application.Current as App).BackgroundBrush;
            this.Foreground = (Application.Current as App).ForegroundBrush;

            //标题
            m_caption.Height = 60;
            m_caption.FontSize = 30;
            m_caption.Margin = new Thickness(0, 10, 0, 10);
            m_caption.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_caption.VerticalAlignment = System.Windows.VerticalAlignment.Top;
           
            LayoutRoot.Children.Add(m_caption);

            //目录列表           
            m_listbox.Margin =new Thickness(0,70,50,0);
            m_listbox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_listbox.ItemTemplate = CreatDataTemplate();
            m_listbox.ItemsSource = m_datalist;
            // Tap, not SelectionChanged, triggers opening a chapter, so setting SelectedItem in
            // code never navigates.
            m_listbox.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(OnTap); 
            LayoutRoot.Children.Add(m_listbox);

            //显示目录个数
            TextBlock firstText = new TextBlock();
            firstText.Text = "1";
            firstText.Foreground = new SolidColorBrush(Colors.White);
            firstText.FontSize = 20;
            firstText.Margin = new Thickness(420, 70, 20, 0);
            firstText.HorizontalAlignment = HorizontalAlignment.Right;
            firstText.VerticalAlignment = VerticalAlignment.Top;

            LayoutRoot.Children.Add(firstText);

            // Replaced with the real chapter count in OnNavigatedTo.
            m_countText.Text = "1";
            m_countText.Foreground = (Application.Current as App).ForegroundBrush;
            m_countText.FontSize = 20;
            m_countText.Margin = new Thickness(420, 0, 10, 5);
            m_countText.HorizontalAlignment = HorizontalAlignment.Right;
            m_countText.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            LayoutRoot.Children.Add(m_countText);

            m_slider.Orientation = Orientation.Vertical;
            m_slider.Width = 50;
            m_slider.Margin = new Thickness(0, 70, 0, 5);
            m_slider.HorizontalAlignment = HorizontalAlignment.Right;
            m_slider.Background = new SolidColorBrush(Colors.Red);
            m_slider.Foreground = new SolidColorBrush(Color.FromArgb(50, 200, 200, 200));
            m_slider.ManipulationStarted += new EventHandler<System.Windows.Input.ManipulationStartedEventArgs>(OnSliderManipulationStarted);
            m_slider.ManipulationCompleted += new EventHandler<System.Windows.Input.ManipulationCompletedEventArgs>(OnSliderManipulationCompleted);
            m_slider.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(OnSliderTap);

            LayoutRoot.Children.Add(m_slider);
            
            // Reuses the App-wide reading if one exists so this page and the content page act on
            // the same book state; otherwise creates one and stores it on the App.
            if (null == (Application.Current as App).CurrentReading)
            {
                m_reading = BookStore.getInstance().createBookReading();
                if (null == m_reading)
                {
                    throw new Exception("bookutility.IBookStore.createBookReading没有实现，不能使用该测试功能！");
                }

                (Application.Current as App).CurrentReading = m_reading;
            }
            else
            {
                m_reading = (Application.Current as App).CurrentReading;
            }
        }

        public void OnSliderManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // ValueChanged is only handled while the user drags, so the code that sets Value
            // elsewhere does not also scroll the list.
            m_slider.ValueChanged += OnSliderValueChanged;
        }

        public void OnSliderManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            m_slider.ValueChanged -= OnSliderValueChanged;
        }

        public void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Converts the inverted slider value to a list index: with 10 chapters, Maximum is 9,
            // so Value 9 gives index 0 and Value 0 gives index 9.
            int index = (int)(m_slider.Maximum - m_slider.Value);
            if (index < 0) { index = 0; }
            CatalogData data = m_datalist[index];
            // Layout is refreshed before ScrollIntoView so the item's position is known.
            m_listbox.UpdateLayout();
            m_listbox.ScrollIntoView(data);
        }


        private DataTemplate CreatDataTemplate()
        {
            // Each row is a TextBlock showing CatalogName, with CatalogID kept in its Tag.
            string sXml = "<DataTemplate       \r\n" +
                 "            xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"   \r\n" +
                 "            xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">\r\n" +
                 "                <TextBlock Text=\"{Binding CatalogName}\" Tag=\"{Binding CatalogID}\" Margin=\"10, 10, 0, 5\" FontSize=\"22\"></TextBlock>\r\n" +
                 "            </DataTemplate>";
            return XamlReader.Load(sXml) as DataTemplate;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            
            // Coming back, the list already holds this book's chapters, so only the selection,
            // scroll position and slider are moved to the current chapter.
            if (e.NavigationMode==NavigationMode.Back)
            {
                if (null == m_reading.getBookView())
                {
                    return;
                }

                if (null!=m_reading.getCurrentStoreChapterInfo())
                {
                    foreach (var item in m_datalist)
                    {
                        if (item.CatalogID == m_reading.getCurrentStoreChapterInfo().chapterId)
                        {
                            m_listbox.SelectedItem = item;
                            m_listbox.UpdateLayout();
                            m_listbox.ScrollIntoView(m_listbox.SelectedItem);
                            // Puts the slider thumb at the selected chapter using the inverted
                            // mapping.
                            m_slider.Value = m_slider.Maximum - m_listbox.SelectedIndex;
                        }
                    }
                }

                base.OnNavigatedTo(e);
                return;
            }


            int bookId = -1;

            IDictionary<string, string> parameters = NavigationContext.QueryString;

            if (parameters.ContainsKey("bookid"))
            {
                bookId = int.Parse(parameters["bookid"]);
            }

            // Without a bookid in the query string the page is left as it is.
            if (-1 == bookId)
            {
                return;
            }

            JournalEntry ld= NavigationService.BackStack.ElementAt(0);
            string sUrl = ld.Source.OriginalString;

            // setBook is skipped when the first back-stack entry is the content page, so the book
            // that page already opened is not reset.
            if (-1==sUrl.IndexOf("BookContentPage"))
            {
                m_reading.setBook(bookId);
            }

            // Clearing first keeps entries from an earlier book out of the list.
            m_datalist.Clear();
            StringBuilder stb = new StringBuilder("《");
            stb.Append(m_reading.getBookView().bookname).Append("》");
            m_caption.Text = stb.ToString();

            int curChapterId = -1;
            if(null!=m_reading.getCurrentStoreChapterInfo())
            {   
                    curChapterId = m_reading.getCurrentStoreChapterInfo().chapterId;
            }
             
            foreach (int tomeId in m_reading.getTomes())
            {
                foreach (var chapterInfo in m_reading.getChapterList(tomeId))
                {
                    m_datalist.Add(new CatalogData(chapterInfo.chapterId,chapterInfo.chapterName));

                    if(chapterInfo.chapterId==curChapterId)
                    {
                        // The entry just added is the last item, so Count - 1 is its index; this
                        // selects the current chapter as the list is filled.
                        m_listbox.SelectedIndex = m_listbox.Items.Count - 1;
                    }
                }
            }

           
            m_listbox.UpdateLayout();
            m_listbox.ScrollIntoView(m_listbox.SelectedItem);
            m_slider.Minimum = 0;
            // One slider step per chapter, from 0 to Count - 1.
            m_slider.Maximum = m_datalist.Count - 1;
            m_countText.Text = m_datalist.Count.ToString();
            // Thumb starts at the selected chapter, e.g. index 2 of 10 gives Value 9 - 2 = 7.
            m_slider.Value = m_slider.Maximum - m_listbox.SelectedIndex;
            base.OnNavigatedTo(e);
        }
        
        private void OnSliderTap(object sender, System.Windows.Input.GestureEventArgs e)
        {            
            // Turns the tap height into a chapter index: with Maximum 9 and height 300, a tap at Y
            // 150 gives d 4.5, slider Value 4.5, index 4.
            Point p=  e.GetPosition(m_slider);
            double d;
            // Taps below the slider's height go to the last chapter.
            if (p.Y > m_slider.ActualHeight)
            {
                d = m_slider.Maximum;
            }
            else
            {
                d =  m_slider.Maximum * p.Y / m_slider.ActualHeight;
            }
            m_slider.Value = m_slider.Maximum - d;

            CatalogData data = m_datalist[(int)d];
            m_listbox.UpdateLayout();
            m_listbox.ScrollIntoView(data);
        }

        private void OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CatalogData data = m_listbox.SelectedItem as CatalogData;
            if (null == data)
            {
                return;
            }

            // If the first back-stack entry is the content page, the chapter is set on the shared
            // reading and the page goes back; otherwise a new content page opens with bookid and
            // chapterid in the query, e.g. "/BookContentPage.xaml?bookid=12&chapterid=345".
            JournalEntry ld = NavigationService.BackStack.First();
            if (-1 != ld.Source.OriginalString.IndexOf("BookContentPage"))
            {
                m_reading.setCurrentChapter(data.CatalogID);
                NavigationService.GoBack();
            }
            else
            {
                StringBuilder stb = new StringBuilder(@"/BookContentPage.xaml?bookid=");
                stb.Append(m_reading.getBookView().bookid).Append("&chapterid=").Append(data.CatalogID);
                NavigationService.Navigate(new Uri(stb.ToString(), UriKind.Relative));
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer exists only after the template is applied, so it is looked up on
            // Loaded and the lookup runs just once.
            if (null == m_scrollViewer)
            {
                m_scrollViewer = DataCache.getInstance().FindChildOfType<ScrollViewer>(this);
                if (null == m_scrollViewer)
                {
                    throw new InvalidOperationException("erro");
                }

                FrameworkElement element = VisualTreeHelper.GetChild(m_scrollViewer, 0) as FrameworkElement;

                if (null == element)
                {
                    throw new InvalidOperationException("erro");
                }

                // The ScrollStates group of the ScrollViewer's root child reports when scrolling
                // stops, which drives slider syncing after flicks.
                VisualStateGroup scrollStateGroup = DataCache.getInstance().FindVisualState(element,"ScrollStates");
                scrollStateGroup.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(scrollStateGroup_CurrentStateChanged);
            }
        }

        public void scrollStateGroup_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string strName = e.NewState.Name;

            // Only the moment scrolling stops resyncs the slider.
            if (strName == "NotScrolling")
            {
                strName += "_End";
                // Offsets are compared with the chapter count: when the viewport's bottom reaches
                // Maximum the slider goes to 0, the last chapter; otherwise Value is Maximum minus
                // the offset.
                if (m_scrollViewer.VerticalOffset + m_scrollViewer.ViewportHeight >= m_slider.Maximum)
                {
                    m_slider.Value = 0;
                }
                else
                {
                    m_slider.Value = m_slider.Maximum - m_scrollViewer.VerticalOffset;
                }
            }
        }
    }
}
