/*
 * Lays out a ranking page as a 4 by 3 grid of cover images, each taken from DataCache.rankhotnames
 * in order. Tapping an image navigates to RankViewPage with that image's index in the query
 * string. Each instance listens for MainPage's page-selection event. When its own index is
 * selected, it resets the application bar.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using bookutility;
using System.Text;

namespace WinphoneReader
{
    public class RankPage : Grid
    {
        public const int RowCount = 4;
        public const int ColumnCount = 3;
        /// <summary>
        /// 4 rows of 148 give the 592 height set in the constructor.
        /// </summary>
        public const int RowHeight = 148;

        public MainPage Page
        {
            get { return m_page; }
        }

        public int PageIndex
        {
            get { return m_pageIndex; }
        }

        private int m_pageIndex = 0;
        private MainPage m_page = null;

        private Image[][] m_items = null;

        public RankPage(MainPage page, int index)
        {
            m_page = page;
            m_pageIndex = index;
            
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.Height = 592;
            this.Margin = new Thickness(0, 10, 0, 0);

            // Every RankPage registers on the same MainPage event. OnPageSelectionChanged ignores
            // indexes other than its own.
            m_page.PageSelectionChanged += OnPageSelectionChanged;
            Initialize();
        }

        public void OnPageSelectionChanged(int index)
        {
            if (m_pageIndex != index)
                return;
            SetApplicationBar();
        }

        /// <summary>
        /// Clearing first means AddApplicationBar fills an empty bar instead of appending to
        /// another page's buttons.
        /// </summary>
        public void SetApplicationBar()
        {
            m_page.ApplicationBar.Buttons.Clear();
            m_page.ApplicationBar.MenuItems.Clear();
            m_page.AddApplicationBar();
        }

        private void Initialize()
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
                def.Width = new GridLength(1, GridUnitType.Star);
                this.ColumnDefinitions.Add(def);
            }

            // Fills cells row by row with a running index, so row 1, column 2 gets index 5. That
            // index picks the rankhotnames entry and becomes the image's Tag. Filling stops once
            // RANK_ALL_COUNT is reached, leaving later array slots null and off the grid.
            m_items = new Image[RowCount][];
            int index = 0;
            for (int i = 0; i < RowCount; i++)
            {
                m_items[i] = new Image[ColumnCount];

                for (int j = 0; j < ColumnCount; j++)
                {
                    m_items[i][j] = new Image();
                    m_items[i][j].Margin = new Thickness(0);
                    m_items[i][j].Tap += OnTap;
                    m_items[i][j].Source = new BitmapImage(new Uri(DataCache.rankhotnames[index].iconpath, UriKind.Relative));
                    m_items[i][j].Stretch = Stretch.Fill;
                    m_items[i][j].Tag = index;
                    this.Children.Add(m_items[i][j]);

                    Grid.SetRow(m_items[i][j], i);
                    Grid.SetColumn(m_items[i][j], j);

                    index++;
                    if (index >= DataCache.RANK_ALL_COUNT)
                        return;
                }
            }
        }

        /// <summary>
        /// The tapped image's Tag goes into the query. For example, Tag 5 gives
        /// /RankViewPage.xaml?index=5, which RankViewPage reads in OnNavigatedTo.
        /// </summary>
        public void OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Image img = (Image)sender;
            StringBuilder uri = new StringBuilder();

            uri.Append("/RankViewPage.xaml?index=").Append(img.Tag);
            m_page.Top_Progress.RestoreLastText();
            m_page.NavigationService.Navigate(new Uri(uri.ToString(), UriKind.Relative));
        }
    }
}
