/*
 * Holds one replaceable IBookStore that the rest of the library reaches through getInstance. It
 * starts as BookStoreImpl.getInstance() and changes only through setInstance or
 * setDefaultInstance. The file also decodes image streams, trying the GIF decoder first and
 * falling back to BitmapImage. It has a switch that gates debug output, and two plain carriers
 * filled from WebFunc models: BookView, whose cover loads lazily from the current store, and
 * StoreChapterInfo.
 */
using System.IO;
using System.Windows.Media;
using System.Diagnostics;
using System;
using System.Windows.Media.Imaging;

namespace bookutility
{
    // 书籍信息管理单元，负责对本地架上书籍进行管理
    public static class BookStore
    {
        // 使用传入的流填充一个位图对象
        public static ImageSource StreamToBitmapImage(Stream stream)
        {
            try
            {
                // The GIF decoder gets the first try, and a non-null result is returned at once.
                // Only a null result lets the same stream object reach BitmapImage.
                ImageSource gis = GifDecoder.ToBitmap(stream);
                if (null != gis) return gis;
                var bi = new BitmapImage();
                bi.SetSource(stream);
                return bi;
            }
            catch (System.Exception)
            {
                // Any exception from either decoder becomes a null result, so callers must test
                // for null instead of catching.
                return null;
            }
        }

        // 获取数据操作接口
        public static IBookStore getInstance()
        {
            // Returns whatever was last stored, with no null check, so a null given to setInstance
            // comes back as null here.
            return s_instance;
        }

        // 设置使用的带读取实现
        public static void setInstance(IBookStore bookstore)
        {
            s_instance = bookstore;
        }

        // 设置使用默认数据库读书
        public static void setDefaultInstance()
        {
            s_instance = BookStoreImpl.getInstance();
        }

        // 初始化BookStore自身
        private static IBookStore s_instance = BookStoreImpl.getInstance();
        /// <summary>
        /// Debug output stays off until setOutputDebugInfo(true). outDebug reads this flag on every
        /// call.
        /// </summary>
        private static bool outputdebuginfo = false;

        // 设置输出调试信息
        public static void setOutputDebugInfo(bool b)
        {
            outputdebuginfo = b;
        }

        // 输出调试信息
        public static void outDebug(string format, params object[] args)
        {
            // Uses Debug.WriteLine(format, args), so placeholders such as {0} are filled from
            // args. When the flag is off nothing is written, but the caller has still built the
            // argument array.
            if(outputdebuginfo) Debug.WriteLine(format, args);
        }

        // 书本视图实体类信息
        public sealed class BookView
        {
            // 构造函数，类似于C#的无参构造函数，在此应该初始化所有的业务数据参数
            public BookView()
            {
            }

            // 构造函数，类似于C#的类似拷贝构造函数，此时传入的参数用于构造视图对象并填充相应的值
            public BookView(WebFunc.BookModel bookmodel)
            {
                bookid = bookmodel.bookId;
                bookname = bookmodel.bookName;
                author = bookmodel.authorName;
                category = bookmodel.categoryName;
                description = bookmodel.description;
                // A book built from a web model starts with no pending chapters and is marked new
                // and not being read. lastchapterid, currentchapterid and readPos keep their
                // default of 0.
                updatechaptercount = 0;
                newbook = true;
                reading = false;
            }

            // 此书是否有新章节可下载
            public bool hasupdate
            {
                // True only for a positive count. Zero or a negative value means nothing to
                // download.
                get { return updatechaptercount > 0; }
            }

            // 设置书的封面
            public void setCoverImage(ImageSource source)
            {
                cover = source;
            }

            // 获取书的封面
            public ImageSource getCoverImage()
            {
                // On the first call without a cover, this asks the current store by bookid and
                // caches the answer. If the store returns null, the next call asks again.
                // setCoverImage can preset or replace the cached value.
                if (null == cover) cover = BookStore.getInstance().getBookCover(bookid);
                return cover;
            }

            // 此书的唯一标示ID
            public int bookid;

            // 此书的名字
            public string bookname;

            // 此书的作者
            public string author;
            // 此书的分类
            public string category;

            // 此书的简要介绍
            public string description;

            // 此书有多少章节是本地没有的
            public int updatechaptercount;

            // 此书是否为新加入，意味着没有最后阅读章节标志等
            public bool newbook;

            // 此书是否正在被阅读中
            public bool reading;

            // 此书的最新章节ID：从BookStore返回的值为上一次本书库中的最大章节ID，从UpdateQueue返回的值为即将在上述本库中最大章节ID之后开始的章节
            public int lastchapterid;

            // 此书最后阅读章节的ID
            public int currentchapterid;

            // 此书最后阅读的位置
            public int readPos;

            // 这本书的封面
            private ImageSource cover = null;
        }

        /// <summary>
        /// Plain chapter record whose properties wrap private fields. It is either empty or copied
        /// from a WebFunc.ChapterModel.
        /// </summary>
        public sealed class StoreChapterInfo
        {
            // 章节ID
            private int _chapterId;
            public int chapterId
            {
                get { return _chapterId; }
                set { _chapterId = value; }
            }

            // 卷ID
            private int _tomeId;
            public int tomeId
            {
                get { return _tomeId; }
                set { _tomeId = value; }
            }

            // 章节序号
            private int _ordernum;
            public int ordernum
            {
                get { return _ordernum; }
                set { _ordernum = value; }
            }

            // 章节标题
            private string _chapterName;
            public string chapterName
            {
                get { return _chapterName; }
                set { _chapterName = value; }
            }

            public StoreChapterInfo()
            {
            }

            /// <summary>
            /// Copies each model field through its property setter. A null cm throws
            /// NullReferenceException on the first access.
            /// </summary>
            public StoreChapterInfo(WebFunc.ChapterModel cm)
            {
                chapterId = cm.chapterId;
                tomeId = cm.tomeId;
                ordernum = cm.ordernum;
                chapterName = cm.chapterName;
            }
        }
    }
}
