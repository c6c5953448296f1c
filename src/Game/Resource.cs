/*
 * Plain resource record holding a type, a count and an optional identifier; Clone copies all three
 * into a new instance.
 */
using UnityEngine;

namespace Game {
	public class Resource {
		public eType Type;
		public int Count;

		//unique ID
		public string id;

		public Resource(eType type, int count, string _id = "") {
			Type = type;
			Count = count;
			id = _id;
		}

		public Resource Clone() {
			return new Resource(Type, Count, id);
		}

		public enum eType {
			FOOD,
			STONE,
			WOOD,
			GOLD,
			MANA,
			SPECIAL
		}
	}
}
