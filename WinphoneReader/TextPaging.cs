/*
 * Splits a chapter string made of <p>…</p> paragraphs into fixed-size pages of text lines, renders
 * pages to bitmaps and animates page turns inside a Grid. Initialize measures one glyph to fix
 * characters per line, lines per page and margins, and MakePages depends on those counts, which
 * start at zero. Three PageBitmap slots hold the previous, current and next page images; each
 * committed flip shifts them one step and renders the newly exposed neighbour. Drags run
 * MoveByMouseStart, MoveByMouse, MoveByMouseEnd, while FlipForward and FlipBackward turn pages
 * directly; both paths end in OnStoryCompleted or a direct slot shift, followed by
 * MyPage.OnFlipPageCallback. At a chapter edge ChangeChapter paginates the new text and renumbers
 * the slots so they stay adjacent across the boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bookutility;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using StoreReadSetting = bookutility.BookStoreImpl.StoreReadSetting;

namespace WinphoneReader
{
    /// <summary>
    /// Grid whose children are the back image, the front image and the dimming layer; every
    /// page-turn effect is a TranslateTransform on the two images.
    /// </summary>
    public class TextPaging : Grid
    {
        /// <summary>
        /// Seconds, used by every DoubleAnimation in both flip directions.
        /// </summary>
        public const double AnimationDuration = 0.3;//动画时间
        /// <summary>
        /// Drag distance in pixels at which MoveByMouseEnd commits a flip; a release whose absolute
        /// distance is below 101 rolls back instead.
        /// </summary>
        public const int Flip_Min_Margin = 101;//翻页的最小值
        /// <summary>
        /// Host page supplying the size, chapter navigation and the flip callback.
        /// </summary>
        private BookContentPage m_page = null;
        public BookContentPage MyPage { get { return m_page; } set { m_page = value; } }
        /// <summary>
        /// None means idle, and FlipForward and FlipBackward do nothing unless the state is None.
        /// Forward and Backward mark a running animation and tell OnStoryCompleted which way to
        /// shift the slots; Movestart and Moving track a drag.
        /// </summary>
        public enum FlipDirection
        {
            None,
            Forward,
            Backward,
            Movestart,
            Moving,
        }
        /// <summary>
        /// Lines of one page plus the half-open range [m_startPos, m_endPos) of raw content offsets
        /// it covers, tags included; SetCurrentPagePos searches these ranges.
        /// </summary>
        private class TextPage//一页文字内容
        {
            public List<string> m_lineList = new List<string>();
            public int m_startPos = -1;
            public int m_endPos = -1;
        }
        private List<TextPage> m_pages = new List<TextPage>();//内容中的所有页码数
        private string m_strContent;
        /// <summary>
        /// Default glyph cell, kept when SetWordSize measures a zero width.
        /// </summary>
        private Size m_wordSize = new Size(28, 30);//一个字的宽度和高度
        private double m_pageHorMargin;//页边距
        private double m_pageVerMargin;
        /// <summary>
        /// This count and the lines-per-page count stay zero until Initialize sets them.
        /// </summary>
        private int m_linecharcount = 0;//一行放的字数
        private int m_pagelinecount = 0;//一页放的行数 
        private FontFamily m_fontFamily = null;

        public FlipDirection flipDirection//翻页的方向
        {
            get { return m_flipDirection; }
        }
        public int CurPageIndex { get { return m_curPageIndex; } }//获取当前页码
        public int PageCount { get { return m_pages.Count; } }
        /// <summary>
        /// Drawn above both images; its alpha comes from SetLightValue.
        /// </summary>
        private Grid m_lightCover = new Grid();//夜间黑掩盖层
        /// <summary>
        /// One TextBlock reused to stamp every line into page bitmaps, so its font, height and
        /// colour decide how CreateBitmap draws.
        /// </summary>
        private TextBlock m_lineText = new TextBlock();//单行文本
        private Image m_foreImage = new Image();//翻页动画的前景
        /// <summary>
        /// Offset of the latest drag step; it is the start point of the next animation and is reset
        /// to 0 when an animation completes or a drag snaps back.
        /// </summary>
        private double m_moveDistance = 0.0;//正移动的距离
        private Image m_backImage = new Image();//翻页动画的背景
        private Storyboard m_storyboard = new Storyboard();
        /// <summary>
        /// Later Grid children draw on top, so the front image covers the back image and the light
        /// cover dims both. The three slots start empty at page index 0.
        /// </summary>
        public TextPaging(BookContentPage page)
        {
            MyPage = page;
            this.Children.Add(m_backImage);
            this.Children.Add(m_foreImage);
            this.Children.Add(m_lightCover);
            m_flipDirection = FlipDirection.None;
            m_backwardPage = new PageBitmap(this);
            m_currentPage = new PageBitmap(this);
            m_forwardPage = new PageBitmap(this);
        }
        /// <summary>
        /// Measures the glyph first, then derives the page grid from MyPage's size; does nothing
        /// without a host page.
        /// </summary>
        public void Initialize()
        {
            if (null == MyPage) return;
            SetWordSize();
            // OnStoryCompleted is where animated flips commit their page change.
            m_storyboard.Completed += OnStoryCompleted;
            m_foreImage.Height = MyPage.Height;
            m_foreImage.Width = MyPage.Width;
            // Fallback sizes apply when the page has no size yet. Example with width 480, height
            // 800 and a 28x30 glyph: drawWidth 452 gives 16 characters per line, and drawHeight
            // 785 gives 26 lines.
            double drawWidth = MyPage.Width > 0 ? MyPage.Width - Math.Max(m_wordSize.Width, 24) : 460;//测量去除边距之后的文本绘制矩形
            double drawHeight = MyPage.Height > 0 ? MyPage.Height - Math.Max(m_wordSize.Height * 0.5, 12) : 750;
            m_linecharcount = (int)(drawWidth / m_wordSize.Width);//测量一行放下的字符数
            m_pagelinecount = (int)(drawHeight / m_wordSize.Height);//测量一页竖直排放的行数
            // Centres the grid: (480 - 16*28)/2 = 16 horizontally and (800 - 26*30)/2 = 10
            // vertically for the example above.
            m_pageHorMargin = (MyPage.Width - (m_linecharcount * m_wordSize.Width)) / 2.0;//测量除去页内纵横排放的页边距
            m_pageVerMargin = (MyPage.Height - m_wordSize.Height * m_pagelinecount) / 2.0;

            StoreReadSetting setting = (App.Current as App).ReadSetting;//设置单行文本字体属性
            m_lineText.FontSize = setting.fontSize;
            m_lineText.FontFamily = m_fontFamily;
            // The line height is the measured pitch including line spacing, and CreateBitmap steps
            // rows by it.
            m_lineText.Height = m_wordSize.Height;
            m_lineText.FontWeight = MatchFontWeight(setting.fontWeight);
            m_lineText.Foreground = FontSettingPanel.getInstance().MySkinGrid.SkinInfoList[setting.skinIndex].ForeColor;
            SetLightValue(setting.lightValue);
        }
        public string ContentString//获取当前文本
        {
            get { return m_strContent; }
            set { m_strContent = value; }
        }
        /// <summary>
        /// Re-paginates the stored content with the current grid.
        /// </summary>
        public void MakePages()//直接制作页面
        {
            MakePages(m_strContent);
        }
        /// <summary>
        /// Restyles the line TextBlock and redraws only the current page; pagination, margins and
        /// m_wordSize stay as they were, so characters per line do not change until Initialize and
        /// MakePages run again.
        /// </summary>
        public void PreviewSetting(StoreReadSetting setting)//预览设置效果
        {
            FontFamily family = FontSettingPanel.getInstance().MyFontGrid.FontInfoList[setting.fontFamily].Family;
            Size wordSize = ComputeWordSize(setting.fontSize, family, setting.fontWeight, setting.lineSpace);
            m_lineText.FontSize = setting.fontSize;
            m_lineText.FontFamily = family;
            m_lineText.FontWeight = MatchFontWeight(setting.fontWeight);
            m_lineText.Height = wordSize.Height;
            DrawCurrentPage();
        }
        /// <summary>
        /// Same as PreviewSetting but takes the values directly instead of from a settings object.
        /// </summary>
        public void PreviewFontSetting(int size, FontFamily family, int weight, double space)//预览字体设置效果
        {
            Size wordSize = ComputeWordSize(size, family, weight, space);
            m_lineText.FontSize = size;
            m_lineText.FontFamily = family;
            m_lineText.FontWeight = MatchFontWeight(weight);
            m_lineText.Height = wordSize.Height;
            DrawCurrentPage();
        }
        /// <summary>
        /// 0 maps to Normal; 1 and any other value map to Bold.
        /// </summary>
        public FontWeight MatchFontWeight(int weight)
        {
            switch (weight)
            {
                case 0: return FontWeights.Normal;
                default:
                case 1: return FontWeights.Bold;
            }
        }
        /// <summary>
        /// Restores the line TextBlock from the stored settings and the last measured m_fontFamily
        /// and m_wordSize, undoing a preview.
        /// </summary>
        public void RetrieveFontSetting()//读取字体设置
        {
            StoreReadSetting setting = (App.Current as App).ReadSetting;
            m_lineText.FontSize = setting.fontSize;
            m_lineText.FontFamily = m_fontFamily;
            m_lineText.FontWeight = MatchFontWeight(setting.fontWeight);
            m_lineText.Height = m_wordSize.Height;
            DrawCurrentPage();
        }

        /// <summary>
        /// Only the text colour follows this index; CreateBitmap reads the background from the
        /// stored settings' skin index.
        /// </summary>
        public void SetColorThemes(int value)//设置主题
        {
            m_lineText.Foreground = FontSettingPanel.getInstance().MySkinGrid.SkinInfoList[value].ForeColor;
            DrawCurrentPage();
        }
        /// <summary>
        /// Alpha = max(0, 160 - value): 0 gives alpha 160, 100 gives 60, and 160 or more leaves the
        /// cover transparent. Only the brush changes; no redraw is needed because the cover sits
        /// above the images.
        /// </summary>
        public void SetLightValue(int value)//设置亮度
        {
            int ret = Math.Max(0, 160 - value);
            m_lightCover.Background = new SolidColorBrush(Color.FromArgb((byte)ret, 0, 0, 0));
        }
        /// <summary>
        /// Rebuilds m_pages from scratch, and null content leaves zero pages. Each pass handles one
        /// paragraph: it finds the next '&lt;p&gt;' and '&lt;/p&gt;' after startPos, cuts the text
        /// between them into lines and closes a page whenever it reaches m_pagelinecount lines, so
        /// one paragraph may span pages.
        /// </summary>
        public void MakePages(string strContent)//制作页面
        {
            m_pages.Clear();
            m_strContent = strContent;
            if (null == m_strContent)
                return;
            TextPage page = null;
            int startPos = 0;
            int pStart = 0;//文章种p标签的起始位置
            int pEnd = 0;//文章种p标签的结束位置
            while (startPos < m_strContent.Length)
            {
                // Adding 3 steps past '<p>' so pStart is the first text character.
                pStart = m_strContent.IndexOf("<p>", startPos) + 3;//p标签的开始
                int nextEnd = m_strContent.IndexOf("</p>", startPos);//p标签的结束
                if (nextEnd < 0) break;//没有更多段落
                pEnd = nextEnd;
                // Nothing between the tags, as in '<p></p>' where pStart equals pEnd; it becomes
                // one blank line that still counts toward the page.
                if (pStart >= pEnd)//空行
                {
                    if (null == page)
                    {
                        page = new TextPage();
                        page.m_startPos = pStart;
                    }
                    page.m_lineList.Add("");
                    if (page.m_lineList.Count >= m_pagelinecount)
                    {
                        page.m_endPos = pEnd;
                        m_pages.Add(page);
                        page = null;
                    }
                    // Adding 4 skips '</p>'.
                    startPos = pEnd + 4;
                    continue;
                }
                int pPos = pStart;
                // startPos is 0 only for the first paragraph, which therefore gets no indent.
                bool firstLine = (startPos > 0);//是否是段落的首行(文章第一段除外)
                while (pPos < pEnd)
                {
                    if (null == page)
                    {
                        page = new TextPage();
                        page.m_startPos = pPos;
                    }
                    int fetchLength;
                    string strTemp;
                    if (firstLine)
                    {
                        firstLine = false;
                        // The indented first line holds two fewer characters. With 16 per line, a
                        // 40-character paragraph yields lines of 14, 16 and 10 characters.
                        fetchLength = Math.Min((m_linecharcount - 2), pEnd - pPos);
                        strTemp = "\t\t" + m_strContent.Substring(pPos, fetchLength);
                    }
                    else
                    {
                        fetchLength = Math.Min(m_linecharcount, pEnd - pPos);
                        strTemp = m_strContent.Substring(pPos, fetchLength);
                    }
                    page.m_lineList.Add(strTemp);
                    pPos += fetchLength;
                    if (page.m_lineList.Count >= m_pagelinecount)
                    {
                        // The offset just past the last taken character, which is where the next
                        // page's m_startPos begins when the paragraph spills over.
                        page.m_endPos = pPos;
                        m_pages.Add(page);
                        page = null;
                    }
                }
                startPos = pEnd + 4;
            }
            // The last, partly filled page ends at the final '</p>' offset.
            if (null != page)
            {
                page.m_endPos = pEnd;
                m_pages.Add(page);
                page = null;
            }
        }

        /// <summary>
        /// Reads font index, size, weight and line spacing from the stored settings; an
        /// out-of-range font index is reset to 0 in the settings object itself. A zero measured
        /// width keeps the previous m_wordSize.
        /// </summary>
        public void SetWordSize()//根据当前设置来设置文字的宽和高
        {
            StoreReadSetting setting = (App.Current as App).ReadSetting;
            if (setting.fontFamily >= FontSettingPanel.getInstance().FontList.Count) setting.fontFamily = 0;
            m_fontFamily = FontSettingPanel.getInstance().FontList[setting.fontFamily].Family;
            Size wordSize = ComputeWordSize(setting.fontSize, m_fontFamily, setting.fontWeight, setting.lineSpace);
            if (wordSize.Width > 0)
            { m_wordSize.Width = wordSize.Width; m_wordSize.Height = wordSize.Height; }
        }
        /// <summary>
        /// Renders one sample character into a bitmap and takes its pixel size. Width is never less
        /// than the font size, and height is scaled by 1 + space and truncated. Example: size 28
        /// rendering as 26x37 with space 0.2 gives 28 by 44.
        /// </summary>
        public Size ComputeWordSize(int size, FontFamily family, int weight, double space)//根据字号粗细设置计算字符宽高
        {
            Size wordSize = new Size(0, 0);
            TextBlock lineText = new TextBlock();
            lineText.FontSize = size;
            lineText.FontFamily = family;
            if (0 == weight) lineText.FontWeight = FontWeights.Normal;
            else lineText.FontWeight = FontWeights.Bold;
            lineText.Text = "书";//验证一个典型的汉字字符
            WriteableBitmap bmp = new WriteableBitmap(lineText, null);
            if (size > bmp.PixelWidth) wordSize.Width = size;
            else wordSize.Width = bmp.PixelWidth;
            wordSize.Height = (int)(bmp.PixelHeight * (1 + space));
            return wordSize;
        }
        /// <summary>
        /// Empties both neighbour slots with index 0 and a null bitmap so they are rendered again
        /// on demand in the new style, then re-renders the current page.
        /// </summary>
        public void DrawCurrentPage()//绘制当前页面
        {
            m_backwardPage.SetBitmap(0, null);//刷新之后复用的页无效
            m_forwardPage.SetBitmap(0, null);//刷新之后复用的页无效
            m_currentPage.SetBitmap(m_curPageIndex, CreateBitmap(m_curPageIndex));
            m_foreImage.Source = m_currentPage.GetBitmap();
        }
        /// <summary>
        /// Returns null for an index outside m_pages, which callers treat as no such page. Paints
        /// the skin background, then stamps each line with the shared TextBlock at the horizontal
        /// margin and at y = vertical margin + line height * row; with margin 10 and height 30, row
        /// 3 lands at y 100. Invalidate pushes the rendered content into the pixels.
        /// </summary>
        public WriteableBitmap CreateBitmap(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= m_pages.Count)
                return null;

            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            Canvas panel = new Canvas();
            panel.Background = FontSettingPanel.getInstance().MySkinGrid.SkinInfoList[setting.skinIndex].BackColor;
            panel.Width = MyPage.Width;
            panel.Height = MyPage.Height;
            WriteableBitmap bmp = new WriteableBitmap((int)MyPage.Width, (int)MyPage.Height);
            bmp.Render(panel, null);
            TranslateTransform tranform = new TranslateTransform();
            int index = 0;
            int lineCount = m_pages[pageIndex].m_lineList.Count;
            foreach (string line in m_pages[pageIndex].m_lineList)
            {
                m_lineText.Text = line;
                tranform.X = m_pageHorMargin;
                tranform.Y = m_pageVerMargin + m_lineText.Height * index;
                bmp.Render(m_lineText, tranform);
                ++index;
            }
            bmp.Invalidate();
            return bmp;
        }
        /// <summary>
        /// GetBitmap renders and stores the page when the slot does not already hold it, so this
        /// preloads pageIndex and returns whether that page exists.
        /// </summary>
        public bool SetForwardCacheBmp(int pageIndex)//用于设置是否有预加载的向后翻的位图
        {
            return (null != m_forwardPage.GetBitmap(pageIndex));
        }
        /// <summary>
        /// Same for the backward slot: preloads pageIndex and reports whether it exists.
        /// </summary>
        public bool SetBackwardCacheBmp(int pageIndex)//用于设置是否有预加载的向前翻的位图
        {
            return (null != m_backwardPage.GetBitmap(pageIndex));
        }
        /// <summary>
        /// Only arms the drag state; distance is not used.
        /// </summary>
        public void MoveByMouseStart(double distance)
        {
            m_flipDirection = FlipDirection.Movestart;
        }
        /// <summary>
        /// Positive distance drags toward the previous page, negative toward the next. On the first
        /// step, or when the sign changes after crossing zero, the images are reassigned: for
        /// positive the front shows the previous page over the current one; for negative the front
        /// shows the current page over the next one.
        /// </summary>
        public void MoveByMouse(double distance)
        {
            WriteableBitmap bmp = null;
            if (distance > 0)
            {
                bmp = m_backwardPage.GetBitmap(m_curPageIndex - 1);
                // No previous page: the view snaps back to rest and the state returns to
                // Movestart, so a later MoveByMouseEnd only clears it.
                if (null == bmp)
                {
                    DoMoveTransform(0, m_moveDistance);
                    m_flipDirection = FlipDirection.Movestart;
                    m_foreImage.Source = m_currentPage.GetBitmap();
                    m_backImage.Source = m_currentPage.GetBitmap();
                    m_moveDistance = 0;
                    return;
                }
                if (FlipDirection.Movestart == m_flipDirection)
                {
                    m_backImage.Source = m_currentPage.GetBitmap();
                    m_foreImage.Source = bmp;
                }
                else if (FlipDirection.Moving == m_flipDirection && m_moveDistance <= 0)
                {
                    m_backImage.Source = m_currentPage.GetBitmap();
                    m_foreImage.Source = bmp;
                }
            }
            else if (distance < 0)
            {
                bmp = m_forwardPage.GetBitmap(m_curPageIndex + 1);
                if (null == bmp)
                {
                    DoMoveTransform(0, m_moveDistance);
                    m_flipDirection = FlipDirection.Movestart;
                    m_foreImage.Source = m_currentPage.GetBitmap();
                    m_backImage.Source = m_currentPage.GetBitmap();
                    m_moveDistance = 0;
                    return;
                }
                if (FlipDirection.Movestart == m_flipDirection)
                {
                    m_foreImage.Source = m_currentPage.GetBitmap();
                    m_backImage.Source = bmp;
                }
                else if (FlipDirection.Moving == m_flipDirection && m_moveDistance >= 0)
                {
                    m_foreImage.Source = m_currentPage.GetBitmap();
                    m_backImage.Source = bmp;
                }
            }
            else
            {
                m_foreImage.Source = m_currentPage.GetBitmap();
                m_backImage.Source = m_currentPage.GetBitmap();
                m_flipDirection = FlipDirection.Movestart;
                m_moveDistance = 0;
                return;
            }
            // Passes the previous offset so DoMoveTransform can pick a side when distance is 0.
            DoMoveTransform(distance, m_moveDistance);
            m_moveDistance = distance;
            m_flipDirection = FlipDirection.Moving;
        }
        /// <summary>
        /// Slide mode 0 moves only the front image; push mode 1 and any other value move both.
        /// Positive distance puts the front at -Width + distance and the back at distance; negative
        /// puts the front at distance and the back at Width + distance. With width 480 and distance
        /// -120 the front sits at -120 and the back at 360. At 0 the sign of lastDistance picks the
        /// formula, so the front rests at -Width or 0.
        /// </summary>
        public void DoMoveTransform(double distance, double lastDistance)
        {
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            switch (setting.flipType)
            {
                case 0: //平移翻页
                    {
                        TranslateTransform translateForeImage = new TranslateTransform();
                        if (distance > 0) translateForeImage.X = -MyPage.Width + distance;
                        else if (distance < 0) translateForeImage.X = distance;
                        else
                        {
                            if (lastDistance > 0) translateForeImage.X = -MyPage.Width + distance;
                            else translateForeImage.X = distance;
                        }
                        m_foreImage.RenderTransform = translateForeImage;
                    }
                    break;
                default:
                case 1:
                    {
                        TranslateTransform translateForeImage = new TranslateTransform();
                        TranslateTransform translateBackImage = new TranslateTransform();
                        if (distance > 0)
                        {
                            translateForeImage.X = -MyPage.Width + distance;
                            translateBackImage.X = distance;
                        }
                        else if (distance < 0)
                        {
                            translateForeImage.X = distance;
                            translateBackImage.X = MyPage.Width + distance;
                        }
                        else
                        {
                            if (lastDistance > 0)
                            {
                                translateForeImage.X = -MyPage.Width + distance;
                                translateBackImage.X = distance;
                            }
                            else
                            {
                                translateForeImage.X = distance;
                                translateBackImage.X = MyPage.Width + distance;
                            }
                        }
                        m_foreImage.RenderTransform = translateForeImage;
                        m_backImage.RenderTransform = translateBackImage;
                    }
                    break;
            }
        }
        /// <summary>
        /// Acts only after MoveByMouse reached Moving; otherwise it just resets the state. A
        /// release of 101 or more turns back a page, -101 or less turns forward, fetching a
        /// neighbouring chapter at the edges, and anything in between rolls the drag back.
        /// </summary>
        public void MoveByMouseEnd(double distance)
        {
            if (FlipDirection.Moving != m_flipDirection)
            {
                m_flipDirection = FlipDirection.None;
                return;
            }
            if (distance >= Flip_Min_Margin)
            {
                m_flipDirection = FlipDirection.Backward;
                if (m_currentPage.PageIndex <= 0)
                {
                    string lastChapter = MyPage.GetLastChapter();
                    if (null == lastChapter) return;
                    ChangeChapter(FlipDirection.Backward, lastChapter);
                    // After ChangeChapter the backward slot carries the new chapter's last index,
                    // which becomes the target page.
                    m_curPageIndex = m_backwardPage.PageIndex;

                }
                else m_curPageIndex--;
                // The animation starts from the last m_moveDistance set by MoveByMouse; the slot
                // shift follows in OnStoryCompleted because m_curPageIndex now differs from the
                // current slot.
                DoBackwardAnimation();
            }
            else if (distance <= -Flip_Min_Margin)
            {
                m_flipDirection = FlipDirection.Forward;
                if (m_currentPage.PageIndex >= m_pages.Count - 1)
                {
                    string nextChapter = MyPage.GetNextChapter();
                    if (null == nextChapter) return;
                    ChangeChapter(FlipDirection.Forward, nextChapter);
                    m_curPageIndex = m_forwardPage.PageIndex;
                }
                else m_curPageIndex++;
                DoForwardAnimation();
            }
            else if (distance >= 0 && distance < Flip_Min_Margin)
            {
                // Roll back from a rightward drag: the previous page was slid in at -Width +
                // distance, so the forward animation slides it out again. Width 480 and distance
                // 60: front goes from -420 to -480 and back from 60 to 0. m_curPageIndex is
                // unchanged, so no slot shift follows.
                m_moveDistance = -MyPage.Width + distance;
                DoForwardAnimation();
                m_flipDirection = FlipDirection.Forward;
            }
            else if (distance < 0 && distance > -Flip_Min_Margin)//回滚
            {
                // Mirror case: the front goes from distance to 0 and the back from Width +
                // distance to Width.
                m_moveDistance = MyPage.Width + distance;
                DoBackwardAnimation();
                m_flipDirection = FlipDirection.Backward;
            }
        }
        private PageBitmap m_backwardPage = null;
        private PageBitmap m_currentPage = null;
        private PageBitmap m_forwardPage = null;
        /// <summary>
        /// Target page; it differs from m_currentPage.PageIndex while an animated flip is pending.
        /// </summary>
        private int m_curPageIndex = 0;
        private FlipDirection m_flipDirection;//翻页方向
        /// <summary>
        /// Returns true without acting while a flip or drag is active, and false when no next page
        /// or chapter exists. At the chapter end the next chapter is paginated first, and a
        /// pageIndex at or past the old last page becomes 0.
        /// </summary>
        public bool FlipForward(int pageIndex)//向后翻页
        {
            if (FlipDirection.None != m_flipDirection) return true;
            if (m_currentPage.PageIndex >= m_pages.Count - 1)
            {
                string nextChapter = MyPage.GetNextChapter();
                if (null == nextChapter) return false;
                if (pageIndex >= m_pages.Count - 1) pageIndex = 0;
                ChangeChapter(FlipDirection.Forward, nextChapter);
            }
            WriteableBitmap retBmp = m_forwardPage.GetBitmap(pageIndex);
            if (null == retBmp) return false;
            m_storyboard.Stop();
            m_storyboard.Children.Clear();
            m_curPageIndex = pageIndex;
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            // Without animation the slots shift here: current moves to backward, the target
            // becomes current and the page after it is rendered into forward.
            if (false == setting.flipOpen)   //直接切换
            {
                m_backwardPage.SetBitmap(m_currentPage.PageIndex, m_currentPage.GetBitmap());
                m_currentPage.SetBitmap(pageIndex, retBmp);
                m_forwardPage.SetBitmap(pageIndex + 1, CreateBitmap(pageIndex + 1));
                m_foreImage.Source = m_currentPage.GetBitmap();
                MyPage.OnFlipPageCallback();
                return true;
            }
            else
            {
                // With animation the front shows the current page sliding away over the target
                // page; OnStoryCompleted performs the slot shift.
                m_foreImage.Source = m_currentPage.GetBitmap();
                m_backImage.Source = retBmp;
                DoForwardAnimation();
                m_flipDirection = FlipDirection.Forward;
                return true;
            }
        }
        /// <summary>
        /// Mirror of FlipForward; a negative pageIndex at the chapter start becomes the new
        /// chapter's last page.
        /// </summary>
        public bool FlipBackward(int pageIndex)//向前翻页
        {
            if (FlipDirection.None != m_flipDirection) return true;
            if (m_currentPage.PageIndex <= 0)
            {
                string lastChapter = MyPage.GetLastChapter();
                if (null == lastChapter) return false;
                ChangeChapter(FlipDirection.Backward, lastChapter);
                if (pageIndex <= -1) pageIndex = m_pages.Count - 1;
            }
            WriteableBitmap retBmp = m_backwardPage.GetBitmap(pageIndex);
            if (null == retBmp) return false;
            m_storyboard.Stop();
            m_storyboard.Children.Clear();
            m_curPageIndex = pageIndex;
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            if (false == setting.flipOpen)   //直接切换
            {
                m_forwardPage.SetBitmap(m_currentPage.PageIndex, m_currentPage.GetBitmap());
                m_currentPage.SetBitmap(pageIndex, retBmp);
                m_backwardPage.SetBitmap(pageIndex - 1, CreateBitmap(pageIndex - 1));
                m_foreImage.Source = retBmp;
                MyPage.OnFlipPageCallback();
                return true;
            }
            else
            {
                m_backImage.Source = m_currentPage.GetBitmap();
                m_foreImage.Source = retBmp;
                DoBackwardAnimation();
                m_flipDirection = FlipDirection.Backward;
                return true;
            }
        }
        /// <summary>
        /// Both modes slide the front image from m_moveDistance to -Width; push mode also brings
        /// the back image from Width + m_moveDistance to 0. A fresh TranslateTransform is made
        /// because each animation targets that object. Width 480 and m_moveDistance -200: front
        /// -200 to -480, back 280 to 0.
        /// </summary>
        public void DoForwardAnimation()//执行向后翻页动画
        {
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            switch (setting.flipType)
            {
                case 0: //平移翻页
                    {
                        m_foreImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationFore = new DoubleAnimation();
                        animationFore.From = m_moveDistance;
                        animationFore.To = -MyPage.Width;
                        animationFore.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationFore, m_foreImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationFore, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationFore);
                    }
                    break;
                default:
                case 1:
                    {
                        m_foreImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationFore = new DoubleAnimation();
                        animationFore.From = m_moveDistance;
                        animationFore.To = -MyPage.Width;
                        animationFore.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationFore, m_foreImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationFore, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationFore);
                        m_backImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationBack = new DoubleAnimation();
                        animationBack.From = MyPage.Width + m_moveDistance;
                        animationBack.To = 0;
                        animationBack.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationBack, m_backImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationBack, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationBack);
                    }
                    break;
            }
            m_storyboard.Begin();
        }
        /// <summary>
        /// The front image goes from -Width + m_moveDistance to 0; in push mode the back image goes
        /// from m_moveDistance to Width.
        /// </summary>
        public void DoBackwardAnimation()//执行向前翻页动画
        {
            StoreReadSetting setting = (Application.Current as App).ReadSetting;
            switch (setting.flipType)
            {
                case 0: //平移翻页
                    {
                        m_foreImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationFore = new DoubleAnimation();
                        animationFore.From = -MyPage.Width + m_moveDistance;
                        animationFore.To = 0;
                        animationFore.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationFore, m_foreImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationFore, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationFore);
                    }
                    break;
                default:
                case 1:
                    {
                        m_foreImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationFore = new DoubleAnimation();
                        animationFore.From = -MyPage.Width + m_moveDistance;
                        animationFore.To = 0;
                        animationFore.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationFore, m_foreImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationFore, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationFore);
                        m_backImage.RenderTransform = new TranslateTransform();
                        DoubleAnimation animationBack = new DoubleAnimation();
                        animationBack.From = m_moveDistance;
                        animationBack.To = MyPage.Width;
                        animationBack.Duration = TimeSpan.FromSeconds(AnimationDuration);
                        Storyboard.SetTarget(animationBack, m_backImage.RenderTransform);
                        Storyboard.SetTargetProperty(animationBack, new PropertyPath(TranslateTransform.XProperty));
                        m_storyboard.Children.Add(animationBack);
                    }
                    break;
            }
            m_storyboard.Begin();
        }
        /// <summary>
        /// Stopping the storyboard returns both transforms to their non-animated X of 0, where the
        /// images rest once both show the current page.
        /// </summary>
        public void OnStoryCompleted(object sender, EventArgs e)//响应动画翻页结束响应
        {
            m_storyboard.Stop();
            m_storyboard.Children.Clear();

            // A page change is pending only when the target differs from the current slot. Forward
            // moves current into backward, or empties backward when IsUseful is false, takes the
            // forward slot as current and renders the page after the target; backward mirrors
            // this.
            if (m_curPageIndex != m_currentPage.PageIndex)
            {
                if (m_flipDirection == FlipDirection.Forward)
                {
                    if (m_currentPage.IsUseful) m_backwardPage.SetBitmap(m_currentPage.PageIndex, m_currentPage.GetBitmap());
                    else m_backwardPage.SetBitmap(0, null);
                    m_currentPage.SetBitmap(m_forwardPage.PageIndex, m_forwardPage.GetBitmap(m_forwardPage.PageIndex));
                    m_forwardPage.SetBitmap(m_curPageIndex + 1, CreateBitmap(m_curPageIndex + 1));
                }
                else if (m_flipDirection == FlipDirection.Backward)
                {
                    if (m_currentPage.IsUseful) m_forwardPage.SetBitmap(m_currentPage.PageIndex, m_currentPage.GetBitmap());
                    else m_forwardPage.SetBitmap(0, null);
                    m_currentPage.SetBitmap(m_backwardPage.PageIndex, m_backwardPage.GetBitmap(m_backwardPage.PageIndex));
                    m_backwardPage.SetBitmap(m_curPageIndex - 1, CreateBitmap(m_curPageIndex - 1));
                }
            }
            // The current slot's index wins, so m_curPageIndex follows the page the cache actually
            // shows.
            if (m_curPageIndex != m_currentPage.PageIndex)
            {
                m_curPageIndex = m_currentPage.PageIndex;
            }
            // Renders the current page if its slot was empty.
            if (null == m_currentPage.GetBitmap())
            {
                m_currentPage.GetBitmap(m_curPageIndex);
            }
            m_foreImage.Source = m_currentPage.GetBitmap();
            m_backImage.Source = m_currentPage.GetBitmap();
            m_moveDistance = 0;
            m_flipDirection = FlipDirection.None;
            // Called once per completed animation, roll-backs included.
            MyPage.OnFlipPageCallback();
        }

        /// <summary>
        /// The IsUseful checks run before MakePages replaces m_pages, so they compare slot indices
        /// with the old page count. Forward: current is marked useful only if it showed the old
        /// last page and is renumbered -1, just before new page 0; forward is kept only if it
        /// pointed one past the old end, and becomes page 0. Backward mirrors this with old page 0,
        /// index -1, the new Count and Count - 1. The far-side slot is emptied.
        /// </summary>
        public void ChangeChapter(FlipDirection direction, string strContent)//切换章节
        {
            if (direction == FlipDirection.Forward)
            {
                if (m_currentPage.PageIndex == m_pages.Count - 1) m_currentPage.IsUseful = true;
                else m_currentPage.IsUseful = false;
                if (m_forwardPage.PageIndex == m_pages.Count) m_forwardPage.IsUseful = true;
                else m_forwardPage.IsUseful = false;
                m_backwardPage.SetBitmap(0, null);
            }
            else if (direction == FlipDirection.Backward)
            {
                if (m_currentPage.PageIndex == 0) m_currentPage.IsUseful = true;
                else m_currentPage.IsUseful = false;
                if (m_backwardPage.PageIndex == -1) m_backwardPage.IsUseful = true;
                else m_backwardPage.IsUseful = false;
                m_forwardPage.SetBitmap(0, null);
            }
            MakePages(strContent);
            if (direction == FlipDirection.Forward)
            {
                m_currentPage.ChangePageIndex(-1);
                if (m_forwardPage.IsUseful) m_forwardPage.ChangePageIndex(0);
                else m_forwardPage.SetBitmap(0, null);
            }
            else if (direction == FlipDirection.Backward)
            {
                m_currentPage.ChangePageIndex(m_pages.Count);
                if (m_backwardPage.IsUseful) m_backwardPage.ChangePageIndex(m_pages.Count - 1);
                else m_backwardPage.SetBitmap(0, null);
            }
        }
        /// <summary>
        /// An out-of-range index is first reset to 0. Offsets refer to the raw content, tags
        /// included.
        /// </summary>
        public int GetCurrentPageStartPos()
        {
            if (!(m_curPageIndex >= 0 && (m_curPageIndex < m_pages.Count))) m_curPageIndex = 0;
            return m_pages[m_curPageIndex].m_startPos;
        }
        public int GetCurrentPageEndPos()
        {
            if (!(m_curPageIndex >= 0 && (m_curPageIndex < m_pages.Count))) m_curPageIndex = 0;
            return m_pages[m_curPageIndex].m_endPos;
        }
        /// <summary>
        /// Only moves the index, to -1 when there are no pages; bitmaps are not refreshed here.
        /// </summary>
        public int SetCurrentPagePosToEnd()//跳到最后一页
        {
            m_curPageIndex = m_pages.Count - 1;
            return m_curPageIndex;
        }
        /// <summary>
        /// Binary search for the page whose [m_startPos, m_endPos) holds pos, halving the [low,
        /// high) window on each miss. When the window cannot shrink it stops at the nearest page: 0
        /// before the first page, the last page past the end, and the page just before a gap
        /// between paragraphs. Example with 5 pages and pos in page 3: middle 2 ends too early, low
        /// becomes 2, middle 3 matches.
        /// </summary>
        public int SetCurrentPagePos(int pos)//根据文本位置定位页码
        {
            int low = 0;//low表示比较的下界 （页的下标，包含low）
            int high = m_pages.Count;//high表示比较的上界 （页的下标，不包含high）
            int middle = 0;
            while (true)//检索算法
            {
                middle = (low + high) / 2;
                if (m_pages[middle].m_startPos <= pos && m_pages[middle].m_endPos > pos)
                    break;
                else if (m_pages[middle].m_startPos > pos)//在前半部检索
                {
                    if (high == middle) break;
                    else high = middle;
                }
                else if (m_pages[middle].m_endPos <= pos)//在后半部检索
                {
                    if (low == middle) break;
                    else low = middle;
                }
            }
            m_curPageIndex = middle;
            return m_curPageIndex;
        }

        /// <summary>
        /// One cache slot: a page index and its rendered bitmap. SetBitmap(0, null) is how slots
        /// are emptied, and an empty slot renders again on the next indexed GetBitmap.
        /// </summary>
        private class PageBitmap
        {
            /// <summary>
            /// Set true whenever a bitmap is stored; only ChangeChapter sets it false.
            /// </summary>
            public bool IsUseful { get; set; }
            private TextPaging m_parent = null;
            private int m_pageIndex = 0;//位图的页数
            private WriteableBitmap m_bmp = null;
            public PageBitmap(TextPaging parent)
            {
                IsUseful = true;
                m_parent = parent;
            }
            public int PageIndex { get { return m_pageIndex; } }
            public void ChangePageIndex(int pageIndex)
            {
                m_pageIndex = pageIndex;
            }
            /// <summary>
            /// Returns whatever is stored without checking the index.
            /// </summary>
            public WriteableBitmap GetBitmap()
            {
                return m_bmp;
            }
            /// <summary>
            /// Reuses the stored bitmap only if it exists and matches pageIndex; otherwise renders
            /// through the parent and replaces the slot. For a page that does not exist it returns
            /// null and leaves the slot unchanged.
            /// </summary>
            public WriteableBitmap GetBitmap(int pageIndex)
            {
                if (null != m_bmp)
                {
                    if (m_pageIndex == pageIndex) return m_bmp;
                }
                WriteableBitmap bmp = m_parent.CreateBitmap(pageIndex);
                if (null == bmp) return null;
                m_bmp = bmp;
                m_pageIndex = pageIndex;
                IsUseful = true;
                return m_bmp;
            }
            /// <summary>
            /// Overwrites both index and bitmap, null included.
            /// </summary>
            public void SetBitmap(int pageIndex, WriteableBitmap bmp)
            {
                m_pageIndex = pageIndex;
                m_bmp = bmp;
                IsUseful = true;
            }
        }
    }
}
