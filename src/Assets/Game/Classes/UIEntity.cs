/*
 * Routes Unity's Update into the virtual OnUpdate, and gives subclasses empty Awake and Start to
 * override.
 */
using uFrame.Kernel;

namespace Game
{
    public class UIEntity: uFrameComponent
    {
        public virtual void Awake()
        {
        }
        
        public virtual void Start()
        {
        }
        
        public virtual void Update()
        {
            this.OnUpdate();
        }
        
        public virtual void OnUpdate()
        {
        }

    }
}
