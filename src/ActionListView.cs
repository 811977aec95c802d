/*
 * Fills a TableView with cells for a list of operations and turns cell input into requests.
 * ShowActions stores the GameController and picks one of two data sources by whether the first
 * operation is static. Each data source's factory, set up in Awake, binds a new cell to the
 * controller's reactive state through FillCellBase and then adds item- or action-specific
 * subscriptions to the view's connection collector. Clicks leave through operationRequest,
 * operationSpeedUp and itemSelected. ShowActions must set the controller before any factory runs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Prinovio;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ActionListView : MonoBehaviour
{
    /// <summary>
    /// These three subjects are null until Awake creates them, so listeners can subscribe only
    /// after it has run.
    /// </summary>
    public Subject<OpRequest> operationRequest;
    public Subject<OpRequest> operationSpeedUp;
    public Subject<Operation> itemSelected;
    public TableView table;

    private OperationSubcategoryDataSource dataSourceActions = new OperationSubcategoryDataSource();

    private OperationSubcategoryDataSource dataSourceItems = new OperationSubcategoryDataSource();

    private GameController _controller;

    public ParticleNode particles;

    public void PlayParticlesInCell(RectTransform cell){
        particles.transform.position = cell.position;
        particles.Play();
    }

    /// <summary>
    /// Upper limits on gain divided by max stat that CalculateCount uses to pick one to five
    /// resource icons; a ratio at or above the last bound gives five.
    /// </summary>
    static float resourceIconBound1 = 0.2f;
    static float resourceIconBound2 = 0.4f;
    static float resourceIconBound3 = 0.6f;
    static float resourceIconBound4 = 0.75f;

    void Awake()
    {
        operationRequest = new Subject<OpRequest>();
        operationSpeedUp = new Subject<OpRequest>();
        itemSelected = new Subject<Operation>();

        // Screens narrower than 3:4 get the regular prefabs, e.g. 1080x1920 gives 0.5625; an exact
        // 3:4 screen (0.75) or a wider one takes the _4_3 branch.
        float ar = (float)Screen.width / (float)Screen.height;
        if (ar < 0.749f)
        {
            dataSourceActions.cellPrefab = Resources.Load<GameObject>("Prefabs/ActionView");
            dataSourceItems.cellPrefab = Resources.Load<GameObject>("Prefabs/ItemView");
        }
        else
        {
            dataSourceActions.cellPrefab = Resources.Load<GameObject>("Prefabs/ActionView_4_3");
            dataSourceItems.cellPrefab = Resources.Load<GameObject>("Prefabs/ItemView_4_3");
        }

        dataSourceItems.rId = "i";

        // Builds an item cell. The click handler reads ownership at click time: an item not yet
        // owned is requested, otherwise it is reported as selected.
        dataSourceItems.factory = (op, obj) =>
        {
            var view = obj.GetComponent<ItemView>();
            FillCellBase(op, view);

            IDisposable clickDeliveryConnection = Disposable.Empty;
            view.connections.add = view.clicked.Subscribe(_ =>
                {
                    if (!_controller.ownedItem(op.id).Value)
                    {
                        operationRequest.OnNext(new OpRequest(op, view.GetComponent<RectTransform>()));

                        // For a non-business item that is already bought, the click also starts
                        // following its delivery countdown, showing the remaining seconds until
                        // the item becomes owned and then dropping this subscription.
                        if (op.isItem && op.catType != ResourceType.Business)
                        {
                            if (_controller.boughtItem(op.id).Value)
                            {
                                clickDeliveryConnection = _controller.player.items[op.id].remainingTime
                                    .CombineLatest(_controller.boughtItem(op.id), _controller.ownedItem(op.id),
                                        (secondsLeft, bought, owned) => new
                                        {
                                            secondsLeft,
                                            bought,
                                            owned
                                        })
                                    .Subscribe(delivery =>
                                    {
                                        if (delivery.bought && !delivery.owned)
                                        {
                                            view.OnDelivering(delivery.secondsLeft, op);
                                        }
                                        else if (delivery.owned)
                                        {
                                            clickDeliveryConnection.Dispose();
                                        }
                                    });
                                view.connections.add = clickDeliveryConnection;
                            }
                        }
                    }
                    else
                    {
                        itemSelected.OnNext(op);
                    }
                });

            view.connections.add = view.speedUpClicked.Subscribe(_ =>
            {
                if (!_controller.ownedItem(op.id).Value)
                {
                    operationSpeedUp.OnNext(new OpRequest(op, view.GetComponent<RectTransform>()));
                }
            });

            IDisposable deliveryConnection = Disposable.Empty;

            if (op.isItem)
            {
                var itemdata = _controller.ItemState(op.id);

                view.connections.add = itemdata.bought.Subscribe(isBought =>
                {
                    view.OnBought(isBought);
                });

                // The delivery countdown is wired only for non-business items that are not
                // delivered when the cell is filled; the handler updates the view and the speed-up
                // price from the seconds left only while the item is bought and not yet owned.
                if (op.catType != ResourceType.Business)
                {
                    if (!itemdata.delivered.Value)
                    {
                        if (itemdata.remainingTime == null)
                        {
                            Debug.LogError("rtime is null");
                        }
                        else
                        {
                            deliveryConnection = itemdata.remainingTime.CombineLatest(itemdata.bought, itemdata.delivered,
                                (secondsLeft, bought, owned) => new
                                {
                                    secondsLeft,
                                    bought,
                                    owned
                                })
                                .Subscribe(delivery =>
                                {
                                    if (!delivery.bought) return;
                                    if (delivery.owned) return;
                                    if (delivery.bought && !delivery.owned)
                                    {
                                        view.OnDelivering(delivery.secondsLeft, op);
                                    }
                                    else if (delivery.owned)
                                    {
                                        deliveryConnection.Dispose();
                                    }
                                    view.speedUpText.text = ItemData.CalculatePrice(delivery.secondsLeft).ToString();
                                });
                        }
                        view.connections.add = deliveryConnection;
                    }
                }

                view.connections.add = itemdata.delivered.Subscribe(delivered =>{
                        view.OnDelivered(delivered);
                });

                // Non-business items are marked selected when the player's selected item for their
                // category is this one, with the second flag raised for the Appartamens category;
                // business items show as selected once they are bought.
                if (op.catType != ResourceType.Business)
                {
                    view.connections.add = _controller.player.selectedItems[op.catType].Subscribe(id =>
                    {
                        view.SetSelected(id == op.id, op.catType == ResourceType.Appartamens);
                    });
                }
                else
                {
                    view.connections.add = itemdata.bought.Subscribe(isBought => { view.SetSelected(isBought, false); });
                }
            }
            else
            {
                // Static operations that are not items only reflect ownership and are never shown
                // selected.
                view.connections.add = _controller.ownedItem(op.id).Subscribe(view.OnBought);
                view.SetSelected(false, false);
            }

            return obj.GetComponent<TableViewCell>();
        };

        // Builds an action cell: every click is forwarded as a request, with no ownership check.
        dataSourceActions.factory = (op, obj) =>
        {
            var view = obj.GetComponent<ActionView>();

            FillCellBase(op, view);

            view.connections.add = view.clicked.Subscribe(_ =>
            {
                operationRequest.OnNext(new OpRequest(op, view.GetComponent<RectTransform>()));
            });

            // currentResource was set by AdjustTo inside FillCellBase above, so this check depends
            // on that call coming first. For health, joy or knowledge actions the icon count is
            // recomputed from the gain relative to the player's current maximum whenever maximum
            // stats change.
            if(view.currentResource != ResourceType.Money) {
                view.connections.add = _controller.maxStatsChanged.Subscribe(_ => {
                    if(view.currentResource == ResourceType.Health) {
                        view.SetResourceIconCount(CalculateCount(op.health, _controller.player.healthMax.Value));
                    }
                    else if(view.currentResource == ResourceType.Joy) {
                        view.SetResourceIconCount(CalculateCount(op.joy, _controller.player.joyMax.Value));
                    }
                    else if(view.currentResource == ResourceType.Knowledge) {
                        view.SetResourceIconCount(CalculateCount(op.knowledge, _controller.player.knowledgeMax.Value));
                    }
                });
            }

            return obj.GetComponent<TableViewCell>();
        };
    }

    /// <summary>
    /// Maps a gain to one to five icons by its share of the maximum, e.g. gain 30 of max 100 is
    /// 0.3, below 0.4, so 2; gain 75 of 100 is 0.75, not below 0.75, so 5.
    /// </summary>
    static int CalculateCount(float gainStat, float maxStat) {
        var relativeStat = gainStat / maxStat;
        if(relativeStat < resourceIconBound1) {
            return 1;
        }
        else if(relativeStat < resourceIconBound2) {
            return 2;
        }
        else if(relativeStat < resourceIconBound3) {
            return 3;
        }
        else if(relativeStat < resourceIconBound4) {
            return 4;
        }
        return 5;
    }

    public void FillCellBase(Operation op, ActionViewBase view)
    {
        // Clears the subscriptions of whatever operation this view showed before, so filling the
        // same view again does not leave old bindings updating it.
        view.connections.DisconnectAll();
        view.AdjustTo(op);
        var decision = _controller.getOpLockInfo(op);

        view.connections.add = decision.unlocked.Subscribe(x => view.SetLocked(!x));
        view.connections.add = decision.enoughMoneyForPurchase.Subscribe(view.SetEnoughMoney);
        view.connections.add = decision.reqsFulfilled.Subscribe(view.SetItemUnlocked);
    }

    public void ShowSubcategory(SubCategory data, GameController gc)
    {
        ShowActions(data.operations, gc);
    }

    public void ShowActions(List<Operation> data, GameController gc)
    {
        _controller = gc;

        // The controller is stored even for an empty list, but the table then keeps its current
        // data source.
        if (data.Count == 0) return;
        
        // The first operation decides the cell type for the whole list, so a list is expected to
        // hold only static or only non-static operations.
        if (data[0].isStatic)
        {
            dataSourceItems.data = data;
            table.dataSource = dataSourceItems;
        }
        else
        {
            dataSourceActions.data = data;
            table.dataSource = dataSourceActions;
        }
    }

}
