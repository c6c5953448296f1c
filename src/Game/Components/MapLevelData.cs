/*
 * Holds a level index and two flags about its placement.
 */
namespace Game.Components{

	public class MapLevelData{
        public int levelIdx { get; set; }
        public bool islastbonuslevel { get; set; }

        public bool islastlevelInGroup { get; set; }
	}

}
