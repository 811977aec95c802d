/*
 * Runs a cycle of timed discount offers kept in the player's reactive fields. An offer lasts three
 * hours and is then closed for a day; if it expires unbought, the cycle moves to the next of up to
 * four offers. An index of -1 or a past in-app purchase stops the cycle. Listeners learn of starts
 * and purchases through stockEvent.
 */
using UnityEngine;

using UniRx;
using System;
using UniRx.Triggers;

public class StockController {
    
    public Subject<Tuple<StockEvent,int>> stockEvent = new Subject<Tuple<StockEvent,int>>();

    /// <summary>
    /// These four arrays are parallel and indexed by stockCurrent, which StockDayIsOver never
    /// raises above 3.
    /// </summary>
    public static readonly int[] goldCount = new[] { 1350, 750, 1250, 2500 };
    public static readonly float[] oldPrice = new[] { 339.99f, 189.99f, 315.99f, 630.99f };
    public static readonly float[] newPrice = new[] { 179.99f, 99.99f, 99.99f, 99.99f };
    public static readonly float[] discount = new[] { 47.0f, 47f, 68f, 84f };
    const float stockTimeInHours = 3;

    GameController gc;

    public void Initialize(GameController gameController) {
        gc = gameController;
        // Logs the whole state whenever any of the five values changes, once each has emitted at
        // least once.
        gc.player.stockActive.CombineLatest(gc.player.stockFirstRun, gc.player.stockTimer, gc.player.stockCurrent, gc.player.stockPurchased, 
        (a, b, c, d, e) => {
            return Tuple.Create(a, b, c, d, e);
        }).Subscribe(stockData => {
            Debug.Log(string.Format("STOCK DATA: active {0} first {1} timer {2}, currentStock {3} purchased {4} ", 
                stockData.Item1, stockData.Item2, stockData.Item3, stockData.Item4, stockData.Item5));
        });
    }

    public void StartFirstStockAfterTutorial() {
        // The start event is sent 5 frames later, while the player fields are set at once.
        Observable.TimerFrame(5).Subscribe(_ => {
            stockEvent.OnNext(Tuple.Create(StockEvent.StockStarted, 0));
        });

        gc.player.stockPurchased.Value = false;
        gc.player.stockCurrent.Value = 0;
        gc.player.stockActive.Value = true;
        gc.player.stockTimer.Value = DateTime.Now + TimeSpan.FromHours(stockTimeInHours);
    }

    public void InitStock() {
        if (gc.player.stockCurrent.Value == -1 || gc.player.persistent.inappPurchased) {
            return;
        }

        // This check runs every frame. After the first expiry the timer moves a day ahead, so the
        // filter stays closed until then.
        gc.playerConnections.add = 
            Observable
            .EveryUpdate()
            .Where(_ => DateTime.Now > gc.player.stockTimer.Value)
            .Subscribe(_ => {
                if (gc.player.stockActive.Value) {
                    StockDayIsOver();
                }
            });
    }

    public void StartNewStock() {
        if (DateTime.Now <= gc.player.stockTimer.Value || gc.player.stockCurrent.Value == -1 || gc.player.persistent.inappPurchased) {
            return;
        }
        
        var stockIndex = gc.player.stockCurrent.Value;
        // The index is read before the delay, so the event carries the offer that was current at
        // the start.
        Observable.TimerFrame(5).Subscribe(_ => 
            stockEvent.OnNext(Tuple.Create(StockEvent.StockStarted, stockIndex)));

        gc.player.stockTimer.Value = DateTime.Now.AddHours(stockTimeInHours);
        gc.player.stockActive.Value = true;
    }

    void StockDayIsOver() {
        if (!gc.player.stockActive.Value) {
            return;
        }
        
        gc.player.stockActive.Value = false;
        gc.player.stockTimer.Value = DateTime.Now.AddDays(1);
        if (gc.player.stockCurrent.Value >= 0 && gc.player.stockCurrent.Value < 3 && !gc.player.stockPurchased.Value) {
            gc.player.stockCurrent.Value++;
        }
    }

    public void StockPurchased() {
        gc.player.stockPurchased.Value = true;
        gc.player.stockActive.Value = false;
        stockEvent.OnNext(Tuple.Create(StockEvent.StockPurchased, gc.player.stockCurrent.Value));
        // A purchase steps the index back, so buying offer 0 leaves -1, and the checks above then
        // start no further offers.
        gc.player.stockCurrent.Value--;
        gc.player.stockTimer.Value = DateTime.Now.AddDays(3);
    }
}
