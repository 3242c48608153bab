/*
 * Builds a bottom-docked, semi-transparent grid with a slider for a light value from 0 to 160,
 * starting from the stored setting. Dragging or tapping the slider updates LightValue and raises
 * LightSettingChanged with each new integer value. FontSettingPanel reads LightValue when it hides
 * and saves it only if it differs from the setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using bookutility;

namespace WinphoneReader
{
    public class LightGrid : Grid
    {
        public int LightValue
        {
            get { return m_lightvalue; }
        }

        private int m_lightvalue = 0;

        private Slider sliderLight = new Slider();
        private FontSettingPanel m_parent = null;

        public delegate void OnLightSettingChanged(int value);

        public LightGrid(FontSettingPanel parent)
        {
            m_parent = parent;

            this.Height = 250;
            this.VerticalAlignment = VerticalAlignment.Bottom;
            this.Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0));

            TextBlock text = new TextBlock();
            text.Text = "亮度：";
            text.FontSize = 26;
            text.Margin = new Thickness(24, 0, 0, 180);
            text.VerticalAlignment = VerticalAlignment.Bottom;
            this.Children.Add(text);

            this.sliderLight.Height = 100;
            this.sliderLight.Margin = new Thickness(24, 0, 24, 80);
            this.sliderLight.VerticalAlignment = VerticalAlignment.Bottom;
            this.sliderLight.Minimum = 0;
            this.sliderLight.Maximum = 160;
            this.sliderLight.ValueChanged += OnValueChanged;
            this.sliderLight.Tap += OnSliderTap;

            this.Children.Add(this.sliderLight);

            LoadData();
        }

        /// <summary>
        /// Moves the thumb straight to the tapped spot. With ActualWidth 400 and a tap at X 100,
        /// the value becomes 160 * 100 / 400 = 40. Taps past the right edge use the maximum.
        /// Setting Value raises ValueChanged, which updates LightValue.
        /// </summary>
        private void OnSliderTap(object sender, GestureEventArgs e)
        {
            Point point = e.GetPosition(this.sliderLight);
            double value;
            if (point.X > this.sliderLight.ActualWidth)
                value = this.sliderLight.Maximum;
            else
                value = this.sliderLight.Maximum * point.X / this.sliderLight.ActualWidth;
            this.sliderLight.Value = value;
        }

        public void LoadData()
        {
            if (null == m_parent)
                return;
            m_lightvalue = ((App)(Application.Current)).ReadSetting.lightValue;
            // Assigning a value that differs from the slider's current one fires OnValueChanged,
            // which keeps m_lightvalue in step.
            sliderLight.Value = m_lightvalue;
        }

        public event OnLightSettingChanged LightSettingChanged;
        public void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 39.9 is kept as 39.
            m_lightvalue = (int)e.NewValue;
            if (null != LightSettingChanged)
                LightSettingChanged(m_lightvalue);
        }
    }
}
