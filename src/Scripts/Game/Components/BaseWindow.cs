/*
 * Window whose CanvasGroup fades over 0.1 seconds through iTween, ignoring time scale. Show
 * activates the object and enables input at once. Hide disables input at once and deactivates the
 * object only when the fade ends through OnCloseComplete. Every step checks for a null
 * CanvasGroup.
 */
using UnityEngine;

using uFrame.Kernel;

namespace Game.Components {
public class BaseWindow : uFrameComponent
{
	protected CanvasGroup group;

	public BaseWindow() { }

	float prevTimeScale = 1.0f;

	public virtual void Awake()
	{
		group = GetComponent<CanvasGroup>();
		if (group != null)
		{
			group.interactable = false;
			group.blocksRaycasts = false;
		}
	}

	public virtual void Show()
	{
		gameObject.SetActive(true);
		if (group != null)
		{
			group.alpha = 0;
		}
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.1f, "ignoretimescale", true));
		if (transform.FindChild("window") != null)
		{
			// A child named window also gets a short vertical punch-scale when it exists.
			iTween.PunchScale(transform.FindChild("window").gameObject,iTween.Hash("amount", Vector3.up * 0.02f, "time", 0.5f, "ignoretimescale", true));
		}
		if (group != null)
		{
			group.interactable = true;
			group.blocksRaycasts = true;
		}
	}

	public virtual void Hide()
	{
		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "onupdate", "OnAlphaUpdate", "oncomplete", "OnCloseComplete", "time", 0.1f, "ignoretimescale", true));
		if (group != null)
		{
			group.interactable = false;
			group.blocksRaycasts = false;
		}
	}

	public void OnCloseComplete()
	{
		gameObject.SetActive(false);
	}

	public void OnAlphaUpdate(float value)
	{
		if (group != null)
		{
			group.alpha = value;
		}
	}

	/// <summary>
	/// Pause(true) remembers the current time scale and stops time, and Pause(false) restores the
	/// value remembered at the last Pause(true).
	/// </summary>
	public void Pause(bool pause)
	{
		if (pause)
		{
			prevTimeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
		else
		{	
			Time.timeScale = prevTimeScale;
		}
	}

}
}
