/*
 * Shows the player's friends in a TableView. Awake gives the FriendDataSource its cell prefab and
 * a factory that fills each cell, then Start asks SuspiciousVKWrapper for the friend list, and
 * ShowFriends stores the data and hands the source to the table. Clicking a friend who is not yet
 * invited sends an invite; on success the list is requested again and a reward window is shown.
 */
using System;
using System.Collections.Generic;
using Prinovio;
using UniRx;
using UnityEngine;

/// <summary>
/// Класс для отображения и взаимодействия со списком друзей
/// </summary>
public class FriendsListView : MonoBehaviour
{
    public TableView table;

    private GameController _gameController;
    FriendDataSource _dataSourceItems = new FriendDataSource();

    void Awake()
    {
        _dataSourceItems.cellPrefab = Resources.Load<GameObject>("Prefabs/FriendView");
        _dataSourceItems.rId = "i";
        _dataSourceItems.factory = (info, obj) =>
        {
            var view = obj.GetComponent<VKView>();
            FillCellBase(info, view);

            // FillCellBase has already cleared this view's connections, so a reused cell drops its
            // old friend's click handler before getting the new one.
            view.connections.add = view.clicked.Subscribe(_ =>
            {
                // _gameController is set by ShowFriends, which runs before the table has a data
                // source and so before any cell can be clicked.
                var invitedFriends = _gameController.player.vkData.invitedFriends;
                if (!invitedFriends.Contains(info.id))
                {
                    SuspiciousVKWrapper.instance.InviteFriendToGame(info, invite =>
                    {
                        if (invite)
                        {
                            // Calling Start again requests the friend list anew and rebuilds the
                            // table.
                            Start();
                            // The reward is shown only while the invited list holds five or fewer
                            // ids when the callback runs.
                            if (invitedFriends.Count <= 5)
                            {
                                _gameController.ShowWindowReward(10, GoldGain.InviteFriend);
                            }
                        }
                    });
                }
            });

            return obj.GetComponent<TableViewCell>();
        };

    }

    void Start()
    {
        var gc = GameController.instance;
        SuspiciousVKWrapper.instance.GetFriendList(data => { ShowFriends(data, gc); });
    }

    /// <summary>
    /// Устанавливает параметры создаваемой ячейки для хранения
    /// </summary>
    public void FillCellBase(FriendInfo info, VKView view)
    {
        view.connections.DisconnectAll();
        view.SetupFriend(info);
    }


    public void ShowFriends(List<FriendInfo> data, GameController gc)
    {
        _gameController = gc;
        _dataSourceItems.data = data;
        table.dataSource = _dataSourceItems;
    }
}

//Тут выполняются основные задачи для создания таблицы
class FriendDataSource : ITableViewDataSource
{
    [HideInInspector] public List<FriendInfo> data;

    /// <summary>
    /// One default FriendInfo, made by the first constructor call, is shared by every data source.
    /// </summary>
    private static FriendInfo defInfo;

    public Func<FriendInfo, GameObject, TableViewCell> factory;
    GameObject _cellPrefab;
    float cellHeight;

    public string rId = "a";

    public FriendDataSource()
    {
        if (defInfo == null) defInfo = new FriendInfo();
    }

    public GameObject cellPrefab
    {
        set
        {
            _cellPrefab = value;
            // The height is read from the prefab, so this setter must run before the table asks
            // for row heights; every row then gets this same height.
            cellHeight = _cellPrefab.GetComponent<RectTransform>().rect.height;
        }
    }

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        // With no data yet, the table shows zero rows.
        return data == null ? 0 : data.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return cellHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        // Cells are pooled under the single id "friend"; a new cell gets the same id so the table
        // can reuse it later.
        TableViewCell cell = tableView.GetReusableCell(CacheId());
        if (!cell)
        {
            var obj = UnityEngine.Object.Instantiate(_cellPrefab);
            cell = obj.GetComponent<TableViewCell>();
            cell._id = CacheId();
        }

        // A row past the end of the data is logged and filled with the shared default FriendInfo.
        if (data.Count <= row)
        {
            Debug.LogError("out of range data");
            return factory(defInfo, cell.gameObject);
        }

        return factory(data[row], cell.gameObject);
    }



    public string CacheId()
    {
        return "friend";
    }

}
