// 工作所依的规则：阅读页的分页（TextPaging）与书架对更新事件的反应（ShelfPage）
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using bookutility;
using WindowsPhone;
using WinphoneReader;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests drive real app pages through PhoneHost and call the paging and shelf code
    /// directly.
    /// </summary>
    public class RuleTests
    {
        // 打开一本书的阅读页，取出它的分页器；缺省字号下一行 17 字，一页 15 行
        static TextPaging Paging()
        {
            // Each call builds a fresh app with one shelved book and taps it, which opens the
            // reading page holding exactly one TextPaging.
            Phone.Reset();
            Phone.Shelve("永生");
            Phone.Start();
            Phone.Do("tap 永生");
            return PhoneHost.Elements(PhoneHost.Page).OfType<TextPaging>().Single();
        }

        static List<string> Lines(TextPaging paging, int page)
        {
            return paging.CreateBitmap(page).m_lines.Select(l => l.Value).ToList();
        }

        [Fact]
        public void MakePagesIndentsParagraphsAndKeepsEmptyOnes()
        {
            TextPaging paging = Paging();
            paging.MakePages("<p>标题</p><p></p><p>" + new string('甲', 40) + "</p><p>乙乙</p>");
            Assert.Equal(1, paging.PageCount);
            // The first paragraph is not indented and the empty one stays as an empty line. The
            // 40-character paragraph takes a two-tab indent, leaving 15 characters on its first
            // line, so it splits as 15 + 17 + 8.
            Assert.Equal(new[] { "标题", "", "\t\t" + new string('甲', 15), new string('甲', 17), new string('甲', 8), "\t\t乙乙" }, Lines(paging, 0));
        }

        [Fact]
        public void MakePagesFillsPagesLineByLineAndFindsThePageOfAPosition()
        {
            TextPaging paging = Paging();
            string text = "<p>头</p>" + string.Concat(Enumerable.Range(0, 20).Select(i => "<p>" + new string('字', 30) + "</p>"));
            paging.MakePages(text);
            // One heading line plus 20 paragraphs of 30 characters, each splitting 15 + 15, gives
            // 41 lines. At 15 lines per page that makes pages of 15, 15 and 11.
            Assert.Equal(3, paging.PageCount);
            Assert.Equal(15, Lines(paging, 0).Count);
            Assert.Equal(15, Lines(paging, 1).Count);
            Assert.Equal(11, Lines(paging, 2).Count);

            Assert.Equal(1, paging.SetCurrentPagePos(text.IndexOf("<p>", 250) + 3));
            Assert.Equal(Lines(paging, 1)[0], "\t\t" + text.Substring(paging.GetCurrentPageStartPos(), 15));
            Assert.Equal(2, paging.SetCurrentPagePos(text.Length));
            Assert.Equal(0, paging.SetCurrentPagePos(0));
        }

        [Fact]
        public void ShelfShowsProgressThenDoneWithNewChaptersOrNone()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            // The shelf page is reached through the parent of its single item.
            ShelfPage shelf = PhoneHost.Elements(PhoneHost.Page).OfType<BookShelfItem>().Single().MyParent;

            // Chapter 2 of 6 shows as 33% on the shelf.
            shelf.OnUpdateQueueBookStatusChanged(1001, BookStatusChangeType.BSCT_UPDATE_RUNNING, 6, 2);
            Assert.Equal("正在更新《诛仙》2/6章", Phone.Tray);
            Assert.Contains("[33%]", Phone.Screen);

            // Reading to the end before the update completes leaves the book marked as reading
            // after the done event.
            BookStore.getInstance().updateReadToEnd(1001, 1001203, 0);
            shelf.OnUpdateQueueBookStatusChanged(1001, BookStatusChangeType.BSCT_UPDATE_DONE, UpdateQueue.update_done_succeed, 3);
            Assert.Equal("《诛仙》更新完成", Phone.Tray);
            Assert.DoesNotContain("[33%]", Phone.Screen);
            Assert.True(BookStore.getInstance().getBook(1001).reading);

            // With update_done_nomore the tray reports that there are no new chapters.
            shelf.OnUpdateQueueBookStatusChanged(1001, BookStatusChangeType.BSCT_UPDATE_DONE, UpdateQueue.update_done_nomore, 0);
            Assert.Equal("《诛仙》无更新章节", Phone.Tray);
        }
    }
}
