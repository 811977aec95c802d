/*
 * Plays one clip through this object's AudioSource each time the toggle group's selection emits,
 * unless audio is globally paused.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ToggleGroupSoundPlayer : MonoBehaviour
{
    public AudioClip clip;


	void Start ()
	{
	    var audio = gameObject.GetOrAddComponent<AudioSource>();
        audio.clip = clip;
	    GetComponent<ReactiveToggleGroup>().currentSelected.Subscribe(_ =>
	    {
	        if (AudioListener.pause) return;
	        audio.Play();
	    });
	}
}
