/*
 * Provides one shared settings overlay that shows one of four child grids at a time: font, skin,
 * light or other settings. Show swaps the displayed grid by index. Hide copies the open grid's
 * values into the app's read setting, then collapses the panel. Show calls Hide before switching,
 * so leaving a grid always passes through this save step. The grids reach the shared TextPaging
 * and the highlight helper through the parent they receive.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using bookutility;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;

namespace WinphoneReader
{
    public class FontSettingPanel : UserControl
    {
        /// <summary>
        /// Returns null until iniInstance has run.
        /// </summary>
        public static FontSettingPanel getInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// Only the first call builds the panel. Later calls return the existing one and ignore
        /// their textPaging argument.
        /// </summary>
        public static FontSettingPanel iniInstance(TextPaging textPaging)
        {
            if (null == s_instance)
                s_instance = new FontSettingPanel(textPaging);
            return s_instance;
        }

        public TextPaging MyTextPaging
        {
            get { return m_textPaging; }
        }

        public List<FontInfo> FontList
        {
            get { return m_fontGrid.FontInfoList; }
        }
        public List<SkinInfo> SkinList
        {
            get { return m_skinGrid.SkinInfoList; }
        }

        public FontGrid MyFontGrid
        {
            get { return m_fontGrid; }
        }
        public SkinGrid MySkinGrid
        {
            get { return m_skinGrid; }
        }
        public LightGrid MyLightGrid
        {
            get { return m_lightGrid; }
        }
        public OtherSettingGrid MyOtherSettingGrid
        {
            get { return m_otherSettingGrid; }
        }

        private static FontSettingPanel s_instance = null;

        /// <summary>
        /// -1 means no grid is shown. Show maps 0 to 3 to the font, skin, light and other-setting
        /// grids.
        /// </summary>
        private int m_panelIndex = -1;
        private TextPaging m_textPaging = null;
        private FontGrid m_fontGrid = null;
        private SkinGrid m_skinGrid = null;
        private LightGrid m_lightGrid = null;
        private OtherSettingGrid m_otherSettingGrid = null;

        /// <summary>
        /// LightGrid and OtherSettingGrid read their starting values from App.ReadSetting in their
        /// constructors, so that setting must exist before the panel is created.
        /// </summary>
        public FontSettingPanel(TextPaging textPaging)
        {
            m_textPaging = textPaging;

            this.Background = new SolidColorBrush(Colors.Transparent);
            this.Visibility = Visibility.Collapsed;

            m_fontGrid = new FontGrid(this);
            m_skinGrid = new SkinGrid(this);
            m_lightGrid = new LightGrid(this);
            m_otherSettingGrid = new OtherSettingGrid(this);
        }

        public void Show(int panelIndex)
        {
            // Asking for the index already shown does nothing, so its grid is neither saved nor
            // switched.
            if (m_panelIndex == panelIndex)
                return;

            // Hiding first lets the outgoing grid's values reach the settings before its content
            // is replaced.
            if (-1 != m_panelIndex)
                Hide();
            
            m_panelIndex = panelIndex;
        
            if (0 == m_panelIndex)
            {
                this.Content = m_fontGrid;
                this.Visibility = Visibility.Visible;
                return;
            }
     
            if (1 == m_panelIndex)
            {
                this.Content = m_skinGrid;
                this.Visibility = Visibility.Visible;
                return;
            }
           
            if (2 == m_panelIndex)
            {
                this.Content = m_lightGrid;
                this.Visibility = Visibility.Visible;
                return;
            }

            if (3 == m_panelIndex)
            {
                this.Content = m_otherSettingGrid;
                this.Visibility = Visibility.Visible;
                return;
            }

            // Any other index, for example 4, leaves the panel collapsed with index -1. Any
            // previous grid has already been saved by Hide.
            m_panelIndex = -1;
            this.Visibility = Visibility.Collapsed;
        }

        public int PanelIndex
        {
            get { return m_panelIndex; }
        }

        /// <summary>
        /// Copies the open grid's values into the shared read setting only where they differ. b
        /// records whether any copy happened, so the setting is saved once and only on a change.
        /// Index 0 or -1 copies nothing.
        /// </summary>
        public void Hide()
        {
            bool b = false;
            bookutility.BookStoreImpl.StoreReadSetting setting = ((App)(Application.Current)).ReadSetting;
            if (1 == m_panelIndex)
            {
                if (setting.skinIndex != MySkinGrid.SkinValue)
                {
                    b = true;
                    setting.skinIndex = MySkinGrid.SkinValue;
                }
            }
            else if (2 == m_panelIndex)
            {
                if (setting.lightValue != MyLightGrid.LightValue)
                {
                    b = true;
                    setting.lightValue = MyLightGrid.LightValue;
                }
            }
            else if (3 == m_panelIndex)
            {
                if (setting.flipOpen != MyOtherSettingGrid.FlipOpen)
                {
                    b = true;
                    setting.flipOpen = MyOtherSettingGrid.FlipOpen;
                }
                if (setting.flipType != MyOtherSettingGrid.FlipType)
                {
                    b = true;
                    setting.flipType = MyOtherSettingGrid.FlipType;
                }

            }
            
            if (b)
                setting.saveStoreReadSetting();

            m_panelIndex = -1;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Every child of panel must be a Border whose Tag holds an int, or the cast throws. The
        /// Border whose Tag equals index gets a red outline and all others white. For example,
        /// index 1 in a two-item row marks the second item.
        /// </summary>
        public void HighlightSelectedItem(int index, StackPanel panel)
        {
            foreach (Border border in panel.Children)
            {
                if (index == (int)(border.Tag))
                    border.BorderBrush = new SolidColorBrush(Colors.Red);
                else
                    border.BorderBrush = new SolidColorBrush(Colors.White);
            }

        }
    }
}
