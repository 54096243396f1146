/*
 * Holds the editable list of prefab pairs, one client prefab and one server prefab per ushort id,
 * and answers lookups by id for either side. The lookup dictionary is built on the first query and
 * then reused, so edits to entries made after that at runtime are not seen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [CreateAssetMenu(fileName = "NetworkSpawnRegistry", menuName = "Net/Spawn Registry")]
    public class NetworkSpawnRegistry : ScriptableObject
    {
        [System.Serializable]
        public class Entry
        {
            [Tooltip("Unique ushort ID for this prefab type")]
            public ushort prefabId;

            //Client prefab (visuals & client components)
            [Header("Prefabs")] 
            public GameObject prefabClient;

            public GameObject prefabServer;
        }

        public List<Entry> entries = new List<Entry>();

        //runtime lookup
        private Dictionary<ushort, Entry> map;

        private void BuildMapIfNeeded()
        {
            if (map != null) return;
            map = new Dictionary<ushort, Entry>();
            // When two entries share a prefabId, the first in list order wins and the later ones
            // are skipped.
            foreach (var e in entries)
                if (!map.ContainsKey(e.prefabId))
                    map.Add(e.prefabId, e);
        }

        public bool TryGetClientPrefab(ushort id, out GameObject prefab)
        {
            BuildMapIfNeeded();
            if (map.TryGetValue(id, out var e))
            {
                prefab = e.prefabClient;
                // A matching entry with an empty prefab slot still reports failure, so true always
                // comes with a usable prefab.
                return prefab != null;
            }

            prefab = null;
            return false;
        }

        public bool TryGetServerPrefab(ushort id, out GameObject prefab)
        {
            BuildMapIfNeeded();
            if (map.TryGetValue(id, out var e))
            {
                prefab = e.prefabServer;
                return prefab != null;
            }

            prefab = null;
            return false;
        }
    }
}
