/*
 * Slides a top bar and a bottom bar in on ShowCutsceneCmd and out on HideCutsceneCmd. Each command
 * tweens a value between 0 and 1 with iTween, which calls OnPositionUpdate by name on this
 * GameObject at every step.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using uFrame.Kernel;
using Game.Services;
using Game.Classes;
using uFrame.IOC;

namespace Game.Services
{
    public class ShowCutsceneCmd
    {
    }

    public class HideCutsceneCmd
    {
    }

    public class CutsceneService : SystemServiceMonoBehavior
    {
        public GameObject top;
        public GameObject bottom;
        
	    public override void Setup()
	    {
	        base.Setup();

            this.OnEvent<ShowCutsceneCmd>().Subscribe(x =>
            {
                this.ShowCutscene();
            });

            this.OnEvent<HideCutsceneCmd>().Subscribe(x =>
            {
                this.HideCutscene();
            });
	    }

        public void ShowCutscene()
        {
            iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnPositionUpdate"));
        }

        public void HideCutscene()
        {
            iTween.ValueTo(this.gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnPositionUpdate"));
        }

        public void OnPositionUpdate(float value)
        {
            // At 0 the bars sit 100 units out, the top one at y 100 and the bottom one at -100; at
            // 1 both reach 0, and 0.5 puts them at 50 and -50.
            top.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 100f - 100f * value, 0f);
            bottom.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, -100f + 100f * value, 0f);
        }
    }
}
