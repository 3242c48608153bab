/*
 * Builds a translucent panel of reader font controls and keeps a working copy of font size, line
 * spacing, font family index and weight index. The constructor places fixed-position buttons and
 * two horizontal pick lists. LoadData then pulls the current values from the app's
 * StoreReadSetting and passes the chosen indices to the parent panel's HighlightSelectedItem. Each
 * button press or tap changes the working copy and raises FontSettingChanged with all four values,
 * so a listener can apply them at once. Nothing is written back to the settings until
 * StoreCurrentSetting is called, and IsChanged reports whether the working copy differs from the
 * stored settings.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;

using static bookutility.BookStoreImpl;

namespace WinphoneReader
{
    public class FontGrid : Grid
    {
        // Define a delegate type.
        public delegate void OnFontSettingChanged(int size, FontFamily family, int weight, double space);

        // Define an event based on that delegate.
        public event OnFontSettingChanged FontSettingChanged;

        /// <summary>
        /// Owning panel, whose HighlightSelectedItem marks the chosen entry in a list. LoadData
        /// returns early when it is null, which leaves the field defaults below in place.
        /// </summary>
        private FontSettingPanel m_parent = null;

        /// <summary>
        /// Order matters here. An entry's index is what m_selectedFontFamily holds and what is
        /// stored as fontFamily, so inserting or reordering entries changes which font a saved
        /// index selects.
        /// </summary>
        public List<FontInfo> FontInfoList = new List<FontInfo>();
        /// <summary>
        /// Same index rule as FontInfoList. Position 0 is the regular label and 1 the bold label,
        /// and that index is what the event and the settings carry as weight.
        /// </summary>
        public List<string> WeightInfoList = new List<string>();

        /// <summary>
        /// Working copy of the settings; these defaults are replaced by LoadData. Font size moves
        /// in steps of 1 within 16..50, and line spacing moves in steps of 0.1 within 0.2..1.2.
        /// </summary>
        private int m_selectedFontFamily = 0;
        private int m_selectedFontWeight = 0;
        private int m_fontSize = 24;
        private double m_lineSpace = 0.5;

        private Button buttonDecFont = new Button();
        private TextBlock textFontSize = new TextBlock();
        private Button buttonIncFont = new Button();

        private Button buttonDecLineSpace = new Button();
        private TextBlock textLineSpace = new TextBlock();
        private Button buttonIncLineSpace = new Button();

        private ScrollViewer scrollFonts = new ScrollViewer();
        private StackPanel panelFonts = new StackPanel();

        private ScrollViewer scrollWeights = new ScrollViewer();
        private StackPanel panelWeights = new StackPanel();

        /// <summary>
        /// Every control is placed by left and top margins inside the 395-high grid. This gives
        /// four rows at top offsets near 10, 90, 180 and 255, so moving a row means shifting its
        /// label, buttons and value text together.
        /// </summary>
        public FontGrid(FontSettingPanel parent)
        {
            m_parent = parent;

            this.Height = 395;
            this.VerticalAlignment = VerticalAlignment.Bottom;
            this.Background = new SolidColorBrush(Color.FromArgb(0xA0, 0x00, 0x00, 0x00));

            TextBlock textSize = new TextBlock();
            textSize.Text = "字号：";
            textSize.FontSize = 24;
            textSize.Margin = new Thickness(24, 30, 0, 0);
            textSize.VerticalAlignment = VerticalAlignment.Top;
            textSize.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textSize);

            buttonDecFont.Click += new RoutedEventHandler(buttonDecFont_Click);
            buttonDecFont.Content = "-";
            buttonDecFont.FontSize = 28;
            buttonDecFont.Margin = new Thickness(140, 10, 0, 0);
            buttonDecFont.Width = 90;
            buttonDecFont.Height = 70;
            buttonDecFont.BorderThickness = new Thickness(2);
            buttonDecFont.VerticalAlignment = VerticalAlignment.Top;
            buttonDecFont.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(buttonDecFont);

            // Placeholder text. LoadData replaces it with the stored font size when a parent is
            // given.
            textFontSize.Text = "20";
            textFontSize.FontSize = 20;
            textFontSize.Margin = new Thickness(260, 34, 0, 0);
            textFontSize.Width = 38;
            textFontSize.VerticalAlignment = VerticalAlignment.Top;
            textFontSize.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textFontSize);

            buttonIncFont.Click += new RoutedEventHandler(buttonIncFont_Click);
            buttonIncFont.Content = "+";
            buttonIncFont.FontSize = 28;
            buttonIncFont.Margin = new Thickness(310, 10, 0, 0);
            buttonIncFont.Width = 90;
            buttonIncFont.Height = 70;
            buttonIncFont.BorderThickness = new Thickness(2);
            buttonIncFont.VerticalAlignment = VerticalAlignment.Top;
            buttonIncFont.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(buttonIncFont);

            TextBlock textSpace = new TextBlock();
            textSpace.Text = "行距：";
            textSpace.FontSize = 24;
            textSpace.Margin = new Thickness(24, 107, 0, 0);
            textSpace.VerticalAlignment = VerticalAlignment.Top;
            textSpace.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textSpace);

            buttonDecLineSpace.Click += new RoutedEventHandler(buttonDecLineSpace_Click);
            buttonDecLineSpace.Content = "-";
            buttonDecLineSpace.FontSize = 28;
            buttonDecLineSpace.Margin = new Thickness(140, 90, 0, 0);
            buttonDecLineSpace.Width = 90;
            buttonDecLineSpace.Height = 70;
            buttonDecLineSpace.BorderThickness = new Thickness(2);
            buttonDecLineSpace.VerticalAlignment = VerticalAlignment.Top;
            buttonDecLineSpace.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(buttonDecLineSpace);

            textLineSpace.Text = "0.5";
            textLineSpace.FontSize = 20;
            textLineSpace.Margin = new Thickness(260, 109, 0, 0);
            textLineSpace.Width = 38;
            textLineSpace.VerticalAlignment = VerticalAlignment.Top;
            textLineSpace.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textLineSpace);

            buttonIncLineSpace.Click += new RoutedEventHandler(buttonIncLineSpace_Click);
            buttonIncLineSpace.Content = "+";
            buttonIncLineSpace.FontSize = 28;
            buttonIncLineSpace.Margin = new Thickness(310, 90, 0, 0);
            buttonIncLineSpace.Width = 90;
            buttonIncLineSpace.Height = 70;
            buttonIncLineSpace.BorderThickness = new Thickness(2);
            buttonIncLineSpace.VerticalAlignment = VerticalAlignment.Top;
            buttonIncLineSpace.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(buttonIncLineSpace);

            TextBlock textFont = new TextBlock();
            textFont.Text = "字体：";
            textFont.FontSize = 24;
            textFont.Margin = new Thickness(24, 185, 0, 0);
            textFont.VerticalAlignment = VerticalAlignment.Top;
            textFont.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textFont);

            scrollFonts.Height = 50;
            scrollFonts.Margin = new Thickness(115, 180, 10, 0);
            scrollFonts.VerticalAlignment = VerticalAlignment.Top;
            scrollFonts.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollFonts.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.Children.Add(scrollFonts);

            FontInfoList.Add(new FontInfo("Arial", "Arial"));
            FontInfoList.Add(new FontInfo("宋体", "SimSun"));
            FontInfoList.Add(new FontInfo("黑体", "Microsoft MHei"));

            panelFonts.Orientation = System.Windows.Controls.Orientation.Horizontal;
            scrollFonts.Content = panelFonts;

            // One tappable Border is added per font, in list order. A Border's position in
            // panelFonts therefore equals its Tag and its index in FontInfoList, which both
            // HighlightSelectedItem and the tap handler rely on.
            for (int i = 0; i < FontInfoList.Count; i++)
            {
                FontInfo fi = FontInfoList[i];

                Border itemBorder = new Border();
                itemBorder.BorderThickness = new Thickness(3);
                panelFonts.Children.Add(itemBorder);
                itemBorder.Margin = new Thickness(5, 0, 0, 5);
                itemBorder.Background = new SolidColorBrush(Color.FromArgb(0xA0, 0xC8, 0xC8, 0xC8));
                itemBorder.Tag = i;
                itemBorder.Tap += new EventHandler<GestureEventArgs>(OnFontFamilyTap);

                TextBlock itemText = new TextBlock();
                itemText.Margin = new Thickness(30, 0, 30, 0);
                itemText.VerticalAlignment = VerticalAlignment.Center;
                // Each entry is drawn in its own family, so the list previews every font.
                itemText.FontFamily = fi.Family;
                itemText.Text = fi.Name;
                itemBorder.Child = itemText;
            }

            TextBlock textWeight = new TextBlock();
            textWeight.Text = "风格：";
            textWeight.FontSize = 24;
            textWeight.Margin = new Thickness(24, 260, 0, 0);
            textWeight.VerticalAlignment = VerticalAlignment.Top;
            textWeight.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(textWeight);

            scrollWeights.Height = 50;
            scrollWeights.Margin = new Thickness(115, 255, 10, 0);
            scrollWeights.VerticalAlignment = VerticalAlignment.Top;
            scrollWeights.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollWeights.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.Children.Add(scrollWeights);

            WeightInfoList.Add("正常");
            WeightInfoList.Add("加粗");

            panelWeights.Orientation = System.Windows.Controls.Orientation.Horizontal;
            scrollWeights.Content = panelWeights;

            // Built the same way as the font list, with Tag equal to the index in WeightInfoList
            // and in panelWeights.
            for (int i = 0; i < WeightInfoList.Count; i++)
            {
                Border itemBorder = new Border();
                itemBorder.BorderThickness = new Thickness(3);
                panelWeights.Children.Add(itemBorder);
                itemBorder.Margin = new Thickness(5, 0, 0, 5);
                itemBorder.Background = new SolidColorBrush(Color.FromArgb(0xA0, 0xC8, 0xC8, 0xC8));
                itemBorder.Tag = i;
                itemBorder.Tap += new EventHandler<GestureEventArgs>(OnFontWeightTap);

                TextBlock itemText = new TextBlock();
                itemText.Margin = new Thickness(30, 0, 30, 0);
                itemText.VerticalAlignment = VerticalAlignment.Center;
                itemText.Text = WeightInfoList[i];
                itemBorder.Child = itemText;
            }

            // Runs last, after both panels are filled, because highlighting needs the Border
            // children to exist already.
            LoadData();
        }

        /// <summary>
        /// Copies the stored settings into the working copy and the visible controls. Spacing uses
        /// the "#0.0" format, so a stored 1 shows as 1.0 and 0.5 shows as 0.5.
        /// </summary>
        public void LoadData()
        {
            if (null == m_parent)
                return;

            StoreReadSetting readSetting = (Application.Current as App).ReadSetting;

            m_fontSize = readSetting.fontSize;
            textFontSize.Text = m_fontSize.ToString();

            m_lineSpace = readSetting.lineSpace;
            textLineSpace.Text = m_lineSpace.ToString("#0.0");

            m_selectedFontFamily = readSetting.fontFamily;
            m_parent.HighlightSelectedItem(m_selectedFontFamily, panelFonts);

            m_selectedFontWeight = readSetting.fontWeight;
            m_parent.HighlightSelectedItem(m_selectedFontWeight, panelWeights);
        }

        /// <summary>
        /// The tapped Border's Tag holds its list index, and that index becomes the selection. The
        /// event then carries the FontFamily object looked up from FontInfoList, while weight still
        /// travels as an index.
        /// </summary>
        public void OnFontFamilyTap(object sender, GestureEventArgs e)
        {
            Border td = (Border)sender;

            m_selectedFontFamily = (int)(td.Tag);
            m_parent.HighlightSelectedItem(m_selectedFontFamily, panelFonts);

            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
        }

        /// <summary>
        /// Same flow as OnFontFamilyTap, but for the weight list. The family argument is still
        /// resolved from the current family index.
        /// </summary>
        public void OnFontWeightTap(object sender, GestureEventArgs e)
        {
            Border td = (Border)sender;

            m_selectedFontWeight = (int)(td.Tag);
            m_parent.HighlightSelectedItem(m_selectedFontWeight, panelWeights);

            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
        }

        /// <summary>
        /// Lowers the size by one and returns whether it moved. At 16 or below it only disables the
        /// minus button and returns false, without raising the event. For example, from 17 it
        /// becomes 16, disables minus, re-enables plus, updates the text, raises FontSettingChanged
        /// and returns true.
        /// </summary>
        public bool DecFontSize()
        {
            if (m_fontSize <= 16)
            {
                buttonDecFont.IsEnabled = false;
                return false;
            }
            m_fontSize--;
            if (m_fontSize <= 16)
                buttonDecFont.IsEnabled = false;
            buttonIncFont.IsEnabled = true;
            textFontSize.Text = m_fontSize.ToString();
            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
            return true;
        }

        void buttonDecFont_Click(object sender, RoutedEventArgs e)
        {
            DecFontSize();
        }

        /// <summary>
        /// Mirror of DecFontSize with an upper bound of 50. From 49 it becomes 50 and disables
        /// plus, and a call made at 50 returns false with no event.
        /// </summary>
        public bool IncFontSize()
        {
            if (m_fontSize >= 50)
            {
                buttonIncFont.IsEnabled = false;
                return false;
            }
            m_fontSize++;
            if (m_fontSize >= 50)
                buttonIncFont.IsEnabled = false;
            buttonDecFont.IsEnabled = true;
            textFontSize.Text = m_fontSize.ToString();
            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
            return true;
        }

        void buttonIncFont_Click(object sender, RoutedEventArgs e)
        {
            IncFontSize();
        }

        /// <summary>
        /// Subtracts 0.1 and clamps the bottom: any result below 0.3 is set to exactly 0.2 and the
        /// minus button is disabled, so 0.2 is the floor. Repeated double subtraction can drift
        /// slightly off exact tenths. The snap and the "#0.0" display keep what is shown on one
        /// decimal. Plus is re-enabled on every press, and the event fires after clamping as well.
        /// </summary>
        void buttonDecLineSpace_Click(object sender, RoutedEventArgs e)
        {
            m_lineSpace -= 0.1;
            if (m_lineSpace < 0.3)
            {
                m_lineSpace = 0.2;
                buttonDecLineSpace.IsEnabled = false;
            }
            buttonIncLineSpace.IsEnabled = true;

            textLineSpace.Text = m_lineSpace.ToString("#0.0");

            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
        }

        /// <summary>
        /// Adds 0.1 and clamps the top: any result above 1.1 is set to exactly 1.2 and the plus
        /// button is disabled. For example, from 1.1 a press gives about 1.2, which exceeds 1.1 and
        /// is snapped to 1.2.
        /// </summary>
        void buttonIncLineSpace_Click(object sender, RoutedEventArgs e)
        {
            m_lineSpace += 0.1;
            if (m_lineSpace > 1.1)
            {
                m_lineSpace = 1.2;
                buttonIncLineSpace.IsEnabled = false;
            }
            buttonDecLineSpace.IsEnabled = true;

            textLineSpace.Text = m_lineSpace.ToString("#0.0");

            if (null != FontSettingChanged)
            {
                FontSettingChanged(m_fontSize, FontInfoList[m_selectedFontFamily].Family, m_selectedFontWeight, m_lineSpace);
            }
        }

        /// <summary>
        /// Compares the working copy field by field with the shared settings and returns true at
        /// the first difference. Unlike StoreCurrentSetting, it writes nothing.
        /// </summary>
        public bool IsChanged()
        {
            StoreReadSetting readSetting = (Application.Current as App).ReadSetting;

            if (m_fontSize != readSetting.fontSize)
                return true;

            if (m_lineSpace != readSetting.lineSpace)
                return true;

            if (m_selectedFontFamily != readSetting.fontFamily)
                return true;

            if (m_selectedFontWeight != readSetting.fontWeight)
                return true;

            return false;
        }

        /// <summary>
        /// Copies only the fields that differ into the shared StoreReadSetting. If any differed, it
        /// calls saveStoreReadSetting once, after all four checks. It returns the same answer
        /// IsChanged would have given just before the call.
        /// </summary>
        public bool StoreCurrentSetting()
        {
            bool isChanged = false;

            StoreReadSetting readSetting = (Application.Current as App).ReadSetting;
            if (m_fontSize != readSetting.fontSize)
            {
                readSetting.fontSize = m_fontSize;
                isChanged = true;
            }
            if (m_lineSpace != readSetting.lineSpace)
            {
                readSetting.lineSpace = m_lineSpace;
                isChanged = true;
            }
            if (m_selectedFontFamily != readSetting.fontFamily)
            {
                readSetting.fontFamily = m_selectedFontFamily;
                isChanged = true;
            }
            if (m_selectedFontWeight != readSetting.fontWeight)
            {
                readSetting.fontWeight = m_selectedFontWeight;
                isChanged = true;
            }

            if (isChanged)
                readSetting.saveStoreReadSetting();

            return isChanged;
        }
    }
}
