/*
 * Moves a carrying character to where it unloads and finishes once it carries nothing. Each
 * update, after the mover has no target left, the bag is dropped. A worker that starts empty
 * finishes on its first update without moving.
 */
namespace Game.Classes.CharacterActions
{
    public class CharacterReturnResourcesTask : BrainTask
    {
        public CharacterReturnResourcesTask()
        {
        }

        public override bool Update()
        {
            if (!character.mover.IsHaveTarget())
            {
                (character as WorkerEntity).DropBag();
            }
            return !(character as WorkerEntity).IsCarryingAnything();
        }

        public override void Start()
        {
            base.Start();
            if ((character as WorkerEntity).IsCarryingAnything())
            {
                // Epic heroes go to their StandPoint, while other workers go to their home object
                // at slot 0.
                if(character as EpicHeroEntity)
                {
                    character.mover.MoveTo((character as EpicHeroEntity).StandPoint, true);
                } else
                   character.mover.MoveTo((character as WorkerEntity).home.gameObject, 0);
            }
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
