/*
 * App-wide reading and shelf preferences, stored as books/readsetting with DataContractSerializer.
 * The constructor values are what a missing file yields.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace bookutility
{
    public sealed partial class BookStoreImpl
    {
        public sealed class StoreReadSetting
        {
            public int fontSize;
            public int fontFamily;
            public int skinIndex;
            public double lineSpace;

            public int lightValue;
            public int mainTheme; //主题选择
            public int fontWeight;
            public int shelfMode; //书架显示模式
            public bool flipOpen; //是否开启翻页动画
            public int flipType; //翻页动画类型

            public StoreReadSetting()
            {
                fontSize = 26;
                fontFamily = 0;
                skinIndex = 0;
                lineSpace = 0.4;
                lightValue = 150;
                mainTheme = 0;
                fontWeight = 0;
                shelfMode = 0;
                flipOpen = false;
                flipType = 1;
            }

            /// <summary>
            /// The read opener returns null on any open failure and creates the books folder, so
            /// defaults are returned and a later save can create the file.
            /// </summary>
            public static StoreReadSetting loadStoreReadSetting()
            {
                Stream filestream = FileIO.openReadSettingFileRead();
                if (null == filestream)
                    return new StoreReadSetting();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreReadSetting));
                    Object o = ser.ReadObject(filestream);
                    return (StoreReadSetting)o;
                }
                finally
                {
                    filestream.Close();
                }
            }
            /// <summary>
            /// Rewrites the whole file; the open can throw.
            /// </summary>
            public void saveStoreReadSetting()
            {
                Stream filestream = FileIO.openReadSettingFileWrite();
                try
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(StoreReadSetting));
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
