/*
 * Sends the character back to its resting place and finishes once the mover has no target.
 * EnterHome runs at arrival inside Update, not in Start as in CharacterTaskEnterHome.
 */
namespace Game.Classes.CharacterActions
{
    public class CharacterTaskReturnHome : BrainTask
    {
        public CharacterTaskReturnHome()
        {
        }

        public override bool Update()
        {
            bool arrived = !character.mover.IsHaveTarget();
            if (arrived)
            {
                (character as WorkerEntity).EnterHome();
            }
            return arrived;
        }

        public override void Start()
        {
            base.Start();
            // Epic heroes walk to their StandPoint. Other workers walk to their own home slot, so
            // workers sharing a home do not collide.
            if(character as EpicHeroEntity)
            {
                character.mover.MoveTo((character as EpicHeroEntity).StandPoint, false);
            } else
            character.mover.MoveTo((character as WorkerEntity).home.gameObject, (character as WorkerEntity).homeSlot);
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
