/*
 * Sets the alpha of this object's CanvasGroup, and does nothing if there is none.
 */
using UnityEngine;

public class GUIHider : MonoBehaviour {

	public void SetAlpha(float alpha)
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		if(group!=null){
			group.alpha = alpha;
		}
	}
}
