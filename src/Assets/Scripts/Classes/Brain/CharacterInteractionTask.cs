/*
 * Plays a worker's interaction with the target of its current Task. Start reads the target's
 * interact count as a countdown, sets the action animation and facing, and may start a sound, hide
 * the character's sprites or move it onto a trumpet. Update reports progress and counts down by
 * frame time times the character's interaction speed. Stop undoes the visual changes and, for slot
 * 0 on a non-BaseBuilding target, hands the produced resources to the worker to carry. Start must
 * run before Update or Stop, because the task and the spell service are only set there.
 */
using Game.Services;
using uFrame.Kernel;
using UnityEngine;

namespace Game.Classes.CharacterActions
{
    public class CharacterInteractionTask : BrainTask
    {
        /// <summary>
        /// Full countdown length taken from the target's interact count when the task starts.
        /// </summary>
        private float currentInteractCount;
        private Task task;
        private float timeout;
        private float maxTimeout;
        private SpellService spellService;
        private string soundKey = string.Empty;
        private MapEntity.eVirtualSortingLayer defaultVirtualSortingLayer;

        public CharacterInteractionTask()
        {
        }

        public override bool Update()
        {
            // Progress is reported before the decrement. With an interact count of 4 and speed 1,
            // after 3 seconds timeout is 1, so progress is 1 - 1/4 = 0.75.
            task.target.OnTaskProgress(1f - timeout/maxTimeout);
            timeout -= Time.deltaTime*character.GetInteractionSpeed();

            // With speed 2 the same count of 4 finishes after 2 seconds.
            return timeout <= 0;
        }

        public override void Start()
        {
            base.Start();

            // Saved so Stop can restore it after the trumpet case below changes the layer.
            defaultVirtualSortingLayer = character.sortingLayer;

            // Assumes the owner is a WorkerEntity whose current Task is already set.
            task = (character as WorkerEntity).GetCurrentTask();
            currentInteractCount = task.target.GetInteractCount();
            timeout = currentInteractCount;
            maxTimeout = timeout;

            character.GetComponent<Animator>().SetFloat("action_idx", task.target.GetInteractAction());
            character.GetComponent<Animator>().SetBool("action", true);
            character.mover.LookAt(task.target.GetPosition());

            // Only the worker in slot 0 plays the sound and, in Stop, collects produce. Other
            // slots only animate and count down.
            if (task.slotIndex == 0)
            {
                soundKey = task.target.GetInteractSoundKey();
                eSoundMode mode = task.target.GetInteractSoundMode();
                if (!string.IsNullOrEmpty(soundKey))
                {
                    // LOOP loops the sound, and ONE uses the countdown length as its duration. Any
                    // other mode passes -1.
                    SoundManager.GetInstance().PlaySound(task.target.GetPosition(), soundKey, mode == eSoundMode.LOOP, mode == eSoundMode.ONE ? timeout : -1f, -1f);
                }
            }

            spellService = uFrameKernel.Container.Resolve<SpellService>();

            if (task.target is MineBuilding && (task.target as MineBuilding).isInvisibleInteract)
            {
                // Includes inactive children, so every sprite is hidden, not just the visible
                // ones. Stop turns them back on under the same condition.
                SpriteRenderer[] renderers = character.GetComponentsInChildren<SpriteRenderer>(true);
                foreach (SpriteRenderer spriteRenderer in renderers)
                {
                    spriteRenderer.enabled = false;
                }
            }


            // A BIGBROTHER worker on a target tagged "Trumpet" is placed at a fixed point in the
            // target's local space, one sorting layer behind it.
            if ((character as WorkerEntity).workerType == WorkerEntity.eWorkerType.BIGBROTHER && task.target.GetGameObject().CompareTag("Trumpet"))
            {
                Vector3 position = task.target.GetGameObject().transform.TransformPoint(-0.765f, -0.154f, 0f) ;
                character.transform.position = position;
                character.sortingLayer = (task.target as MapEntity).sortingLayer - 1;
            }
        }

        public override void Stop()
        {
            base.Stop();
            // Called with whatever soundKey holds, including the empty default when no sound was
            // started.
            SoundManager.GetInstance().StopSound(soundKey);

            character.sortingLayer = defaultVirtualSortingLayer;

            // The same slot check as in Start, so produce goes to one worker per target, and
            // building targets give nothing.
            if (task.slotIndex == 0 && !(task.target is BaseBuilding))
            {
                Resource[] resources = task.target.GetProduce();
                Resource[] carry = new Resource[resources.Length];
                for (int i = 0; i < carry.Length; i++)
                {
                    carry[i] = resources[i].Clone();

                    // Each entry is capped at the worker's carry limit unless the target ignores
                    // it. For example, produce 10 with a limit of 3 gives 3.
                    if (carry[i].Count > (character as WorkerEntity).ResourceMaxCarryCount && !task.target.IgnoreBagLimit())
                    {
                        carry[i].Count = (character as WorkerEntity).ResourceMaxCarryCount;
                    }
                }

                if (spellService.IsSpellRunning(eSpellType.BAG_BONUS))
                {
                    for (int i = 0; i < carry.Length; i++)
                    {
                        // The bonus is added after the cap, so carry can exceed the limit. For
                        // example, 3 plus the default bonus of 1 gives 4.
                        carry[i].Count += ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("spell.bag_bonus.count", 1);
                    }
                }

                // Skips SetCarrying when the target produces an empty array.
                if (carry != null && carry.Length > 0)
                {
                    (character as WorkerEntity).SetCarrying(carry);
                }
            }

            character.GetComponent<Animator>().SetBool("action", false);
            

            if (task.target is MineBuilding && (task.target as MineBuilding).isInvisibleInteract)
            {
                SpriteRenderer[] renderers = character.GetComponentsInChildren<SpriteRenderer>(true);
                foreach (SpriteRenderer spriteRenderer in renderers)
                {
                    spriteRenderer.enabled = true;
                }
            }
        }
    }
}
