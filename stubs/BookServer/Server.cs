// 替身（stand-in）：小说站点 Web 接口的小型可用替代品，供 bookutility 的 WebFunc 调用。
// 每个应答都由目录文件（catalog.json，每次请求重新读取）与请求算出，没有预先写好的应答。
// 应答为 {"code":0,"data":...}；参数不对时 code 为 4（WFEC_BAD_REQUEST_PARAM），没有这个接口时为 5（WFEC_API_ID_UNEXISTING）。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace BookServer
{
    public sealed class Chapter
    {
        public int chapterId;
        public string chapterName = "";
        public List<string> paragraphs = new List<string>();
    }

    public sealed class Tome
    {
        public int tomeId;
        public List<Chapter> chapters = new List<Chapter>();
    }

    public sealed class Book
    {
        public int authorId, authorization, bookId, categoryId, level, parentCategoryId, serialStatus, status;
        public int totalClick, totalFavorite, totalRecommend, totalReject;
        public string authorName = "", bookName = "", categoryName = "", createTime = "", description = "", parentCategoryName = "", updateTime = "";
        public string cover = "";
        public List<Tome> tomes = new List<Tome>();

        // 按次序的全部章节，带所在的卷
        public List<KeyValuePair<Tome, Chapter>> Chapters()
        {
            return tomes.SelectMany(t => t.chapters.Select(c => new KeyValuePair<Tome, Chapter>(t, c))).ToList();
        }
    }

    public sealed class Catalog
    {
        public List<Book> books = new List<Book>();

        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static Catalog Load(string path)
        {
            return JsonSerializer.Deserialize<Catalog>(File.ReadAllText(path), Options);
        }
    }

    public sealed class Server : IDisposable
    {
        public const int PageSize = 2;
        public const int ChapterListMax = 20;

        sealed class BadParam : Exception { }

        readonly HttpListener m_listener = new HttpListener();

        public Server(int port, string catalogPath)
        {
            CatalogPath = catalogPath;
            Url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }
        public string CatalogPath { get; set; }

        public void Dispose() { m_listener.Close(); }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception e) { Console.Error.WriteLine(e); ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            NameValueCollection q = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            Catalog catalog = Catalog.Load(CatalogPath);
            byte[] body;
            if (path.StartsWith("cover/"))
            {
                Book book = catalog.books.FirstOrDefault(b => path == "cover/" + b.bookId + ".gif");
                if (null == book) { ctx.Response.StatusCode = 404; return; }
                ctx.Response.ContentType = "image/gif";
                body = Convert.FromBase64String(book.cover);
            }
            else
            {
                string site = "http://" + ctx.Request.Url.Authority + "/";
                object answer;
                try { answer = new { code = 0, data = Answer(path, q, catalog, site) }; }
                catch (BadParam) { answer = new { code = 4 }; }
                catch (KeyNotFoundException) { answer = new { code = 5 }; }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                body = JsonSerializer.SerializeToUtf8Bytes(answer, Catalog.Options);
            }
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        static object Answer(string api, NameValueCollection q, Catalog catalog, string site)
        {
            switch (api)
            {
                case "search":
                {
                    string keyword = q["keyword"];
                    int page = Int(q["page"]);
                    if (string.IsNullOrEmpty(keyword) || page < 1) throw new BadParam();
                    List<Book> found = catalog.books.Where(b => b.bookName.Contains(keyword) || b.authorName.Contains(keyword)).ToList();
                    return new
                    {
                        pageList = found.Skip((page - 1) * PageSize).Take(PageSize).Select(b => Model(b, site, false)).ToList(),
                        pageCount = (found.Count + PageSize - 1) / PageSize,
                    };
                }
                case "bookinfo":
                {
                    Book book = null != q["bookname"] ? catalog.books.FirstOrDefault(b => b.bookName == q["bookname"]) : Find(catalog, q);
                    if (null == book) throw new BadParam();
                    return Model(book, site, true);
                }
                case "rank":
                {
                    int category = Int(q["category"]);
                    IEnumerable<Book> books = -1 == category ? catalog.books.OrderByDescending(b => b.createTime)
                        : catalog.books.Where(b => 0 == category || b.parentCategoryId == category).OrderByDescending(b => b.totalClick);
                    return books.Select(b => Model(b, site, false)).ToList();
                }
                case "chaptercount":
                    return Find(catalog, q).Chapters().Count;
                case "firstchapter":
                {
                    List<KeyValuePair<Tome, Chapter>> chapters = Find(catalog, q).Chapters();
                    return 0 == chapters.Count ? null : Chapter(chapters[0], 1);
                }
                case "chapterlist":
                {
                    List<KeyValuePair<Tome, Chapter>> chapters = Find(catalog, q).Chapters();
                    int lastchapterid = Int(q["lastchapterid"]);
                    int last = chapters.FindIndex(c => c.Value.chapterId == lastchapterid);
                    if (last < 0) throw new BadParam();
                    List<object> after = chapters.Select((c, i) => Chapter(c, i + 1)).Skip(last + 1).Take(ChapterListMax).ToList();
                    return 0 == after.Count ? null : after;
                }
                case "updateinfo":
                {
                    List<object> infos = new List<object>();
                    foreach (string item in (q["books"] ?? "").Split(','))
                    {
                        string[] pair = item.Split(':');
                        if (2 != pair.Length) throw new BadParam();
                        int bookid = Int(pair[0]), lastchapterid = Int(pair[1]);
                        Book book = catalog.books.FirstOrDefault(b => b.bookId == bookid);
                        if (null == book) continue;
                        List<KeyValuePair<Tome, Chapter>> chapters = book.Chapters();
                        int last = chapters.FindIndex(c => c.Value.chapterId == lastchapterid);
                        infos.Add(new { bookId = book.bookId, isHasUpdate = last < chapters.Count - 1 });
                    }
                    return infos;
                }
            }
            throw new KeyNotFoundException(api);
        }

        static int Int(string s)
        {
            int n;
            if (!int.TryParse(s, out n)) throw new BadParam();
            return n;
        }

        static Book Find(Catalog catalog, NameValueCollection q)
        {
            int id = Int(q["bookid"]);
            Book book = catalog.books.FirstOrDefault(b => b.bookId == id);
            if (null == book) throw new BadParam();
            return book;
        }

        static object Chapter(KeyValuePair<Tome, Chapter> c, int ordernum)
        {
            return new
            {
                chapterId = c.Value.chapterId,
                tomeId = c.Key.tomeId,
                ordernum = ordernum,
                chapterName = c.Value.chapterName,
                content = string.Concat(c.Value.paragraphs.Select(p => "<p>" + p + "</p>")),
            };
        }

        // 书的信息；列表里不带简介，要时按书名取
        static object Model(Book b, string site, bool withDescription)
        {
            List<KeyValuePair<Tome, Chapter>> chapters = b.Chapters();
            Chapter last = chapters.Count > 0 ? chapters[chapters.Count - 1].Value : new Chapter();
            return new
            {
                b.authorId, b.authorName, b.authorization, b.bookId, b.bookName, b.categoryId, b.categoryName,
                coverUrl = site + "cover/" + b.bookId + ".gif",
                b.createTime,
                description = withDescription ? b.description : "",
                b.level, b.parentCategoryId, b.parentCategoryName, b.serialStatus, b.status,
                b.totalClick, b.totalFavorite, b.totalRecommend, b.totalReject,
                totalWord = chapters.Sum(c => c.Value.paragraphs.Sum(p => p.Length)),
                updateChapterId = last.chapterId,
                updateChapterName = last.chapterName,
                b.updateTime,
            };
        }
    }
}
