/*
 * Fills the four-column Tab4 table: each cell is chosen by its column's title and read from the
 * matching property of that row's Tab4Table in the constructor's data source.
 */
using AppKit;

namespace MacMBoxExport
{
    public class Tab4TableDelegate : NSTableViewDelegate
    {

        private const string CellIdentifier = "ProdCell";

        Tab4TableDataSource DataSource;

        public Tab4TableDelegate() { }

        /// <summary>
        /// DataSource is only set here, and GetViewForItem indexes its list, so the delegate must
        /// be created through this constructor.
        /// </summary>
        public Tab4TableDelegate(Tab4TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Reuses a ProdCell view from the table if one is available; otherwise it creates a
            // read-only, borderless text field that cuts text at the tail.
            NSTextField cellView = (NSTextField)tableView.MakeView(CellIdentifier, this);

            if (cellView == null)
            {
                cellView = new NSTextField();
                cellView.Identifier = CellIdentifier;
                cellView.BackgroundColor = NSColor.Clear;
                cellView.Bordered = false;
                cellView.Selectable = false;
                cellView.Editable = false;
                cellView.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            }
            // Titles must match exactly, and a column with any other title leaves the cell as made
            // or reused. Only the Files column sets a tooltip, so the full name is still available
            // when it is cut off.
            switch (tableColumn.Title)
            {
                case "Files":
                    cellView.StringValue = DataSource.Tab4TableList[(int)row].FirstColumn;
                    cellView.ToolTip = DataSource.Tab4TableList[(int)row].FirstColumn;
                    break;
                case "Total Count":
                    cellView.StringValue = DataSource.Tab4TableList[(int)row].SecondColumn;
                    break;
                case "Converted Count":
                    cellView.StringValue = DataSource.Tab4TableList[(int)row].ThirdColumn;
                    break;
                case "Status":
                    cellView.StringValue = DataSource.Tab4TableList[(int)row].FourthColumn;
                    break;
            }
            return cellView;
        }
    }
}
