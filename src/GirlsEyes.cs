/*
 * Blinks the assigned eyes object in a short on/off pattern. It then waits a random number of
 * whole seconds and repeats by starting a new coroutine.
 */
using UnityEngine;
using System.Collections;


public class GirlsEyes: MonoBehaviour
{

    public GameObject Eyes;

    public int MinInterval = 5;
    public int MaxInterval = 10;


    void Start()
    {
        StartCoroutine(Blink());
    }

    IEnumerator Blink ()
    {
        Eyes.SetActive(true);
        yield return new WaitForSeconds(0.12f);
        Eyes.SetActive(false);
        yield return new WaitForSeconds(0.12f);
        Eyes.SetActive(true);
        yield return new WaitForSeconds(0.08f);
        Eyes.SetActive(false);
        
        yield return new WaitForSeconds(0.08f);
        Eyes.SetActive(false);
        // The integer `Random.Range` excludes the maximum, so 5 and 10 give waits of 5 to 9
        // seconds.
        int interval = Random.Range(MinInterval, MaxInterval);
        yield return new WaitForSeconds(interval);
        StartCoroutine(Blink());
    }
	
}
