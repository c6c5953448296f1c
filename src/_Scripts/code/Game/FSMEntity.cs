/*
 * Forwards level pre-start and start events to an optional PlayMaker FSM. TeleportDuration seconds
 * after game start, it publishes OnHeroesTeleported.
 */
using UnityEngine;
using System.Collections;
using Game.Services;
using UniRx;

namespace Game.Classes
{

    /// <summary>
    /// Message with no data, published once per LevelGameStart after the teleport delay.
    /// </summary>
    public class OnHeroesTeleported
    {
    }

    public class FSMEntity : Entity
    {
        public float TeleportDuration;

        public override void Awake()
        {
            base.Awake();

            this.OnEvent<LevelGameStart>()
                .Subscribe(x =>
                {
                    PlayMakerFSM fsm = GetComponent<PlayMakerFSM>();
                    if (fsm != null)
                    {
                        fsm.SendEvent("ON_GAME_STARTED");
                    }
                    else
                    {
                        // Without an FSM the delay is zeroed, so OnHeroesTeleported follows game
                        // start without waiting. This overwrites the field for later starts too.
                        TeleportDuration = 0;
                    }

                    StartCoroutine(HeroesTeleported());
            });

            this.OnEvent<LevelGamePreStart>()
                .Subscribe(x =>
                {
                    PlayMakerFSM fsm = GetComponent<PlayMakerFSM>();
                    if (fsm != null)
                    {
                        fsm.SendEvent("ON_GAME_PRESTART");
                    }
            });
        }

        private IEnumerator HeroesTeleported()
        {
            yield return new WaitForSeconds(TeleportDuration);
            this.Publish(new OnHeroesTeleported());
        }
    }

}
