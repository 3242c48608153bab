/*
 * Builds a search tab for the main page: a two-column grid of preset keyword buttons, plus
 * handlers for the page's search button and keyword box. Each path takes a keyword, resets the
 * page's top progress text, and navigates to FindBookPage.xaml with the keyword in the query
 * string. The constructor subscribes to the main page's controls and events, so the page's
 * buttonSearch, keywordText and ApplicationBar must already exist. When the main page reports this
 * tab's index as selected, the application bar is rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text;
using System.Windows.Navigation;
using System.Windows.Input;

namespace WinphoneReader
{
    public class SearchPage: Grid
    {
        /// <summary>
        /// Number of buttons Initialize creates. It must not exceed KeywordsList's length of 8, or
        /// the loop would index past that array.
        /// </summary>
        public const int KeywordsCount = 7;
 

        public string[] KeywordsList = new string[]{
            "永生",
            "修真世界",
            "奇幻玄幻",
            "诛仙",
            "武林外传",
            "完美世界",
            "笑傲江湖",
            "搜不出结果"
            };

        public const int RowCount = 6;
        public const int ColumnCount = 2;
        public const int RowHeight = 80;

        private int m_pageIndex;

        private MainPage m_page = null;

        private Button[] m_items = null;

        

        public SearchPage(MainPage page, int index)
        {
            m_page = page;
            m_page.buttonSearch.Click += new RoutedEventHandler(buttonSearch_Click);
            m_page.keywordText.KeyUp += keywordText_KeyUp;

            m_pageIndex = index;


            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Top;
            // Fixed height of 6 rows x 80 = 480 pixels, matching the row definitions added in
            // Initialize.
            this.Height = RowHeight * RowCount;




            m_page.PageSelectionChanged += new MainPage.OnPageSelectionChanged(OnPageSelectionChanged);

            Initialize();
        }

        public void OnPageSelectionChanged(int index)
        {
            // The event fires for any selected index, so only this tab's own index rebuilds the
            // bar.
            if (index != m_pageIndex)
                return;

            SetApplicationBar();
        }

        public void SetApplicationBar()
        {

            // Empties the bar first, so whatever AddApplicationBar adds starts from a clean bar.
            m_page.ApplicationBar.Buttons.Clear();
            m_page.ApplicationBar.MenuItems.Clear();

            m_page.AddApplicationBar();
        }

        public MainPage Page
        {
            get
            {
                return m_page;
            }
        }

        public int PageIndex
        {
            get
            {
                return m_pageIndex;
            }
        }

        void Initialize()
        {

            for (int i = 0; i < RowCount; i++)
            {
                RowDefinition def = new RowDefinition();
                def.Height = new GridLength(RowHeight);
                this.RowDefinitions.Add(def);
            }

            for (int i = 0; i < ColumnCount; i++)
            {
                ColumnDefinition def = new ColumnDefinition();
                // Star widths split the available width equally between the two columns.
                def.Width = new GridLength(1d, GridUnitType.Star);
                this.ColumnDefinitions.Add(def);
            }

             SolidColorBrush white = new SolidColorBrush(Colors.White);

             m_items = new Button[KeywordsCount];

             int num = 0;
            // Fills cells row by row, left then right. With 7 buttons that is rows 0–2 in full and
            // only the left cell of row 3; the early return skips the remaining cells.
            for(int i=0;i<RowCount;i++)
            {
                for(int j=0;j<ColumnCount;j++)
                {
                    

                    m_items[num] = new Button();
                    m_items[num].Foreground = white;
                    m_items[num].Click +=new RoutedEventHandler(OnBtnClick);
                    m_items[num].FontSize = 30;
                    m_items[num].Padding = new Thickness(0);
                    m_items[num].Content = KeywordsList[num];
                    m_items[num].BorderThickness = new Thickness(0);

                    this.Children.Add(m_items[num]);
                    Grid.SetRow(m_items[num], i);
                    Grid.SetColumn(m_items[num], j);

                    num++;
                    if (KeywordsCount == num)
                        return;


                }
            }
        }

        public void OnBtnClick(object sender ,RoutedEventArgs e)
        {
            Button btn = sender as Button;

            StringBuilder builder = new StringBuilder();
            // Uses the keyword shown on the clicked button as the query value.
            builder.Append("/FindBookPage.xaml?keyword=").Append(btn.Content);

            m_page.Top_Progress.RestoreLastText();

            m_page.NavigationService.Navigate(new Uri(builder.ToString(), UriKind.Relative));
        }

        void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            // Writes the trimmed text back into the box, then ignores empty or whitespace-only
            // input. The keyword is escaped so that spaces or & survive in the query string.
            m_page.keywordText.Text = m_page.keywordText.Text.Trim();
            if (0 == m_page.keywordText.Text.Length)
                return;

            StringBuilder builder = new StringBuilder();
            builder.Append("/FindBookPage.xaml?keyword=").Append(Uri.EscapeDataString(m_page.keywordText.Text));

            m_page.Top_Progress.RestoreLastText();
            m_page.NavigationService.Navigate(new Uri(builder.ToString(), UriKind.Relative));
        }

        void keywordText_KeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Enter == e.Key)
            {
                // Moving focus off the text box dismisses the on-screen keyboard before the same
                // trim, check and navigation as buttonSearch_Click.
                m_page.Focus();

                m_page.keywordText.Text = m_page.keywordText.Text.Trim();
                if (0 == m_page.keywordText.Text.Length)
                    return;

                StringBuilder builder = new StringBuilder();
                builder.Append("/FindBookPage.xaml?keyword=").Append(Uri.EscapeDataString(m_page.keywordText.Text));

                m_page.Top_Progress.RestoreLastText();
                m_page.NavigationService.Navigate(new Uri(builder.ToString(), UriKind.Relative));
            }
        }
    }
}
