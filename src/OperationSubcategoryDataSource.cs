using System;
using System.Collections.Generic;
using Prinovio;
using UnityEngine;

/// <summary>
/// Table rows for a list of operations; factory binds a new or reused cell to its operation.
/// A null list has no rows.
/// </summary>
public class OperationSubcategoryDataSource : ITableViewDataSource
{
    public List<Operation> data;

    private static Operation defOperation = new Operation();

    public Func<Operation, GameObject, TableViewCell> factory;
    GameObject _cellPrefab;
    float cellHeight;

    /// <summary>
    /// Reuse id of the cells: sources with different prefabs on one table need different ids.
    /// </summary>
    public string rId = "a";

    public GameObject cellPrefab
    {
        set
        {
            _cellPrefab = value;
            cellHeight = _cellPrefab.GetComponent<RectTransform>().rect.height;
        }
    }

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return data == null ? 0 : data.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return cellHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TableViewCell cell = tableView.GetReusableCell(CacheId());
        if (!cell)
        {
            var obj = UnityEngine.Object.Instantiate(_cellPrefab);
            cell = obj.GetComponent<TableViewCell>();
            cell._id = CacheId();
        }

        if (data.Count <= row)
        {
            Debug.LogError("out of range data");
            return factory(defOperation, cell.gameObject);
        }

        return factory(data[row], cell.gameObject);
    }

    public string CacheId()
    {
        return rId;
    }
}
