using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using bookutility;


namespace WinphoneReader
{
    public class BookIconItem : BookShelfItem
    {
        private IconShelf m_shelf;
        int m_updateCount = 0;
        public const int m_horizontalmargin = (IconShelf.ColumnWidth - 120) / 2;

        private TextBlock m_updateTextBlock = new TextBlock();
        public BookIconItem(ShelfPage parent, IconShelf shelf)
            : base(parent)
        {
            m_shelf = shelf;

            this.Width = IconShelf.ColumnWidth;
            this.Height = IconShelf.RowHeight;

            m_bookicon.Margin = new System.Windows.Thickness(m_horizontalmargin, 15, m_horizontalmargin, 60);
            m_bookicon.Width = 120;
            m_bookicon.Height = 140;
            m_bookicon.Stretch = Stretch.Fill;
            m_bookicon.Source = DataCache.getInstance().DownloadingBitmap;
            Children.Add(m_bookicon);

            this.m_bookstat.Margin = new System.Windows.Thickness(m_horizontalmargin - 8, 140, m_horizontalmargin + 8, 15);
            this.m_bookstat.HorizontalAlignment = HorizontalAlignment.Right;
            this.m_bookstat.VerticalAlignment = VerticalAlignment.Center;
            Children.Add(m_bookstat);

            m_bookname.Width = 150;
            m_bookname.Height = 24;
            m_bookname.HorizontalAlignment = HorizontalAlignment.Center;
            m_bookname.VerticalAlignment = VerticalAlignment.Bottom;
            m_bookname.TextTrimming = TextTrimming.WordEllipsis;
            m_bookname.TextAlignment = TextAlignment.Center;
            m_bookname.FontSize = 14;            
            Children.Add(m_bookname);

            m_updateTextBlock.Margin = new System.Windows.Thickness(m_horizontalmargin - 4, 0, m_horizontalmargin + 4, 0);
            m_updateTextBlock.Foreground = m_parent.Green_Brush;
            m_updateTextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_updateTextBlock.TextAlignment = TextAlignment.Center;
            m_updateTextBlock.FontSize = 48;
        }
        public override void showUpdateCount()
        {
            if (m_bookinfo.hasupdate)
            {
                this.m_bookstat.Visibility = Visibility.Collapsed;
            }
        }
        public void Initialize(BookStore.BookView bookinfo)
        {
            SetItemInfo(bookinfo);
        }
        public void SetItemInfo(BookStore.BookView bookinfo)
        {
            m_bookinfo = bookinfo;
            showBookstat();
            showBookname();
        }

        public override void changeUpdateProgress(int count, int current)
        {
            m_updateCount = count;
            m_updateTextBlock.Text = current.ToString();
            this.m_bookstat.Visibility = Visibility.Collapsed;

            if (!this.Children.Contains(m_updateTextBlock))
            {
                this.Children.Add(m_updateTextBlock);
            }
            m_updateTextBlock.Visibility = Visibility.Visible;

            if (count <= 0)
                m_updateTextBlock.Foreground = m_parent.Gray_Brush;
            else
                m_updateTextBlock.Foreground = m_parent.Red_Brush;
            
        }

        public override void stopUpdateProgress()
        {
            m_updateCount = m_bookinfo.updatechaptercount;
            if (m_updateCount <= 0)
                m_updateTextBlock.Foreground = m_parent.Gray_Brush;
            else
                m_updateTextBlock.Foreground = m_parent.Red_Brush;

            m_updateTextBlock.Text = m_updateCount.ToString();
            if (m_updateCount <= 0)
                m_updateTextBlock.Visibility = Visibility.Collapsed;
            
            showBookstatNoUpdate();
        }
        protected override void hideUpdateProgress()
        {   
            m_updateTextBlock.Foreground = m_parent.Red_Brush;
            m_updateTextBlock.Visibility = Visibility.Collapsed;
            showBookstatNoUpdate();
        }
    }
}
