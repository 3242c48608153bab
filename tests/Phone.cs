// 测试的手机：进程内的书站替身，先清空的独立存储，每个测试一个新启动的 App，命令与控制台的相同
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using bookutility;
using Microsoft.Phone.Shell;
using WindowsPhone;
using WinphoneReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Its static constructor runs once per test process, so the storage wipe and the server start
    /// happen once. Reset then restores state between tests.
    /// </summary>
    static class Phone
    {
        public static readonly BookServer.Server Server;
        static readonly string s_catalog = Path.Combine(AppContext.BaseDirectory, "catalog.json");
        /// <summary>
        /// The server reads this per-process temporary copy, so tests can edit the catalog while
        /// catalog.json itself stays unchanged.
        /// </summary>
        static readonly string s_testCatalog = Path.Combine(Path.GetTempPath(), "winphonereader-catalog-" + Environment.ProcessId + ".json");

        static Phone()
        {
            // Removes everything left in isolated storage by earlier runs.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            Server = new BookServer.Server(FreePort(), s_testCatalog);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused loopback port. The listener is stopped at once,
            // so the port is free but not reserved.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Undo actions for handlers attached to the singletons; Reset runs and clears them.
        /// </summary>
        static readonly List<Action> s_unsubscribe = new List<Action>();

        // 测试在单例上挂的处理函数，Reset 时取下
        public static void OnBookInfo(DataCache.OnDataCacheBookInfoUpdate h)
        {
            DataCache.getInstance().Event_BookInfoUpdate += h;
            s_unsubscribe.Add(() => DataCache.getInstance().Event_BookInfoUpdate -= h);
        }

        public static void OnStatus(OnUpdateQueueBookStatusChanged h)
        {
            UpdateQueue.getInstance().EventStatusChanged += h;
            s_unsubscribe.Add(() => UpdateQueue.getInstance().EventStatusChanged -= h);
        }

        // 回到初始：前一个应用结束，书架清空，阅读设置为缺省，书站的目录复原（edit 可改动它）
        public static void Reset(Action<JsonNode> edit = null)
        {
            // The previous app is ended first so that no page handler still reacts while the state
            // is torn down.
            PhoneHost.Quit();
            PhoneHost.Wait(0.1);
            s_unsubscribe.ForEach(u => u());
            s_unsubscribe.Clear();
            // Points WebFunc back at the test server, since a test may redirect ServerUrl.
            WebFunc.ServerUrl = Server.Url;
            // Updates are stopped and the writer thread is flushed before books are removed, so no
            // download or pending write touches a removed book.
            UpdateQueue.getInstance().stopUpdateAll();
            Flush();
            foreach (BookStore.BookView b in BookStore.getInstance().getBooks())
                BookStore.getInstance().removeBook(b.bookid);
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (isf.FileExists("books/readsetting")) isf.DeleteFile("books/readsetting");
            Catalog(edit);
        }

        // 等书架存储的线程写完：停下它（余下的任务先做完），下次用时再起
        public static void Flush()
        {
            BookStore.getInstance().uninitialize();
        }

        public static void Catalog(Action<JsonNode> edit)
        {
            // Every call starts from the pristine catalog.json, so edits from earlier calls never
            // accumulate.
            JsonNode catalog = JsonNode.Parse(File.ReadAllText(s_catalog));
            edit?.Invoke(catalog);
            File.WriteAllText(s_testCatalog, catalog.ToJsonString());
        }

        // 目录里只留这本书的前 keep 章
        public static Action<JsonNode> Keep(int bookid, int keep)
        {
            // The tomes are walked in order and keep shrinks by what each tome retains. For
            // example, with tomes of 3 and 3 chapters and keep 4, the first tome keeps 3, the
            // second keeps 1, and any later tome keeps 0 (Math.Max clamps).
            return catalog =>
            {
                JsonNode book = catalog["books"].AsArray().First(b => (int)b["bookId"] == bookid);
                foreach (JsonNode tome in book["tomes"].AsArray())
                {
                    JsonArray chapters = tome["chapters"].AsArray();
                    while (chapters.Count > Math.Max(0, keep)) chapters.RemoveAt(chapters.Count - 1);
                    keep -= chapters.Count;
                }
            };
        }

        public static App Start()
        {
            App app = new App();
            PhoneHost.Start(app, "/MainPage.xaml");
            return app;
        }

        // 一行一个命令，每个之后让调度器跑到安静
        public static void Do(params string[] commands)
        {
            foreach (string c in commands)
            {
                PhoneHost.Command(c);
                PhoneHost.Wait();
            }
        }

        public static void Until(Func<bool> done)
        {
            // RunUntil returns false if the condition never comes true, which fails the test with
            // "timed out".
            Assert.True(PhoneHost.RunUntil(done), "timed out");
        }

        public static string Screen { get { return PhoneHost.Screen(); } }

        // 等到屏幕上出现这些文字（它们来自书站的应答时）
        public static void See(params string[] texts)
        {
            Until(() => texts.All(Screen.Contains));
        }

        public static string Tray
        {
            get
            {
                ProgressIndicator p = SystemTray.GetProgressIndicator(PhoneHost.Page);
                // Gives an empty string when the page has no progress indicator or it is hidden.
                return null != p && p.IsVisible ? p.Text : "";
            }
        }

        public static BookStoreImpl.StoreReadSetting Setting { get { return BookStoreImpl.StoreReadSetting.loadStoreReadSetting(); } }

        // 由书名取得书站上的书（DataCache 的书籍信息）
        public static DataCache.BookInfo Fetch(string name)
        {
            DataCache.BookInfo found = null;
            // The filter on UT_GETINFO and the name skips unrelated info events. The handler stays
            // attached until the next Reset.
            DataCache.OnDataCacheBookInfoUpdate h = (info, ut, param) => { if (DataCache.UpdateType.UT_GETINFO == ut && name == info.getBookModel().bookName) found = info; };
            OnBookInfo(h);
            DataCache.getInstance().doGetBookInfo(name);
            Until(() => null != found);
            return found;
        }

        // 把书放上书架并下载完它在书站上的章节
        public static int Shelve(string name)
        {
            DataCache.BookInfo info = Fetch(name);
            bool done = false;
            // Only the done event for this book ends the wait; events for other books are ignored.
            OnUpdateQueueBookStatusChanged h = (id, ctype, count, current) => { if (id == info.BookID && BookStatusChangeType.BSCT_UPDATE_DONE == ctype) done = true; };
            OnStatus(h);
            BookStore.getInstance().addBook(info);
            UpdateQueue.getInstance().addNewBook(info.BookID);
            Until(() => done);
            return info.BookID;
        }
    }
}
