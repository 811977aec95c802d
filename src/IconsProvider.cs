/*
 * Shared sprite lookup, reachable through a static instance set in `Awake`. It finds sprites by
 * name, ignoring case and surrounding spaces.
 */
using UnityEngine;
using System.Linq;

public class IconsProvider : MonoBehaviour
{
    public Sprite[] Sprites;
	public Sprite[] Ico;

    public static IconsProvider Instance;

	// Use this for initialization
	void Awake ()
	{
	    Instance = this;
	}

    public Sprite Get (string s, bool ico = false)
    {
        if (!ico)
        {
            // Returns the first match in array order, or null if no sprite has that name.
            return Sprites.FirstOrDefault(sprite => sprite != null && sprite.name.Trim().Equals(s.Trim(), System.StringComparison.CurrentCultureIgnoreCase));
        } else
        {
            return Ico.FirstOrDefault(sprite => sprite != null && sprite.name.Trim().Equals(s.Trim(), System.StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
