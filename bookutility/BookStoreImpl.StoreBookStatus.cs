/*
 * Per-book chapter counts and reading position, saved as the book's status file with
 * DataContractSerializer. A book without a status file gets the constructor defaults.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        public sealed class StoreBookStatus
        {
            public int lastchapterid { get; set; }
            public int storechaptercount { get; set; }
            public int allchaptercount { get; set; }
            public bool reachend;
            public bool newbook;
            public int currentchapterid;
            public int readPos;

            /// <summary>
            /// Number of chapters known but not yet stored, never negative. Example:
            /// allchaptercount 120 and storechaptercount 100 give 20; a stored count above the
            /// total gives 0.
            /// </summary>
            public int getUpdateChapterCount()
            {
                int count = allchaptercount - storechaptercount;
                if (count < 0)
                    count = 0;
                return count;
            }

            public StoreBookStatus()
            {
                lastchapterid = 0;
                storechaptercount = 0;
                allchaptercount = 0;
                reachend = false;
                newbook = true;
                currentchapterid = 0;
                readPos = 0;
            }

            /// <summary>
            /// Unlike loadStoreBookInfo, a missing file yields a default status with newbook true
            /// rather than null.
            /// </summary>
            public static StoreBookStatus loadStoreBookStatus(int bookid)
            {
                Stream filestream = FileIO.openBookStatusFileRead(bookid);
                if (null == filestream)
                    return new StoreBookStatus();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreBookStatus));
                    Object o = ser.ReadObject(filestream);
                    return (StoreBookStatus)o;
                }
                finally
                {
                    filestream.Close();
                }
            }
            public void saveStoreBookStatus(int bookid)
            {
                Stream filestream = FileIO.openBookStatusFileWrite(bookid);
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreBookStatus));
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
