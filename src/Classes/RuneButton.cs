/*
 * A ResourceRepairable linked to a RunePillar. Each level increase also sets the pillar to state 1
 * through SendMessageSetState, which closes the pillar without leveling it.
 */
using UnityEngine;

namespace Game.Classes
{
	public class RuneButton : ResourceRepairable
	{
	    public RunePillar Pillar;
        public override void OnInputEnter()
        {
            
            base.OnInputEnter();
        }

        public override void OnInputExit()
        {
            
            base.OnInputExit();
        }

        public override void OnLevelIncrease()
        {
            base.OnLevelIncrease();
            if (Pillar != null)
                Pillar.SendMessageSetState(1);
        }
        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
           
        }

    }
}
