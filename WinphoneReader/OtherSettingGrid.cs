/*
 * Builds a bottom-docked grid holding a toggle for the flip animation and a horizontal row of
 * selectable flip-effect options. LoadData fills both from the stored read setting and highlights
 * the stored effect through the parent's HighlightSelectedItem. Taps change only the local
 * selection. FontSettingPanel.Hide later reads FlipOpen and FlipType and saves them if they
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using bookutility;
using Microsoft.Phone.Controls;

namespace WinphoneReader
{
    public class OtherSettingGrid : Grid
    {
        /// <summary>
        /// Reads the toggle's nullable state directly. LoadData assigns it a bool during
        /// construction, so it holds a value from then on.
        /// </summary>
        public bool FlipOpen
        {
            get { return flipSwitch.IsChecked.Value; }
        }
        public int FlipType
        {
            get { return m_selectedFlipType; }
        }

        private FontSettingPanel m_parent = null;
        private ToggleSwitch flipSwitch = null;

        public List<String> FlipTypeList = new List<String>();

        private ScrollViewer scrollFliptypes = new ScrollViewer();
        private StackPanel panelFliptypes = new StackPanel();
        /// <summary>
        /// Index into FlipTypeList of the chosen effect. It matches the Tag of that option's
        /// Border.
        /// </summary>
        private int m_selectedFlipType = 0;

        public OtherSettingGrid(FontSettingPanel parent)
        {
            m_parent = parent;

            this.Height = 280;
            this.VerticalAlignment = VerticalAlignment.Bottom;
            this.Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0));

            // The toolkit namespace mapping lets XamlReader resolve the ToggleSwitch type from the
            // toolkit assembly at runtime.
            string xaml = "<toolkit:ToggleSwitch   \r\n            xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"   \r\n            xmlns:toolkit=\"clr-namespace:Microsoft.Phone.Controls;assembly=Microsoft.Phone.Controls.Toolkit\"\r\n                Header=\"翻页动画\" Margin=\"15,10,24,0\" VerticalAlignment=\"Top\" >\r\n            </toolkit:ToggleSwitch>";

            this.flipSwitch = (ToggleSwitch)(System.Windows.Markup.XamlReader.Load(xaml));
            this.Children.Add(this.flipSwitch);

            TextBlock text = new TextBlock();
            text.Text = "翻页效果：";
            text.FontSize = 24;
            text.Margin = new Thickness(24, 130, 0, 0);
            text.VerticalAlignment = VerticalAlignment.Top;
            text.HorizontalAlignment = HorizontalAlignment.Left;
            this.Children.Add(text);

            this.scrollFliptypes.Height = 50;
            // The left margin of 170 places the option row to the right of the label at margin 24.
            this.scrollFliptypes.Margin = new Thickness(170, 125, 10, 0);
            this.scrollFliptypes.VerticalAlignment = VerticalAlignment.Top;
            this.scrollFliptypes.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.scrollFliptypes.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.Children.Add(scrollFliptypes);

            FlipTypeList.Add("堆叠");
            FlipTypeList.Add("平铺");

            panelFliptypes.Orientation = Orientation.Horizontal;
            scrollFliptypes.Content = panelFliptypes;

            // Adds one tappable Border per entry. Its Tag is the list index, so a tap maps back to
            // a flip type. For example, the second entry gets Tag 1.
            for (int i = 0; i < FlipTypeList.Count; i++)
            {
                Border border = new Border();
                border.BorderThickness = new Thickness(3);
                panelFliptypes.Children.Add(border);

                border.Margin = new Thickness(5, 0, 0, 5);
                border.Background = new SolidColorBrush(Color.FromArgb(160, 200, 200, 200));
                border.Tag = i;
                border.Tap += OnFlipTypeTap;

                TextBlock t = new TextBlock();
                t.Margin = new Thickness(30, 0, 30, 0);
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Text = this.FlipTypeList[i];

                border.Child = t;
            }

            LoadData();
        }

        /// <summary>
        /// Copies the stored switch state and flip type into the controls and outlines the stored
        /// type.
        /// </summary>
        public void LoadData()
        {
            if (null == m_parent)
                return;
            bookutility.BookStoreImpl.StoreReadSetting setting = ((App)(Application.Current)).ReadSetting;
            flipSwitch.IsChecked = setting.flipOpen;
            m_selectedFlipType = setting.flipType;
            m_parent.HighlightSelectedItem(m_selectedFlipType, panelFliptypes);
        }

        /// <summary>
        /// Changes only the local selection and outline. Nothing is saved until
        /// FontSettingPanel.Hide compares FlipType with the setting.
        /// </summary>
        public void OnFlipTypeTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Border b = (Border)sender;
            m_selectedFlipType = (int)(b.Tag);
            m_parent.HighlightSelectedItem(m_selectedFlipType, panelFliptypes);
        }
    }
}
