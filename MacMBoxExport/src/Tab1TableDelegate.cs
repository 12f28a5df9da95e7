/*
 * Supplies text cells for the Tab1 table, reading each title by row index from the
 * Tab1TableDataSource given to the constructor.
 */
using AppKit;

namespace MacMBoxExport
{
    public class Tab1TableDelegate : NSTableViewDelegate
    {

		private const string CellIdentifier = "ProdCell";

		Tab1TableDataSource DataSource;

        public Tab1TableDelegate()
        {

        }


        /// <summary>
        /// Only this constructor sets DataSource, and GetViewForItem indexes its list, so the
        /// delegate must be created this way.
        /// </summary>
        public Tab1TableDelegate(Tab1TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Reuses a view registered under ProdCell when the table has one; otherwise it builds
            // a plain read-only text field that cuts long titles at the end.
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


            // Only the column titled exactly "Files/ Folders" gets text and a tooltip.
            if (tableColumn.Title == "Files/ Folders")
            {
                cellView.StringValue = DataSource.Tab1TableList[(int)row].Title;
                cellView.ToolTip = DataSource.Tab1TableList[(int)row].Title;
            }
            
            return cellView;
        }
    }
}
