/*
 * What TableView needs from its row provider: the row count, each row's height, and a cell for
 * each row.
 */
namespace Prinovio {
    public interface ITableViewDataSource
    {
        int GetNumberOfRowsForTableView(TableView tableView);
        float GetHeightForRowInTableView(TableView tableView, int row);
        TableViewCell GetCellForRowInTableView(TableView tableView, int row);
    }
}
