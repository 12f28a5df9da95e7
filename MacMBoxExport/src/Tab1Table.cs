/*
 * Holds a row model and a table data source for a list of titles; the table's row count is the
 * current length of Tab1TableList, which callers fill directly.
 */
using AppKit;
using System.Collections.Generic;

namespace MacMBoxExport
{
    public class Tab1Table
    {
        public string Title { get; set; } = "";

        public Tab1Table()
        {

        }

        public Tab1Table(string title)
        {
            this.Title = title;
        }
    }

    public class Tab1TableDataSource : NSTableViewDataSource
    {
        public List<Tab1Table> Tab1TableList = new List<Tab1Table>();

        public Tab1TableDataSource()
        { }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab1TableList.Count;
        }
    }
}
