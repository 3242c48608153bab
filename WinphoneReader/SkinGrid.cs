/*
 * Offers a row of colour themes for the reader and saves the choice as soon as it is tapped.
 * SkinInfo pairs a theme label with a text brush and a background brush. SkinGrid shows each theme
 * as a swatch painted in its own colours and highlights the stored selection through the parent
 * panel. On a tap it writes the new index into the app's StoreReadSetting, saves it and raises
 * SkinSettingChanged with that index.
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
    /// <summary>
    /// Read-only theme entry. The brushes are built once in the constructor, so the same brush
    /// objects are handed out by ForeColor and BackColor on every call.
    /// </summary>
    public class SkinInfo
    {
        private string m_name;
        private SolidColorBrush m_foreColor;
        private SolidColorBrush m_backColor;

        public SkinInfo(string name, Color foreColor, Color backColor)
        {
            m_name = name;
            m_foreColor = new SolidColorBrush(foreColor);
            m_backColor = new SolidColorBrush(backColor);
        }

        public String Name
        {
            get { return m_name; }
        }

        public SolidColorBrush ForeColor
        {
            get { return m_foreColor; }
        }

        public SolidColorBrush BackColor
        {
            get { return m_backColor; }
        }
    }

    public class SkinGrid : Grid
    {
        // Define a delegate type.
        public delegate void OnSkinSettingChanged(int value);

        // Define an event based on that delegate.
        public event OnSkinSettingChanged SkinSettingChanged;

        /// <summary>
        /// Index into SkinInfoList of the current theme. It is the same number that is stored as
        /// skinIndex.
        /// </summary>
        public int SkinValue
        {
            get { return m_selectedSkinIndex; }
        }

        StackPanel panelSkins = new StackPanel();
        /// <summary>
        /// Order defines the saved skinIndex values, so entries must keep their positions for a
        /// stored choice to keep meaning the same theme.
        /// </summary>
        public List<SkinInfo> SkinInfoList = new List<SkinInfo>();

        private int m_selectedSkinIndex = 0;

        private FontSettingPanel m_parent = null;

        /// <summary>
        /// The label and the list are anchored to the bottom of the 250-high grid, and their bottom
        /// margins of 190 and 105 set how high each sits.
        /// </summary>
        public SkinGrid(FontSettingPanel parent)
        {
            m_parent = parent;

            this.Height = 250;
            this.VerticalAlignment = VerticalAlignment.Bottom;
            this.Background = new SolidColorBrush(Color.FromArgb(0xA0, 0x00, 0x00, 0x00));

            TextBlock textSkin = new TextBlock();
            textSkin.Text = "主题模式：";
            textSkin.FontSize = 26;
            textSkin.Margin = new Thickness(24, 0, 0, 190);
            textSkin.VerticalAlignment = VerticalAlignment.Bottom;
            this.Children.Add(textSkin);

            ScrollViewer scrollSkins = new ScrollViewer();
            scrollSkins.Height = 60;
            scrollSkins.Margin = new Thickness(24, 0, 24, 105);
            scrollSkins.VerticalAlignment = VerticalAlignment.Bottom;
            scrollSkins.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollSkins.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.Children.Add(scrollSkins);

            SkinInfoList.Add(new SkinInfo("标准文档", Colors.Black, Colors.LightGray));
            SkinInfoList.Add(new SkinInfo("咖啡情调", Color.FromArgb(0xFF, 99, 66, 33), Color.FromArgb(0xFF, 180, 165, 138)));
            SkinInfoList.Add(new SkinInfo("古色沉香", Colors.Black, Color.FromArgb(0xFF, 140, 120, 90)));
            SkinInfoList.Add(new SkinInfo("宁静夜晚", Colors.LightGray, Colors.Black));
            SkinInfoList.Add(new SkinInfo("绿色森林", Color.FromArgb(0xFF, 190, 231, 208), Color.FromArgb(0xFF, 10, 77, 53)));
            SkinInfoList.Add(new SkinInfo("蔚蓝大海", Color.FromArgb(0xFF, 190, 231, 208), Color.FromArgb(0xFF, 15, 103, 104)));
            SkinInfoList.Add(new SkinInfo("梦幻紫絮", Color.FromArgb(0xFF, 230, 216, 238), Color.FromArgb(0xFF, 100, 90, 120)));

            panelSkins.Orientation = System.Windows.Controls.Orientation.Horizontal;
            scrollSkins.Content = panelSkins;

            for (int i = 0; i < SkinInfoList.Count; i++)
            {
                SkinInfo si = SkinInfoList[i];

                Border itemBorder = new Border();
                itemBorder.BorderThickness = new Thickness(3);
                panelSkins.Children.Add(itemBorder);
                itemBorder.Margin = new Thickness(5, 0, 0, 5);
                // Each swatch uses the theme's own background and text brushes, so the row
                // previews every theme.
                itemBorder.Background = si.BackColor;
                // Tag holds the list index, which matches the Border's position in panelSkins and
                // is what HighlightSelectedItem receives.
                itemBorder.Tag = i;
                itemBorder.Tap += new EventHandler<GestureEventArgs>(OnBorderTap);

                TextBlock itemText = new TextBlock();
                itemText.Margin = new Thickness(10, 0, 10, 0);
                itemText.Foreground = si.ForeColor;
                itemText.VerticalAlignment = VerticalAlignment.Center;
                itemText.Text = si.Name;
                itemBorder.Child = itemText;
            }

            LoadData();
        }

        /// <summary>
        /// Reads the stored skinIndex and highlights that swatch. With a null parent, the index
        /// stays 0 and nothing is highlighted.
        /// </summary>
        public void LoadData()
        {
            if (null == m_parent)
                return;

            StoreReadSetting readSetting = (Application.Current as App).ReadSetting;
            m_selectedSkinIndex = readSetting.skinIndex;
            m_parent.HighlightSelectedItem(m_selectedSkinIndex, panelSkins);
        }

        /// <summary>
        /// Unlike FontGrid, this persists the choice immediately. The index is written to the
        /// shared settings and saved before listeners are notified, so a SkinSettingChanged handler
        /// already sees the updated settings.
        /// </summary>
        public void OnBorderTap(object sender, GestureEventArgs e)
        {
            Border td = (Border)sender;

            m_selectedSkinIndex = (int)(td.Tag);
            m_parent.HighlightSelectedItem(m_selectedSkinIndex, panelSkins);

            StoreReadSetting readSetting = (Application.Current as App).ReadSetting;
            readSetting.skinIndex = m_selectedSkinIndex;
            readSetting.saveStoreReadSetting();

            if (null != SkinSettingChanged)
            {
                SkinSettingChanged(SkinValue);
            }
        }
    }
}
