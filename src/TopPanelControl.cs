/*
 * Feeds health, joy, knowledge, experience, level and currency values into the top panel's bars
 * and counters through write-only properties, and exposes the settings and plus buttons as click
 * streams. The stat setters blink their icon only when the value rises by more than the threshold,
 * while the currency setters blink on every assignment.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TopPanelControl : MonoBehaviour
{
    public StatProgressBar healthBar, joyBar, knowledgeBar;
    public ProgressBar expBar;
    public Counter softMoneyCoutner, hardMoneyCoutner, levelCoutner;
    public Button settings, plusHard;
    public Blinker healthIcon, joyIcon, knowledgeIcon, goldIcon, rubleIcon;
    
    /// <summary>
    /// Smallest rise in fill amount that makes a stat icon blink.
    /// </summary>
    public float blinkFillThreashold = 0.02f;
    public float health
    {
        set
        {
            // With fill 0.5 and a threshold of 0.02, setting 0.53 blinks but 0.51 does not, and
            // decreases never blink.
            if (value > healthBar.fillAmount + blinkFillThreashold)
            {
                healthIcon.Blink();
            }

            healthBar.fillAmount = value;
        }
    }

    public float joy
    {
        set
        {
            if (value > joyBar.fillAmount + blinkFillThreashold)
            {
                joyIcon.Blink();
            }
            joyBar.fillAmount = value;
        }
    }

    public float knowledge
    {
        set
        {
            if (value > knowledgeBar.fillAmount + blinkFillThreashold)
            {
                knowledgeIcon.Blink();
            }
            knowledgeBar.fillAmount = value;
        }
    }

    public float exp
    {
        set { expBar.fillAmount = value; }
    }

    public int level
    {
        set { levelCoutner.number = value; }
    }

    public long softCurrency
    {
        set
        {
            rubleIcon.Blink();
            softMoneyCoutner.number = value;
        }
    }

    public long hardCurrency
    {
        set
        {
            goldIcon.Blink();
            hardMoneyCoutner.number = value;
        }
    }

    public IObservable<Unit> needMoneyClicked
    {
        get { return plusHard.onClick.AsObservable(); }
    }

    public IObservable<Unit> settingsClicked
    {
        get { return settings.onClick.AsObservable(); }
    }
}
