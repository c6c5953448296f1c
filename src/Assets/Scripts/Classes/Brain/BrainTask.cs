/*
 * Base unit of work for the Brain queue. It keeps a started flag and the owning character, and by
 * default it finishes on its first Update.
 */
namespace Game
{
    public class BrainTask
    {
        /// <summary>
        /// Set by Start and cleared by Stop; Brain reads it to start a task only once.
        /// </summary>
        private bool isStarted = false;
        protected CharacterEntity character;

        public BrainTask()
        {
        }

        public void SetOwner(CharacterEntity entity)
        {
            character = entity;
        }

        public virtual void Start()
        {
            isStarted = true;
        }

        public virtual void Stop()
        {
            isStarted = false;
        }

        public virtual bool Update()
        {
            return true;
        }

        public bool IsStarted()
        {
            return isStarted;
        }

        public virtual void SendEvent(string ev)
        {
        }
    }
}
