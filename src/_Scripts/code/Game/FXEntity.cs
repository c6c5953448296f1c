/*
 * Pooled effect object that combines child particle systems with an optional Animator. It reports
 * whether anything is still visible and switches particle emission on and off. It restarts
 * particles on fetch and clears owner and stopFlag on release.
 */
using UnityEngine;

namespace Game.Classes
{
    public class FXEntity : MapEntity
    {
        [HideInInspector]
        public ParticleSystem[] pSystems = new ParticleSystem[0];
        [HideInInspector]
        public Entity owner;
        [HideInInspector]
        public bool stopFlag;

        private ParticleSystem.EmissionModule[] emissionModules;

        private Animator animator;

        public override void Awake()
        {
            base.Awake();

            this.isNeedAutoalign = false;
            pSystems = this.GetComponentsInChildren<ParticleSystem>();

            emissionModules = new ParticleSystem.EmissionModule[pSystems.Length];
            for (int i = 0; i < pSystems.Length; i++)
            {
                // EmissionModule values write through to their particle system, so the cached
                // copies can toggle emission later.
                emissionModules[i] = pSystems[i].emission;
            }

            animator = GetComponentInChildren<Animator>();
        }

        public virtual bool IsPlaying()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                if (pSystems[i].particleCount > 0)
                {
                    return true;
                }
            }
            if (animator != null)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);                
                // With no live particles, the effect counts as playing while layer 0 is not past
                // its end. normalizedTime 1.2 outside a transition returns false; 0.6 returns
                // true.
                return !(state.normalizedTime > 1 && !animator.IsInTransition(0));
            }
            // No live particles and no animator means not playing.
            return false;
        }

        public virtual bool IsEmissionEnabled()
        {
            // Only the first module is checked; StartEmission and StopEmission set them all alike.
            return emissionModules.Length > 0 && emissionModules[0].enabled;
        }


        public virtual void StartEmission()
        {
            for (int i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = true;
            }
        }

        public virtual void StopEmission()
        {
            for (int i = 0; i < emissionModules.Length; i++)
            {
                emissionModules[i].enabled = false;
            }
        }


        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            for (int i = 0; i < pSystems.Length; i++)
            {
                // Stop then Play restarts each system and its children from the start.
                pSystems[i].Stop(true);
                pSystems[i].Play(true);
            }
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Stop(true);
            }

            stopFlag = false;
            owner = null;
        }
    }
}
