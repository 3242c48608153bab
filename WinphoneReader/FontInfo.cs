/*
 * Pairs a display name with a FontFamily built from a font name string; both are set once in the
 * constructor and exposed read-only.
 */
using System.Windows.Media;

namespace WinphoneReader
{
    public class FontInfo
    {
        private string m_fontName;
        private FontFamily m_fontFamily;

       public FontInfo(string name, string fontname)
        {
            m_fontName = name;
            m_fontFamily = new FontFamily(fontname);
        }

        public string Name
        {
            get { return m_fontName; }
        }

        public FontFamily Family
        {
            get { return m_fontFamily; }
        }
    }
}
