// 工作 J2-J15：像用户那样在替身手机上操作应用，看屏幕、托盘、消息框、书架存储与设置
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using bookutility;
using WindowsPhone;
using WinphoneReader;
using Xunit;

namespace Tests
{
    public class JobTests
    {
        static BookStore.BookView Book(int id) { return BookStore.getInstance().getBook(id); }

        [Fact]
        public void J2_ShelfModeSwitchesAndIsUsedAtTheNextStart()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            // In icon mode (shelfMode 0) the shelf shows no author. In list mode (1) a row shows
            // title, author and category.
            Assert.DoesNotContain("萧鼎", Phone.Screen);
            Phone.Do("appbar 列表模式");
            Assert.Contains("诛仙  萧鼎  古典仙侠", Phone.Screen);
            Assert.Equal(1, Phone.Setting.shelfMode);

            PhoneHost.Quit();
            Phone.Start();
            Assert.Contains("诛仙  萧鼎  古典仙侠", Phone.Screen);
            // After the restart the bar offers 图标模式, the other mode, which shows that list mode
            // was kept.
            Assert.Contains("(图标模式)", Phone.Screen);
            Phone.Do("appbar 图标模式");
            Assert.DoesNotContain("萧鼎", Phone.Screen);
            Assert.Equal(0, Phone.Setting.shelfMode);
        }

        [Fact]
        public void J3_DownloadFromSearchFillsTheShelfWithProgress()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("swipe 2", "tap 诛仙");
            Phone.See("[下载]");
            // These steps call PhoneHost.Command directly. Command never calls Wait, so the
            // download is not run to quiet between them and its progress can still be seen.
            PhoneHost.Command("tap 下载");
            PhoneHost.Command("back");
            Phone.Until(() => PhoneHost.Page is MainPage);
            PhoneHost.Command("swipe 0");
            List<string> screens = new List<string>();
            // Each poll keeps a copy of the screen, so a passing progress state can be checked
            // after the download ends.
            Phone.Until(() => { screens.Add(Phone.Screen); return "《诛仙》更新完成" == Phone.Tray; });

            // Describe prints a ProgressBar value with the "0" format, so a value of 16.7 (1
            // chapter of 6) would show as 17%.
            Assert.Contains(screens, s => s.Contains("tray: 正在更新《诛仙》1/6章") && s.Contains("[17%]"));
            Assert.Contains("诛仙", Phone.Screen);
            Assert.Equal(0, Book(1001).updatechaptercount);
            Assert.Equal(1001203, Book(1001).lastchapterid);
        }

        [Fact]
        public void J4_UpdateAllDownloadsNewChaptersAndStopAllSaysWhenNothingRuns()
        {
            Phone.Reset(Phone.Keep(1001, 2));
            Phone.Shelve("诛仙");
            Phone.Catalog(null);
            Phone.Start();
            Phone.Until(() => 4 == Book(1001).updatechaptercount);

            Phone.Do("appbar 全部更新");
            Phone.Until(() => "《诛仙》更新完成" == Phone.Tray);
            Assert.Equal(0, Book(1001).updatechaptercount);
            Assert.NotNull(BookStore.getInstance().getChapterContent(1001, 1001203));
            // With nothing left in the queue, stopping everything only sets the tray text.
            Phone.Do("appbar 全部停止更新");
            Assert.Equal("无任何更新", Phone.Tray);
            // Hold opens the shelf item's context menu. Find looks in an open menu before the
            // page, so the tap hits the menu item.
            Phone.Do("hold 诛仙", "tap 更新《诛仙》");
            Phone.Until(() => "《诛仙》无更新章节" == Phone.Tray);
        }

        [Fact]
        public void J4_StopUpdateFromTheMenuEndsTheBooksUpdate()
        {
            Phone.Reset(Phone.Keep(1004, 1));
            Phone.Shelve("完美世界");
            Phone.Catalog(null);
            Phone.Start();
            Phone.Until(() => 21 == Book(1004).updatechaptercount);

            // No Wait runs between these commands, so the stop comes before the queued update has
            // run. The count must stay at 21 and the queue must end up empty.
            PhoneHost.Command("hold 完美世界");
            PhoneHost.Command("tap 更新《完美世界》");
            PhoneHost.Command("hold 完美世界");
            PhoneHost.Command("tap 停止更新《完美世界》");
            PhoneHost.Wait();
            Assert.Equal("已停止更新《完美世界》", Phone.Tray);
            Assert.Equal(0, UpdateQueue.getInstance().getQueueCount());
            Assert.Equal(21, Book(1004).updatechaptercount);
        }

        [Fact]
        public void J5_DeleteAsksAndCancelKeepsTheBook()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            // "answer cancel" queues Cancel for the next OKCancel box, so the delete question is
            // answered with Cancel and the book stays.
            Phone.Do("hold 诛仙", "answer cancel", "tap 删除");
            Assert.Equal("确定要删除《诛仙》吗？", PhoneHost.Messages.Last());
            Assert.True(BookStore.getInstance().isBookExistig(1001));

            // 上次没删完就退出了的书：目录已改名，书号记在 removingbookids 里；书架的线程还没起来时删书，两本都删掉
            Phone.Flush();
            // The leftover state is written straight into isolated storage: a renamed book
            // directory, and a List<int> of ids in the DataContract format the test expects the
            // store to read.
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            isf.CreateDirectory("books/book1000mvb");
            using (Stream s = isf.OpenFile("books/removingbookids", FileMode.Create))
                new DataContractSerializer(typeof(List<int>)).WriteObject(s, new List<int> { 1000 });
            Phone.Do("hold 诛仙", "tap 删除");
            Assert.False(BookStore.getInstance().isBookExistig(1001));
            Assert.DoesNotContain("<stat_new.png>  诛仙", Phone.Screen);
            Assert.Equal("已成功删除《诛仙》", Phone.Tray);
            // The directories go away in the background, so the test polls instead of checking at
            // once.
            Phone.Until(() => !isf.DirectoryExists("books/book1000mvb") && !isf.DirectoryExists("books/book1001mvb"));
        }

        [Fact]
        public void J6_AbstractOfAShelfBookAndItsRefresh()
        {
            Phone.Reset();
            Phone.Shelve("笑傲江湖");
            Phone.Start();
            Phone.Do("hold 笑傲江湖", "tap 查看摘要");
            Assert.Contains("作者：金庸\r\n分类：传统武侠", Phone.Screen);
            Assert.Contains("华山派大弟子令狐冲", Phone.Screen);
            // The abstract opened from the shelf has no click count; only the refresh below
            // fetches 总点击.
            Assert.DoesNotContain("总点击", Phone.Screen);

            Phone.Do("tap 刷新");
            Phone.See("总点击：150000");
            Phone.Flush();
            Assert.NotNull(BookStore.getInstance().getBookCover(1005));
        }

        [Fact]
        public void J7_CatalogOpensTheReadingPageOrReturnsToIt()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            Phone.Do("tap 诛仙");
            BookContentPage reading = Assert.IsType<BookContentPage>(PhoneHost.Page);
            // A touch at the centre of the 480x800 screen brings up the application bar, whose 目 录
            // button opens the catalogue.
            Phone.Do("touch 240 400", "appbar 目 录");
            Assert.Contains("《诛仙》", Phone.Screen);
            Assert.Contains("• 第六章 归来", Phone.Screen);
            // Picking a chapter from the reader's own catalogue must return to the same
            // BookContentPage. Picking one from the shelf menu below must open a new one.
            Phone.Do("tap 第三章 烧火棍");
            Assert.Same(reading, PhoneHost.Page);
            Assert.Equal("第1/2页    第三章 烧火棍", Phone.Tray);

            Phone.Do("back", "hold 诛仙", "tap 查看目录", "tap 第五章 碧瑶");
            Assert.NotSame(reading, PhoneHost.Page);
            Assert.Equal("第1/1页    第五章 碧瑶", Phone.Tray);
        }

        [Fact]
        public void J8_ReadFlipsPagesAndChaptersAndKeepsThePosition()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            Phone.Do("tap 诛仙");
            Assert.Equal("第1/2页    第一章 青云", Phone.Tray);
            Assert.Contains("│ 第一章 青云", Phone.Screen);
            // A touch at x 400 turns forward and one at x 50 turns back. Past page 2/2 of 第一章 it
            // goes on to page 1 of 第二章, and back again.
            Phone.Do("touch 400 400");
            Assert.Equal("第2/2页    第一章 青云", Phone.Tray);
            Phone.Do("touch 400 400");
            Assert.Equal("第1/2页    第二章 拜师", Phone.Tray);
            Phone.Do("touch 50 400");
            Assert.Equal("第2/2页    第一章 青云", Phone.Tray);
            Phone.Do("touch 240 400");
            Assert.Contains("[上一章]", Phone.Screen);
            Assert.Contains("appbar: (目 录) (字 体) (换 肤) (亮 度) | 其他设置", Phone.Screen);
            Phone.Do("tap 上一章");
            Assert.Equal("已是最前章", PhoneHost.Messages.Last());

            // The position, page 2 of chapter one, must survive leaving the book and reopening it
            // from the shelf.
            Phone.Do("back", "back", "tap 诛仙");
            Assert.Equal("第2/2页    第一章 青云", Phone.Tray);
            Phone.Do("back", "tap 诛仙");
            Assert.Equal("第2/2页    第一章 青云", Phone.Tray);

            // From chapter one, five taps of 下一章 reach 第六章, the last chapter, so one more tap
            // gives the 已是最后章 message.
            Phone.Do("touch 240 400", "tap 下一章", "tap 下一章", "tap 下一章", "tap 下一章", "tap 下一章");
            Assert.Equal("第1/1页    第六章 归来", Phone.Tray);
            Phone.Do("tap 下一章");
            Assert.Equal("已是最后章", PhoneHost.Messages.Last());
        }

        [Fact]
        public void J9_ReadingSettingsArePreviewedSavedOrRestored()
        {
            Phone.Reset();
            Phone.Shelve("诛仙");
            Phone.Start();
            // Each + adds one to the size: 26 becomes 27 here, and four taps later it is 30.
            // Cancel puts the preview back to 26. The bitmap header shows size, font and weight.
            Phone.Do("tap 诛仙", "touch 240 400", "appbar 字 体", "tap +");
            Assert.Contains("┌ 27 Arial Normal", Phone.Screen);
            Phone.Do("appbar 取消");
            Assert.Contains("┌ 26 Arial Normal", Phone.Screen);

            Phone.Do("touch 240 400", "appbar 字 体", "tap +", "tap +", "tap +", "tap +", "tap 宋体", "tap 加粗", "appbar 确定");
            Assert.Equal(new[] { 30, 1, 1 }, new[] { Phone.Setting.fontSize, Phone.Setting.fontFamily, Phone.Setting.fontWeight });
            Assert.Contains("┌ 30 SimSun Bold", Phone.Screen);
            Assert.Contains("│ \t\t青云山脉连绵百里，峰峦起伏\n", Phone.Screen);

            // "tap Slider" works because Find falls back to the element's type name when no name,
            // text or content matches.
            Phone.Do("touch 240 400", "appbar 换 肤", "tap 宁静夜晚", "appbar 亮 度", "tap Slider", "appbar 亮 度");
            Assert.Contains("#FFD3D3D3 on #FF000000", Phone.Screen);
            Assert.Equal(3, Phone.Setting.skinIndex);
            Assert.Equal(80, Phone.Setting.lightValue);

            Phone.Do("appbar 其他设置", "tap 翻页动画", "tap 堆叠", "appbar 其他设置", "touch 240 400");
            Assert.True(Phone.Setting.flipOpen);
            Assert.Equal(0, Phone.Setting.flipType);
            // Drag reports Down at 400, Moves at 360, 320 … 120 and a last Move at 100, then Up.
            // With the stacked flip, dragging from right to left turns forward to page 2.
            Phone.Do("drag 400 100 400");
            Assert.Equal("第2/2页    第一章 青云", Phone.Tray);
        }

        [Fact]
        public void J10_RankListOfACategoryRefreshesAndOpensARow()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("swipe 1", "tap 武侠仙侠");
            Phone.See("武侠仙侠", "修真世界");
            // Print writes each list row as "• " plus its parts joined by two spaces. Field 0
            // holds the bullet and the first part, so field 1 is the second part, here the title.
            string rows = string.Join("|", Phone.Screen.Split('\n').Where(l => l.StartsWith("• ")).Select(l => l.Split("  ")[1]));
            Assert.Equal("笑傲江湖|诛仙|修真世界", rows);
            Phone.Do("tap 刷新");
            Phone.Until(() => 3 == Phone.Screen.Split('\n').Count(l => l.StartsWith("• ")));
            Phone.Do("tap 金庸");
            Assert.IsType<BookAbstractPage>(PhoneHost.Page);
            Assert.Contains("作者：金庸", Phone.Screen);
        }

        [Fact]
        public void J11_SearchByButtonMorePagesTextBoxAndNoResult()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("swipe 2", "tap 永生");
            // "<bitmap 6x8>" is a WriteableBitmap with no text lines drawn, which Describe prints
            // by its size.
            Phone.See("• <bitmap 6x8>  永生  梦入神机  东方玄幻  [下载]  总点击：87000", "• 更多...");
            Phone.Do("tap 更多...");
            Phone.See("<bitmap 6x8>  永生之门");
            Assert.DoesNotContain("更多...", Phone.Screen);

            Phone.Do("type keywordText 萧鼎", "enter keywordText");
            Phone.See("诛仙  萧鼎");
            Phone.Do("type keywordText 没有这本书", "tap 搜索");
            Phone.Until(() => PhoneHost.Messages.Count > 0);
            Assert.Equal("无符合条件的结果！", PhoneHost.Messages.Single());
            // Command trims the whole line first, so "type keywordText  " gives the box an empty
            // text. A search with an empty keyword must then leave MainPage in place.
            Phone.Do("back", "type keywordText  ", "tap buttonSearch");
            Assert.IsType<MainPage>(PhoneHost.Page);
            // The keyword holds URL-special characters, and the search page must show them
            // unchanged.
            Phone.Do("type keywordText 50%&1", "tap buttonSearch");
            Assert.Contains("[keywordText: 50%&1_]", Phone.Screen);
        }

        [Fact]
        public void J12_AbstractOfAFoundBookFetchesItsDescriptionAndDownloads()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("swipe 2", "tap 笑傲江湖");
            Phone.See("金庸");
            Phone.Do("tap 金庸");
            Phone.See("华山派大弟子令狐冲", "总点击：150000", "<bitmap 6x8>");
            Phone.Do("tap 下载");
            // Describe adds "(disabled)" to a disabled ContentControl, so the button must have
            // turned into a disabled 已下载.
            Assert.Contains("[已下载](disabled)", Phone.Screen);
            Assert.True(BookStore.getInstance().isBookExistig(1005));
            Phone.Until(() => 1005202 == Book(1005).lastchapterid);
        }

        [Fact]
        public void J13_ThemeCyclesThroughThreeAndIsSaved()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("appbar 切换背景");
            // The theme goes 0 → 1 → 2 → 0. Theme 0 has no image brush, so Describe gives "" and
            // the trimmed line is just "panorama:".
            Assert.Contains("panorama <background1.jpg>:", Phone.Screen);
            Phone.Do("appbar 切换背景");
            Assert.Contains("panorama <background2.jpg>:", Phone.Screen);
            Assert.Equal(2, Phone.Setting.mainTheme);
            Phone.Do("appbar 切换背景");
            Assert.Contains("panorama:", Phone.Screen);
            Assert.Equal(0, Phone.Setting.mainTheme);
        }

        [Fact]
        public void J14_HelpLinksOpenTheBrowser()
        {
            Phone.Reset();
            Phone.Start();
            Phone.Do("appbar 帮助");
            Assert.IsType<Help>(PhoneHost.Page);
            // Find matches x:Name first, so the help text blocks are tapped by name.
            Phone.Do("tap textBlock3", "tap textBlock6");
            Assert.Equal(new[] { "http://news.reader.example/zhuanti/reader/", "http://game.reader.example/reader/winphone.html" }, PhoneHost.Browsed.Select(u => u.ToString()));
        }

        [Fact]
        public void J15_ExitAsksFirstAndEndsTheApp()
        {
            Phone.Reset();
            Phone.Start();
            // The cancelled question keeps the app running. ShowMessage resets the answer to OK,
            // so the second back confirms the question and ends the app.
            Phone.Do("answer cancel", "back");
            Assert.Equal("确定要退出书友看小说吗?", PhoneHost.Messages.Last());
            Assert.False(PhoneHost.Ended);
            Phone.Do("back");
            Assert.True(PhoneHost.Ended);
            // Reflection reads the private static s_instance of AyncBookThread, which must be null
            // once the app has ended.
            FieldInfo thread = typeof(BookStoreImpl).GetNestedType("AyncBookThread", BindingFlags.NonPublic).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Null(thread.GetValue(null));
        }

        [Fact]
        public void J15_UnreachableServerShowsTheErrorAndStopsUpdates()
        {
            Phone.Reset(Phone.Keep(1004, 1));
            Phone.Shelve("完美世界");
            Phone.Catalog(null);
            Phone.Start();
            Phone.Until(() => 21 == Book(1004).updatechaptercount);
            // The server address points at a local port from Phone.FreePort, where the test
            // expects no server to answer.
            WebFunc.ServerUrl = "http://127.0.0.1:" + Phone.FreePort() + "/";

            Phone.Do("appbar 全部更新");
            Phone.Until(() => PhoneHost.Messages.Count > 0);
            Assert.Equal("获取数据失败，请检查网络连接!", PhoneHost.Messages.Last());
            Assert.Equal(0, UpdateQueue.getInstance().getQueueCount());
            Assert.Equal("", Phone.Tray);
            Phone.Do("swipe 2", "tap 诛仙");
            Phone.Until(() => PhoneHost.Messages.Count > 1);
            PhoneHost.Wait();
            // Both the update and the search must each report the connection failure, and no
            // loading text may be left on screen.
            Assert.Equal(2, PhoneHost.Messages.Count(m => "获取数据失败，请检查网络连接!" == m));
            Assert.DoesNotContain("正在加载...", Phone.Screen);
        }
    }
}
