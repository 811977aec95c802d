/*
 * ReloadData asks the data source for the row count and heights, builds cumulative row tops, sizes
 * the content and scrolls again. After that, every Update and every scroll recomputes the visible
 * range and moves cells in and out. Setting dataSource only flags a reload, which then runs on the
 * next Update, scrollY set or GetCellAtRow. A data source fetches pooled cells through
 * GetReusableCell when building a cell; any cell it creates must carry an _id so that HideRow can
 * pool it.
 */
using Range = UnityEngine.SocialPlatforms.Range;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Prinovio {
    /// <summary>
    /// Rows are laid out top-down in the content of the ScrollRect on the same object, with the
    /// data source's heights. Only the rows inside the table's rect (scrolled by scrollY) have
    /// cells; the others go back to a pool keyed by the cell's _id.
    /// </summary>
    public class TableView : MonoBehaviour
    {
        private ITableViewDataSource _dataSource;
        /// <summary>
        /// Set by the dataSource setter and cleared at the start of ReloadData.
        /// </summary>
        private bool requiresReload;

        // Top of each row from the content's top; the last entry is the content height.
        private float[] rowTops = new float[1];

        /// <summary>
        /// Row index to its shown cell; after RefreshVisibleRows, every key lies in the visible
        /// range.
        /// </summary>
        private Dictionary<int, TableViewCell> visibleCells = new Dictionary<int, TableViewCell>();
        /// <summary>
        /// Inactive cells per reuse id: HideRow pushes onto the end of a list and GetReusableCell
        /// pops from there.
        /// </summary>
        private Dictionary<string, List<TableViewCell>> reusableCells = new Dictionary<string, List<TableViewCell>>();

        public ITableViewDataSource dataSource {
            get { return _dataSource; }
            set {
                _dataSource = value;
                requiresReload = true;
            }
        }

        public float scrollY {
            // Read as the distance from the content's top to the view's top, as VisibleRows uses
            // it.
            get { return content.anchoredPosition.y; }
            set {
                // The reload comes first, so that Scroll clamps against the new content height.
                if (requiresReload) {
                    ReloadData();
                }
                Scroll(value);
            }
        }

        private RectTransform content {
            get { return GetComponent<ScrollRect>().content; }
        }

        private float viewportHeight {
            get { return GetComponent<RectTransform>().rect.height; }
        }

        void Update()
        {
            // Runs every frame, so drag scrolling by the ScrollRect also brings cells in and out.
            UpdateRows();
        }

        public void ReloadData()
        {
            // Cleared first, so the Scroll below does not start another reload.
            requiresReload = false;
            // Every cell goes back to its pool, because row indices may now stand for other data.
            // The keys are copied because HideRow removes entries from visibleCells during the
            // loop.
            foreach (var row in new List<int>(visibleCells.Keys)) {
                HideRow(row);
            }

            var count = _dataSource == null ? 0 : _dataSource.GetNumberOfRowsForTableView(this);
            // E.g. heights 50 and 70 give rowTops {0, 50, 120} and a content height of 120.
            rowTops = new float[count + 1];
            for (int i = 0; i < count; i++) {
                rowTops[i + 1] = rowTops[i] + _dataSource.GetHeightForRowInTableView(this, i);
            }
            content.sizeDelta = new Vector2(content.sizeDelta.x, rowTops[count]);

            // Clamps the old offset to the new height and shows the rows now in view.
            Scroll(scrollY);
        }

        public TableViewCell GetReusableCell(string id)
        {
            List<TableViewCell> pool;
            // Null when no cell with this id has been hidden yet, or when all of them are back in
            // use.
            if (!reusableCells.TryGetValue(id, out pool) || pool.Count == 0) {
                return null;
            }
            var cell = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            // Reactivated here because HideRow deactivated it.
            cell.gameObject.SetActive(true);
            return cell;
        }

        /// <summary>
        /// Null when the row is not visible.
        /// </summary>
        public TableViewCell GetCellAtRow(int row)
        {
            // Updating first gives a freshly set data source its cells before the lookup.
            UpdateRows();
            TableViewCell cell;
            return visibleCells.TryGetValue(row, out cell) ? cell : null;
        }

        void UpdateRows()
        {
            if (requiresReload) {
                ReloadData();
            } else {
                RefreshVisibleRows();
            }
        }

        void Scroll(float y)
        {
            // E.g. content 120 tall in an 80-tall view gives a maximum of 40; content shorter than
            // the view gives 0.
            var max = Mathf.Max(0, rowTops[rowTops.Length - 1] - viewportHeight);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(y, 0, max));
            RefreshVisibleRows();
        }

        /// <summary>
        /// A table whose rect has no height yet (not laid out) shows all its rows.
        /// </summary>
        Range VisibleRows()
        {
            var count = rowTops.Length - 1;
            var top = scrollY;
            var height = viewportHeight;
            // An infinite bottom makes every row count as visible.
            var bottom = height > 0 ? top + height : float.MaxValue;
            var from = 0;
            // Skips rows that end at or above the top: with tops {0, 50, 120}, a top of 60 gives
            // from = 1.
            while (from < count && rowTops[from + 1] <= top) {
                from++;
            }
            var to = from;
            // A row whose top lies exactly on the bottom edge is left out. With top 60 and height
            // 80, bottom is 140 and to ends at 2, giving Range(1, 1).
            while (to < count && rowTops[to] < bottom) {
                to++;
            }
            return new Range(from, to - from);
        }

        void RefreshVisibleRows()
        {
            var range = VisibleRows();
            foreach (var row in new List<int>(visibleCells.Keys)) {
                if (!range.Contains(row)) {
                    HideRow(row);
                }
            }
            var shown = false;
            // Only rows without a cell are asked of the data source.
            for (int row = range.from; row < range.from + range.count; row++) {
                if (!visibleCells.ContainsKey(row)) {
                    ShowRow(row);
                    shown = true;
                }
            }
            // Visible cells follow the rows' order among their siblings.
            if (shown) {
                for (int row = range.from; row < range.from + range.count; row++) {
                    // Moving each cell to the end in ascending row order leaves the cells ordered
                    // by row.
                    visibleCells[row].transform.SetAsLastSibling();
                }
            }
        }

        void ShowRow(int row)
        {
            // The data source may hand back a pooled cell it fetched through GetReusableCell.
            var cell = _dataSource.GetCellForRowInTableView(this, row);
            var rt = cell.GetComponent<RectTransform>();
            // With worldPositionStays false the cell keeps its local layout, which the lines below
            // then set.
            rt.SetParent(content, false);
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(1, 1);
            // Spans the full width from this row's top to the next: row 1 with tops 50 and 120
            // gets offsets -120 to -50.
            rt.offsetMin = new Vector2(0, -rowTops[row + 1]);
            rt.offsetMax = new Vector2(0, -rowTops[row]);
            visibleCells[row] = cell;
        }

        void HideRow(int row)
        {
            var cell = visibleCells[row];
            visibleCells.Remove(row);
            // Deactivated rather than destroyed, so GetReusableCell can hand it out again.
            cell.gameObject.SetActive(false);
            List<TableViewCell> pool;
            // The pool for an id is created the first time a cell with that id is hidden.
            if (!reusableCells.TryGetValue(cell._id, out pool)) {
                pool = new List<TableViewCell>();
                reusableCells[cell._id] = pool;
            }
            pool.Add(cell);
        }
    }
}
