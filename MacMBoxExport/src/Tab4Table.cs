/*
 * Holds a row model with four string columns, all empty by default, and a data source whose row
 * count is the size of Tab4TableList. Tab4TableDelegate reads the same list to fill its cells.
 */
using System.Collections.Generic;
using AppKit;

namespace MacMBoxExport
{
    public class Tab4Table
    {

        public string FirstColumn { get; set; } = "";

        public string SecondColumn { get; set; } = "";

        public string ThirdColumn { get; set; } = "";

        public string FourthColumn { get; set; } = "";

        public Tab4Table() { }

        public Tab4Table(string FirstColumn, string SecondColumn, string ThirdColumn, string FourthColumn)
        {
            this.FirstColumn = FirstColumn;
            this.SecondColumn = SecondColumn;
            this.ThirdColumn = ThirdColumn;
            this.FourthColumn = FourthColumn;
        }


    }

    public class Tab4TableDataSource : NSTableViewDataSource
    {

        /// <summary>
        /// Filled directly by callers; row indexes from the table map straight to positions in this
        /// list.
        /// </summary>
        public List<Tab4Table> Tab4TableList = new List<Tab4Table>();

        public Tab4TableDataSource()
        { }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab4TableList.Count;
        }
    }

}
