/*
 * Drives the student scene. It swaps item images by resource category and plays the matching
 * particle effect, and it shows a particle burst using a per-resource material. It also toggles
 * emotion objects and runs a repeating blink started in Start. Materials are loaded in Awake, so
 * ShowActionParticles relies on Awake having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using UniRx;
using UniRx.Triggers;


public class StudentView : MonoBehaviour {
    public ImageSwitchNode bgView;
    public ImageSwitchNode girlsNode;
    public ImageSwitchNode girlsEyesNode;
    public ImageSwitchNode carsNode;
    public ImageSwitchNode gadgetsNode;
    public ImageSwitchNode clothesNode;

    public ImageSwitchNode dogeNode;
    public ImageSwitchNode cattyNode;

    public ParticleNode girlsParticles;    
    public ParticleNode carsParticles;
    public ParticleNode gadgetsParticles;
    public ParticleNode clothesParticles;
    public StudiesProgress studies;
    public SalaryControl salaryControl;
    public MmmIcon mmmIcon;

    public GameObject BadEmotion;
    public GameObject GoodEmotion;
    public GameObject Eyes;

    public DSSDKQuation DssdkWindow;

    public ParticleNode actionParticles;
    /// <summary>
    /// Holds materials only for health, joy, knowledge and money; other resources get no action
    /// particles.
    /// </summary>
    private Dictionary<ResourceType, Material> particlesMaterials = new Dictionary<ResourceType, Material>();

    void Awake() {
        var path = "Textures/Particles/";
        particlesMaterials[ResourceType.Health] = Resources.Load<Material>(path+"health");
        particlesMaterials[ResourceType.Joy] = Resources.Load<Material>(path + "joy");
        particlesMaterials[ResourceType.Knowledge] = Resources.Load<Material>(path + "knowledge");
        particlesMaterials[ResourceType.Money] = Resources.Load<Material>(path + "money");
    }

    /// <summary>
    /// Only the four item effects are changed; actionParticles is left as it is.
    /// </summary>
    public void SetParticlesBlocked(bool blocked) {
        carsParticles.blocked = blocked;
        girlsParticles.blocked = blocked;
        gadgetsParticles.blocked = blocked;
        clothesParticles.blocked = blocked;
    }

    public void UpdateStuff(ResourceType cat, string imageId) {
        // Girls also update the eyes layer, and wallpaper and apartments both replace the
        // background. The pet categories play no particles, and any category not listed is
        // ignored.
        switch (cat) {
            case ResourceType.Cars:
                carsNode.img = imageId;
                carsParticles.Play();
                break;
            case ResourceType.Girls:
                girlsNode.img = imageId;
                girlsEyesNode.img = imageId;
                girlsParticles.Play();
                break;
            case ResourceType.Gadgets:
                gadgetsNode.img = imageId;
                gadgetsParticles.Play();
                break;
            case ResourceType.Clothes:
                clothesNode.img = imageId;
                clothesParticles.Play();
                break;
            case ResourceType.WallPaper:
                bgView.img = imageId;
                break;
            case ResourceType.Doge:
                dogeNode.img = imageId;
                break;
            case ResourceType.PussyCat:
                cattyNode.img = imageId;
                break;
             case ResourceType.Appartamens:
                bgView.img = imageId;
                break;
        }
    }

    public enum Emotions {
        Bad = 0,
        Normal = 1,
        Good=2,
    }

    public void ShowActionParticles(ResourceType resource) {
        Material mat = null;
        if (!particlesMaterials.TryGetValue(resource, out mat)) {
            return;
        }

        // Every particle renderer gets the material before playing, so the burst uses the material
        // of the last resource shown.
        actionParticles.ForAllParticles(p => {
            p.gameObject.GetComponent<Renderer>().material = mat;
        });

        actionParticles.Play();
    }

    //Показывает выбранную эмоцию
    public void SetupEmotions(Emotions emotion) {
        // Normal hides both emotion objects.
        BadEmotion.SetActive(emotion == Emotions.Bad);
        GoodEmotion.SetActive(emotion == Emotions.Good);
    }

	void Start()
	{
		StartCoroutine(Blink());
	}


	IEnumerator Blink()
	{
		// The eyes show for 0.15 s and hide for 0.15 s. The loop then waits a whole number of
		// seconds from 5 to 9, since the integer Range excludes its upper bound, before starting
		// again.
		Eyes.SetActive(true);
		yield return new WaitForSeconds(0.15f);
		Eyes.SetActive(false);
		yield return new WaitForSeconds(0.15f);
		var interval = UnityEngine.Random.Range(5, 10);
		yield return new WaitForSeconds(interval);
		StartCoroutine(Blink());
	}

    
}
