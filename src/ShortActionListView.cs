/*
 * Fills a table with operations, each cell showing a name and an icon. Clicking a cell sends the
 * parent window's scene to that operation's category and subcategory, then closes the window.
 * ShowActions, or ShowSubcategory, hands the list to the data source and assigns the source to the
 * table. AdjustLayoutSizeToContent reads the row count from that list, so it must be called after
 * the data is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prinovio;
using DG;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using System;


public class ShortActionListView : MonoBehaviour
{
    public TableView table;
    public PopupWindow parentWindow;

    OperationSubcategoryDataSource dataSource = new OperationSubcategoryDataSource();

    void Awake() {
        dataSource.cellPrefab = Resources.Load<GameObject>("Prefabs/ShortActionView");

        // Cells are reused, so the previous click subscription is dropped before a new one is
        // added; without that, one click would also navigate to each operation the cell showed
        // before.
        dataSource.factory = (op, obj) => {
            var actionView = obj.GetComponent<ShortInfoActionView>();
            //преобразовать к типу actionView
            actionView.connections.DisconnectAll();
            actionView.AdjustTo(op);
            actionView.connections.add = actionView.click.Subscribe(_ => { parentWindow.scene.GoNav(new NavInfo(op.catType, op.subCatNumber)); parentWindow.Close();});
            return obj.GetComponent<TableViewCell>();
        };
    }

    public void AdjustLayoutSizeToContent(float minSize = 0) { //Подгоняем высоту
        var rowCount = dataSource.GetNumberOfRowsForTableView(null);
        // Row 0's height is used for every row, so rows must all be the same height; for example 3
        // rows of 100 give 300, and 2 rows of 100 give 220 with the extra padding.
        var rowHeight = dataSource.GetHeightForRowInTableView(null, 0);
        var result = rowCount * rowHeight;
        if (rowCount == 2) {//вообще-то странно, но когда два действия, возникает пустое место
            result += 20;
        }
        GetComponent<LayoutElement>().minHeight = Mathf.Max(result, minSize);
        // The view is sized to hold every row, so vertical scrolling is turned off.
        table.gameObject.GetComponent<ScrollRect>().vertical =false;   
    }

    public void ShowSubcategory(SubCategory data){
        ShowActions(data.operations);
    }

    public void ShowActions(List<Operation> data) {
        dataSource.data = data;
        table.dataSource = dataSource;
    }
}


public class ShortInfoActionView : MonoBehaviour
{
    public Text nameField; // Объект (текст) с названием
    public Image icon; // Объект (картинка) с иконкой операции
    public Button button; // Кнопка действия

    public IObservable<Unit> click;

    public ConnectionCollector connections = new ConnectionCollector();

    void Awake() {
        click = button.onClick.AsObservable();
    }

    public void AdjustTo(Operation op) 
    {
        nameField.text = op.Name; 
        icon.sprite = ActionViewBase.FindIcon(op.icon);
        icon.SetNativeSize();
   }
}
