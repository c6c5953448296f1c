/*
 * An NPC trader that stays enabled after an interaction. Each config load passes require and
 * produce to its flag component. It reloads its config after every finished task, and plays an
 * interact animation when a task starts running.
 */
using Game.Classes;
using UnityEngine;

public class TraderEntity : NPCCharacterEntity
{
    public string interactAnimationName;
    public TraderFlagComponent flagComponent;

    public override void Awake()
    {
        // Set before base.Awake, so the base already sees the value.
        disableOnInteract = false;
        base.Awake();
    }

    public override void LoadConfig()
    {
        base.LoadConfig();
        if (flagComponent != null)
        {
            flagComponent.SetupFlag(require,produce);
        }
    }

    public override void OnTaskFinished()
    {
        base.OnTaskFinished();
        // The reload after finishing refreshes the flag to show the new trade.
        LoadConfig();
    }

    public override void OnTaskStatus(Game.Task.eTaskStatus taskStatus)
    {
        if (taskStatus == Game.Task.eTaskStatus.RUNNING && !string.IsNullOrEmpty(interactAnimationName))
        {
            // A fade time of 0 switches to the animation at once.
            animator.CrossFade(interactAnimationName,0);
        }
        base.OnTaskStatus(taskStatus);
    }
}
