/*
 * A mana altar that can always be worked. When its task finishes it returns to READY, counts an
 * altar-completion achievement and fires the FSM's ON_RESOURCE_TAKE event. It also controls the
 * optional Heimdall worker, which is shown or hidden by HeimdallAvailable, registered at load if
 * already ready, and registered when an "amulet" special resource is delivered.
 */
using Game.Components;
using Game.Services;
using UniRx;
using UnityEngine;

namespace Game.Classes
{
    /// <summary>
    /// Мана алтарь
    /// </summary>
    public class ManaAltar : ResourceRestoreable
    {
        public GameObject Heimdall;
        public bool HeimdallAvailable = true;
        public bool HeimdallReady = false;
        public override void KernelLoaded()
        {
            base.KernelLoaded();

            if (Heimdall)
            {
                if (!HeimdallAvailable)
                    Heimdall.SetActive(false);
                else
                {
                    Heimdall.SetActive(true);

                    if (HeimdallReady)
                    {
                        this.Publish(new RegisterWorkerCmd() { worker = Heimdall.GetComponent<WorkerEntity>() });
                    }
                }


                this.OnEvent<SpecialResourceDelivered>().Subscribe(x =>
                {
                    if (x.id == "amulet")
                    {
                        this.Publish(new RegisterWorkerCmd() { worker = Heimdall.GetComponent<WorkerEntity>() });
                        HeimdallReady = true;
                    }
                });
            }
        }
        public override bool IsWorkAvailable()
        {
            return true;
        }

        public override void OnTaskFinished()
        {

            state = eState.READY;
            SetState();

            this.Publish(new AchievementCounterEvent() { ev = "LEVEL_ALTAR_COMPLETE", count = 1 });

            // fsm may be unset, so the event is sent only when it exists; CheckInputEnter runs
            // last, after the state is already READY.
            if (fsm != null)
                fsm.SendEvent("ON_RESOURCE_TAKE");

            CheckInputEnter();
        }
    }

}
