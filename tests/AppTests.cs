// 应用（WinphoneReader）的启动与页面导航
using System;
using System.Linq;
using bookutility;
using WindowsPhone;
using WinphoneReader;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        [Fact]
        public void J1_StartShowsShelfRankAndSearchWithTheServersUpdateCounts()
        {
            // The count of 2 is polled for at the end of the first run, so the second start can
            // show it on the shelf row.
            Phone.Reset(Phone.Keep(1001, 4));
            Phone.Shelve("诛仙");
            Phone.Catalog(null);
            BookStoreImpl.StoreReadSetting saved = new BookStoreImpl.StoreReadSetting { fontSize = 30 };
            saved.saveStoreReadSetting();

            App app = Phone.Start();
            Assert.Equal(30, app.ReadSetting.fontSize);
            // PhoneHost.Screen brackets the selected panorama item, so the shelf is the item shown
            // first.
            Assert.Contains("panorama: [书架] 排行榜 搜索", Phone.Screen);
            Assert.Contains("<stat_new.png>  诛仙", Phone.Screen);
            Phone.Until(() => 2 == BookStore.getInstance().getBook(1001).updatechaptercount);

            // A plain Quit raises Closing, so the "2" checked after the restart must have outlived
            // a full close.
            PhoneHost.Quit();
            Phone.Start();
            Assert.Contains("<stat_new.png>  诛仙  2", Phone.Screen);
            Phone.Do("swipe 1");
            Assert.Contains("<武侠仙侠.png>", Phone.Screen);
            Phone.Do("swipe 2");
            Assert.Contains("[诛仙]", Phone.Screen);

            // 从墓碑状态恢复：Launching 不再运行
            PhoneHost.Quit(true);
            PhoneHost.Start(new App(), "/MainPage.xaml", true);
            Assert.Contains("<stat_new.png>  诛仙  2", Phone.Screen);
        }

        [Fact]
        public void NavigationHandsOnTheQueryAndGoesBackToTheSamePage()
        {
            Phone.Reset();
            Phone.Start();
            // The query carries 诛仙 percent-encoded, and the test expects the page to show it in
            // keywordText.
            PhoneHost.Frame.Navigate(new Uri("/FindBookPage.xaml?keyword=%E8%AF%9B%E4%BB%99", UriKind.Relative));
            Phone.See("[keywordText: 诛仙_]", "萧鼎");
            FindBookPage find = Assert.IsType<FindBookPage>(PhoneHost.Page);
            Assert.Equal("/MainPage.xaml", PhoneHost.Frame.BackStack.Single().Source.OriginalString);

            Phone.Do("tap 萧鼎");
            Assert.IsType<BookAbstractPage>(PhoneHost.Page);
            Assert.Equal("/FindBookPage.xaml?keyword=%E8%AF%9B%E4%BB%99", PhoneHost.Frame.BackStack.First().Source.OriginalString);
            // Back must bring back the very same FindBookPage object and leave only MainPage on
            // the back stack, so its results are not rebuilt.
            Phone.Do("back");
            Assert.Same(find, PhoneHost.Page);
            Assert.Single(PhoneHost.Frame.BackStack);
            Assert.Contains("诛仙  萧鼎  古典仙侠", Phone.Screen);
        }
    }
}
