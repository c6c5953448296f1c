/*
 * Totals resource counts per type. Adding a type that is already present adds to its running
 * total.
 */
using System.Collections.Generic;

namespace Game
{
    public class ResourceSet
    {
        public ResourceSet()
        {
            
        }
        public ResourceSet(Resource[] stack)
        {
            for (int i = 0; i < stack.Length; i++)
            {
                AddResource(stack[i]);
            }
        }
        Dictionary<Resource.eType, int> resources = new Dictionary<Resource.eType, int>();
        public void AddResource(Resource resource)
        {
            if (!resources.ContainsKey(resource.Type))
                resources.Add(resource.Type, 0);
            // For example, WOOD 3 followed by WOOD 2 gives WOOD 5.
            resources[resource.Type] += resource.Count;
        }
    }
}
