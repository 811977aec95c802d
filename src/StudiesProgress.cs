/*
 * Shows the study year for a level: under 20 is 1, under 40 is 2, under 60 is 3, under 70 is 4, so
 * level 45 shows 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudiesProgress : MonoBehaviour
{
    public Text text;
    public Text valueText;

    public void SetLevel(int level)
    {
        // The label is reset on every call, so a level below 70 restores the course text after a
        // diploma was shown.
        text.text = I18n.Get("course").Value;
        if(level < 20) {
            valueText.text = (1).ToString();
        } else
        if(level < 40)
        {
            valueText.text = (2).ToString();
        } else
        if(level < 60)
        {
            valueText.text = (3).ToString();
        } else
        if(level < 70)
        {
            valueText.text = (4).ToString();
	    } else
        if(level >= 70)
        {
        	valueText.text = string.Empty;
	        text.text = I18n.Get("diplom").Value;
    	}
    }
}
