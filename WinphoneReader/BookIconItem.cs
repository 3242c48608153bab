/*
 * Builds one book tile for an icon-style shelf: a cover image, a status element, a name strip on a
 * translucent black band, a hidden progress bar and a round badge showing the count of new
 * chapters. The constructor sizes the tile from the shelf's row and column sizes. Initialize must
 * then be called once to add the child elements and fill them through SetItemInfo, which can be
 * called again later to show refreshed book data. During an update the badge turns green and the
 * bar shows percent done. stopUpdateProgress or hideUpdateProgress turn the badge back to red and
 * collapse the bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Shapes;
using bookutility;

namespace WinphoneReader
{
    public class BookIconItem:BookShelfItem
    {
        private IconShelf m_shelf = null;

        Grid m_nameGrid = new Grid();

  
        Grid m_updateGrid = new Grid();
        Ellipse m_updateGeometry = new Ellipse();
        TextBlock m_updateCount = new TextBlock();
        ProgressBar m_updateBar = new ProgressBar();

      
        public BookIconItem(ShelfPage parent, IconShelf shelf)
            :base(parent)
        {
            m_shelf = shelf;

            this.Height = IconShelf.RowHeight;
            this.Width = IconShelf.ColumnWidth;

            // A transparent background, unlike a null one, lets the whole tile area receive touch
            // input rather than only its drawn children.
            this.Background = new SolidColorBrush(Colors.Transparent);
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.FlowDirection = FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Children are added in order: cover, status, name strip, progress bar, badge. No rows or
        /// columns are defined, so they share one cell and later ones draw on top, and the badge
        /// overlays the cover's top-left corner. Call this only once per tile, since each element
        /// can have just one parent.
        /// </summary>
        public void Initialize(BookStore.BookView bookinfo)
        {
            //            bookicon
            m_bookicon.Margin = new Thickness(8, 12, 12, 12);
            m_bookicon.Stretch = Stretch.Fill;
            // Starts with the cache's downloading bitmap as a placeholder image.
            m_bookicon.Source = bookutility.DataCache.getInstance().DownloadingBitmap;
            this.Children.Add(m_bookicon);


            //            bookstat
            m_bookstat.Margin = new Thickness(60, 50, 5, 0);
            this.Children.Add(m_bookstat);

            //            bookname
            m_bookname.FontSize = 24;
            m_bookname.Foreground = new SolidColorBrush(Colors.White);

            m_nameGrid.Margin = new Thickness(8, 137, 12,12);
            // An alpha of 160 out of 255 gives roughly 63% opaque black, so the white name stays
            // readable over the cover.
            m_nameGrid.Background = new SolidColorBrush(Color.FromArgb(160,0,0,0));
            m_nameGrid.Children.Add(m_bookname);

            this.Children.Add(m_nameGrid);

            //           update progress
            m_updateBar.Margin = new Thickness(1,170,1,2);
            m_updateBar.Padding = new Thickness(0.5);
            m_updateBar.Foreground = m_parent.Green_Brush;
            m_updateBar.Background = new SolidColorBrush(Colors.LightGray);
            m_updateBar.Height = 12;
            // Hidden until changeUpdateProgress runs; its 0–100 range matches the percent computed
            // there.
            m_updateBar.Visibility = Visibility.Collapsed;
            m_updateBar.IsIndeterminate = false;
            m_updateBar.Minimum = 0;
            m_updateBar.Maximum = 100;

            this.Children.Add(m_updateBar);

            //             update count
            m_updateGrid.Margin = new Thickness(-6,-2,0,0);
            m_updateGrid.Height = 50;
            m_updateGrid.Width = 50;
            m_updateGrid.VerticalAlignment = VerticalAlignment.Top;
            m_updateGrid.HorizontalAlignment = HorizontalAlignment.Left;

            m_updateGeometry.Width = 35;
            m_updateGeometry.Height = 35;
            m_updateGeometry.VerticalAlignment = VerticalAlignment.Center;
            m_updateGeometry.HorizontalAlignment = HorizontalAlignment.Center;
            m_updateGeometry.Fill = m_parent.Red_Brush;
            m_updateGeometry.Stroke = new SolidColorBrush(Colors.White);
            m_updateGeometry.StrokeThickness = 2;

            m_updateCount.FontSize = 14;
            m_updateCount.Foreground = new SolidColorBrush(Colors.White);
            m_updateCount.VerticalAlignment = VerticalAlignment.Center;
            m_updateCount.HorizontalAlignment = HorizontalAlignment.Center;

            m_updateGrid.Children.Add(m_updateGeometry);
            m_updateGrid.Children.Add(m_updateCount);

            this.Children.Add(m_updateGrid);

            SetItemInfo(bookinfo);

         }

        public void SetItemInfo(BookStore.BookView bookinfo)
        {
            m_bookinfo = bookinfo;
            showBookstat();
            showBookname();
            showUpdateCount();
        }
      
        /// <summary>
        /// Called from SetItemInfo and from each progress method, so the badge keeps following the
        /// current m_bookinfo.
        /// </summary>
        public override void showUpdateCount()
        {
            if (m_bookinfo.hasupdate)
            {
                m_updateGrid.Visibility = Visibility.Visible;
                m_updateCount.Text = m_bookinfo.updatechaptercount.ToString();
            }
            else
                m_updateGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Turns the badge green and fills the bar to current/count as a percent. For example,
        /// count 8 and current 2 give 2*100/8 = 25. The 100d makes the division floating point, so
        /// 1 of 3 gives 33.3 rather than 33. A count of 0 fills the bar to its maximum instead of
        /// dividing by zero.
        /// </summary>
        public override void changeUpdateProgress(int count, int current)
        {
            m_updateGeometry.Fill = m_parent.Green_Brush;
            showUpdateCount();
            m_updateBar.Visibility = Visibility.Visible;
            if (0 == count)
                m_updateBar.Value = m_updateBar.Maximum;
            else
                m_updateBar.Value = current * 100d / count;
        }

        /// <summary>
        /// Ends an update: restores the red badge, hides the bar and refreshes both the badge and
        /// the status from m_bookinfo.
        /// </summary>
        public override void stopUpdateProgress()
        {
            m_updateGeometry.Fill = m_parent.Red_Brush;
            m_updateBar.Visibility = Visibility.Collapsed;
            showUpdateCount();
            showBookstat();
        }

        /// <summary>
        /// Same as stopUpdateProgress except that the status display is left as it is.
        /// </summary>
        protected override void hideUpdateProgress()
        {
            m_updateGeometry.Fill = m_parent.Red_Brush;
            m_updateBar.Visibility = Visibility.Collapsed;
            showUpdateCount();
        }
    }
}
