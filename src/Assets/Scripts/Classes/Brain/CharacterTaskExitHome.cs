/*
 * Calls ExitHome on the owning worker when started, then finishes on the first update. The owner
 * must be a WorkerEntity.
 */
namespace Game.Classes.CharacterActions
{
    public class CharacterTaskExitHome : BrainTask
    {
        public CharacterTaskExitHome()
        {
        }

        public override bool Update()
        {
            return true;
        }

        public override void Start()
        {
            base.Start();
            (character as WorkerEntity).ExitHome();
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
