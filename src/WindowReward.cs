/*
 * Shows a gold reward amount and grants it through the game controller passed to Setup, so Setup
 * must run before the window is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowReward : MonoBehaviour
{
    public Text RewardText;

    private int Reward;

    private GameController GameController;

    private GoldGain Gain = GoldGain.VideoAds;

    public void Setup(int reward, GameController gc, GoldGain gain)
    {
        Gain = gain;

        GameController = gc;

        Reward = reward;

        RewardText.text = reward.ToString();
    }

    /// <summary>
    /// Runs on every disable, so hiding the window again grants the reward again.
    /// </summary>
    private void OnDisable()
    {
        GameController.player.GainGold(Reward, Gain, 0L, "no_detail");
    }
}
