/*
 * UI slot for a spell button. Hovering fades its CanvasGroup in and out, and pressing it publishes
 * a click event carrying slotIdx. The hint text is a translated key built from the spell type.
 */
using System.Linq;
using Game.Classes;
using Game.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Components
{
	public class UISpellSlot : Entity, IPointerDownHandler, IEventSystemHandler, IPointerExitHandler, IPointerEnterHandler
	{

		public enum eState
		{
			UNAVAILABLE,
			AVAILABLE,
			RUNNING,
		}

		public UnityEngine.UI.Image active;
		public UnityEngine.UI.Image inactive;
		public int slotIdx;
		public CanvasGroup group;

		[HideInInspector]
		public eSpellType spellType;

		public eState state;

		public void UpdateHint()
		{
			var text = this.GetComponentInChildren<Text>();

			// The key is "ui.bonus" followed by the enum's integer value, so value 2 gives
			// "ui.bonus2", which TR._ then translates.
			text.text = "ui.bonus" + (int)this.spellType;

			text.text = TR._(text.text);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The fade ignores timeScale, so it still runs while the game is paused.
			iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", 1, "onupdate", "OnAlphaUpdate", "time", 0.1f, "ignoretimescale", true));
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			iTween.ValueTo(this.gameObject, iTween.Hash("from", 1, "to", 0, "onupdate", "OnAlphaUpdate", "time", 0.1f, "ignoretimescale", true));
		}

		/// <summary>
		/// This method is private but is reached by name as iTween's onupdate callback.
		/// </summary>
		private void OnAlphaUpdate(float alpha)
		{
			this.group.alpha = alpha;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!uFrame.Kernel.uFrameKernel.IsKernelLoaded) return;
			uFrame.Kernel.uFrameKernel.Instance.Publish(new UISpellSlotClickedEvent() { slotIdx = this.slotIdx });
		}

		public void SetState(eState state)
		{
			this.state = state;
		}
	}
}
