// Stand-in for PlayMaker's FsmStateAction (the plugin is not available here).
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        internal bool finished;

        public Fsm Fsm { get; set; }
        public GameObject Owner { get; set; }

        public virtual void Awake()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public void Finish()
        {
            finished = true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Fsm.owner.StartCoroutine(routine);
        }
    }
}
