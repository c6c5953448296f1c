/*
 * Fades this object's Animator toward another scene and pauses time while the app lacks focus. One
 * second after Start, it waits out the observed animation's length minus three seconds, then sets
 * Fading; SkipComics sets it at once. SwitchScene, when invoked, asks the preloader to load
 * nextScene.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using UnityEngine;

public class FadeSceneSwitcher : MonoBehaviour
{
	public string nextScene = string.Empty;
	public Animator observableAnimator;

	private Animator fadeAnimator;
    /// <summary>
    /// Time scale in force when focus was lost; it is restored when focus returns.
    /// </summary>
    private float savedTimeScale = 1;

    public void Awake()
    {
        TranslationsDataBase.InitTranslations();
    }
    // Use this for initialization
    void Start ()
	{
		fadeAnimator = GetComponent<Animator>();
		StartCoroutine(WaitForFade());
	}

    public void OnApplicationFocus(bool hasFocus)
    {
        if(hasFocus == false)
        {
            savedTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = savedTimeScale;
        }
    }
	IEnumerator WaitForFade()
	{
        yield return new WaitForSeconds(1);
		// Example: a 5-second clip gives a further 2-second wait, so Fading is set 3 seconds after
		// Start.
		float wait =
			observableAnimator != null ? observableAnimator.GetCurrentAnimatorStateInfo(0).length - 3 : 0;
		yield return new WaitForSeconds(wait);
		fadeAnimator.SetBool("Fading", true);
	}

	public void SkipComics()
	{
        fadeAnimator.SetBool("Fading", true);
	}

	void SwitchScene()
	{
		if (PreloaderService.instance != null)
		{
			PreloaderService.instance.LoadScene(nextScene, true);
		}
	}
}
