/*
 * Holds a catalog's numeric ID and name, plus an observable list of them, so bound controls see
 * items being added or removed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace WinphoneReader
{
    public class CatalogData
    {
        public int CatalogID { get; set; }

        public string CatalogName { get; set; }

        public CatalogData(int id, string name)
        {
            CatalogID = id;
            CatalogName = name;
        }

    }

    public class CatalogDataList : ObservableCollection<CatalogData>
    {
        public CatalogDataList()
        {

        }
    }
}
