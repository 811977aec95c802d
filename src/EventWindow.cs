/*
 * Fills an event popup from an Operation: name, description, an icon that is hidden when no sprite
 * is found, and a header sprite chosen by the sign of the summed percents. It also picks a
 * positive or negative clip, which the Awake subscription plays when the popup is shown.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class EventWindow : MonoBehaviour
{

    public Text nameText;
    public Image label;
    public Image image;
    public Text text;

    public AudioClip positiveSound;
    public AudioClip negativeSound;

    public Sprite headNegative;
    public Sprite headPozitive;

    void Awake()
    {
        GetComponent<PopupWindow>().shownEvent.Subscribe(_ =>
        {
            GetComponent<AudioSource>().Play();
        });
    }

    public void SetupTo(Operation op)
    {
        nameText.text = op.Name;
        // A sum of zero counts as positive, e.g. health -10 and joy +10 give 0 and the positive
        // header.
        if (op.healthPercent + op.joyPercent + op.knowledgePercent + op.incomePercent < 0)
        {
            label.sprite = headNegative;
        }
        else
        {
            label.sprite = headPozitive;  
        }
        text.text = op.Description;

        image.sprite = IconsProvider.Instance.Get(op.icon);
        image.gameObject.SetActive(image.sprite != null);


        // The clip is only assigned here; it plays later through the shownEvent subscription, and
        // it is chosen by a different test than the header sprite.
        GetComponent<AudioSource>().clip = (GameDataUtils.IsPositive(op)) ? positiveSound : negativeSound;
    }
}
