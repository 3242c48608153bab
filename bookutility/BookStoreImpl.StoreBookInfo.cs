/*
 * Holds a stored book's descriptive fields, copied from a WebFunc.BookModel when the book is
 * added. It reads and writes them as the per-book info file with DataContractSerializer, and
 * CompareTo orders two records field by field.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        public sealed class StoreBookInfo : IComparable<StoreBookInfo>
        {
            public string bookname { get; set; }
            public int categoryid { get; set; }
            public string categoryname { get; set; }
            public int parentcategoryid { get; set; }
            public string parentcategoryname { get; set; }
            public int authorid { get; set; }
            public string authorname { get; set; }
            public string description { get; set; }
            public string coverurl { get; set; }
            public StoreBookInfo() { }
            public StoreBookInfo(WebFunc.BookModel bookmodel)
            {
                bookname = bookmodel.bookName;
                categoryid = bookmodel.categoryId;
                categoryname = bookmodel.categoryName;
                parentcategoryid = bookmodel.parentCategoryId;
                parentcategoryname = bookmodel.parentCategoryName;
                authorid = bookmodel.authorId;
                authorname = bookmodel.authorName;
                description = bookmodel.description;
                coverurl = bookmodel.coverUrl;
            }
            /// <summary>
            /// Compares name, category id, category name, parent category id, parent category name,
            /// author id, author name, description and cover URL, returning at the first
            /// difference. Strings compare case-insensitively in the current culture, with null
            /// before any string, and ids compare by subtraction. Example: equal names with
            /// categoryid 3 against 5 return -2. The result is zero only when every field matches.
            /// </summary>
            public int CompareTo(StoreBookInfo other)
            {
                int c = String.Compare(bookname, other.bookname, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                if (categoryid != other.categoryid)
                    return categoryid - other.categoryid;
                c = String.Compare(categoryname, other.categoryname, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                if (parentcategoryid != other.parentcategoryid)
                    return parentcategoryid - other.parentcategoryid;
                c = String.Compare(parentcategoryname, other.parentcategoryname, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                if (authorid != other.authorid)
                    return authorid - other.authorid;
                c = String.Compare(authorname, other.authorname, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                c = String.Compare(description, other.description, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                c = String.Compare(coverurl, other.coverurl, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                    return c;
                return 0;
            }

            /// <summary>
            /// Returns null when the file cannot be opened; StoreCacheItem then leaves its view
            /// null, and loadBooks drops the book. A read that fails after opening throws once the
            /// stream is closed.
            /// </summary>
            public static StoreBookInfo loadStoreBookInfo(int bookid)
            {
                Stream filestream = FileIO.openBookInfoFileRead(bookid);
                if (null == filestream)
                    return null;
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreBookInfo));
                    Object o = ser.ReadObject(filestream);
                    return (StoreBookInfo)o;
                }
                finally
                {
                    filestream.Close();
                }
            }
            /// <summary>
            /// Replaces the whole info file. Opening can throw, since openBookInfoFileWrite creates
            /// no folders.
            /// </summary>
            public void saveStoreBookInfo(int bookid)
            {
                Stream filestream = FileIO.openBookInfoFileWrite(bookid);
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreBookInfo));
                    ser.WriteObject(filestream, this);
                }
                finally
                {
                    filestream.Close();
                }
            }
        }

    }
}
