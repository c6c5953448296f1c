/*
 * Stealing phase of a raid, driven by animation events and taps. It shows the fly-to-main
 * animator, switches to the steal animator on fly_to_main, and adds up time while in STEAL. Each
 * hit_begin tap shows the hit animator and counts a hit, and the hit event returns to STEAL.
 * Reaching the steal time or the hit limit shows the leaving animator, and main_to_fly ends the
 * task.
 */
using UnityEngine;
using Game.Classes.Animals;

namespace Game.Classes.AnimalActions {
    public sealed class RavenStealing : BrainTask
    {
        enum eState
        {
            BEGIN,
            STEAL,
            HIT,
            END,
            EXIT
        }

        const string kFlyToMainEventKey = "fly_to_main";
        const string kMainToFlyEventKey = "main_to_fly";
        const string kHitEventKey = "hit";

        readonly float stealingTime;
        readonly int awayCount;

        float timeout;
        int count;

        eState currentState;
        bool success;

        public RavenStealing(float stealingTime, int count)
        {
            this.stealingTime = stealingTime;
            awayCount = count;
            timeout = 0;
            count = 0;
            currentState = eState.BEGIN;
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// On success the target is told its task is finished; in either case its stealing flag is
        /// cleared and the raven's target dropped.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            var bird = character as RavenBird;
            if (bird != null)
            {
                if(success)
                    bird.currentTarget.OnTaskFinished();
                bird.currentTarget.SetStealing(false);
                bird.currentTarget = null;
            }
        }


        public override bool Update()
        {
            switch (currentState)
            {
                case eState.BEGIN:
                    BeginUpdate();
                    break;
                case eState.STEAL:
                    StealUpdate();
                    break;
            }

            // Returns true only after main_to_fly; nothing advances here in HIT or END, so timeout
            // does not grow while the raven is being hit.
            return currentState == eState.EXIT;
        }

        void BeginUpdate() { 
             var bird = character as RavenBird;
             // The activeSelf check keeps the animator from being reset every frame.
             if (bird != null && !bird.flyToMainAnimator.gameObject.activeSelf) {
                 HideAllStates();
                 bird.flyToMainAnimator.gameObject.SetActive(true);
             }
        }

        void StealUpdate() {
            timeout += Time.deltaTime;
            // Example: steal time 5 and limit 3; three hits before 5 seconds of stealing end the
            // raid without success, while reaching 5 seconds with two hits succeeds.
            if (timeout >= stealingTime || count >= awayCount) {
                currentState = eState.END;
                var bird = character as RavenBird;
                if (bird != null && !bird.mainToAnimator.gameObject.activeSelf)
                {
                    HideAllStates();
                    bird.mainToAnimator.gameObject.SetActive(true);

                }
                if (timeout >= stealingTime && count < awayCount)
                    success = true;
            }
        }

        void HideAllStates()
        {
            for (int i = 0; i < character.transform.childCount; i++)
            {
                character.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        const string kHittingBeginKey = "hit_begin";

        public override void SendEvent(string ev)
        {
            base.SendEvent(ev);
            switch (ev)
            {
                case kFlyToMainEventKey:
                    EnableStealing();
                    break;
                case kHittingBeginKey:
                    // Taps past the limit are ignored; once the hit event returns to STEAL,
                    // StealUpdate sees the reached limit and ends the raid.
                    if (count >= awayCount) break;
                    currentState = eState.HIT;
                    var bird = character as RavenBird;
                    if (bird != null && !bird.hitAnimator.gameObject.activeSelf)
                    {
                        HideAllStates();
                        bird.hitAnimator.gameObject.SetActive(true);
                    }
                    count++;
                    break;
                case kHitEventKey:
                    EnableStealing();
                    break;
                case kMainToFlyEventKey:
                    currentState = eState.EXIT;
                    break;
            }
        }

        private void EnableStealing() {
            currentState = eState.STEAL;
            var bird = character as RavenBird;
            if (bird != null && !bird.stealAnimator.gameObject.activeSelf)
            {
                HideAllStates();
                bird.stealAnimator.gameObject.SetActive(true);
            }
        }
    }
}
