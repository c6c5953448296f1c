/*
 * Wraps a delegate as a task that calls it once with the owning character on its first Update and
 * then finishes.
 */
namespace Game.Classes.CharacterActions
{
    public class CharacterFunctionTask : BrainTask
    {
        public delegate void FunctionTask(CharacterEntity character);

        private FunctionTask task;

        public CharacterFunctionTask(FunctionTask task)
        {
            this.task = task;
        }

        public override bool Update()
        {
            task.Invoke(character);
            return true;
        }
    }
}
