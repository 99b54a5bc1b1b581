/*
 * Assigns each distinct name, compared case-insensitively, a sequential integer id starting at 1
 * and keeps lookups both ways. Names are stored lowercased, so reverse lookups return the
 * lowercase form, and misses give -1 or null.
 */
using System;
using System.Collections.Generic;

namespace Keysight.N8844A
{
    class Cache
    {
        private Dictionary<String, int> _namesToIds = new Dictionary<String, int>();
        private Dictionary<int, String> _idsToNames = new Dictionary<int, String>();

		private int idCounter = 1;

        public String GetNameFromId(int id)
        {
            if (_idsToNames.TryGetValue(id, out var name))
            {
                return name;
            }
            return null;
        }

        public int GetIdFromName(String name)
        {
            if (_namesToIds.TryGetValue(name.ToLower(), out var id))
            {
                return id;
            }
            return -1;

        }

        public void Add(String name)
        {
            var lowerCaseName = name.ToLower();
            if (_namesToIds.ContainsKey(lowerCaseName))
            {
                return;
            }

            // Ids follow first-insertion order and are never reused or reassigned.
            var id = idCounter++;
            _idsToNames[id] = lowerCaseName;
            _namesToIds[lowerCaseName] = id;
        }
    }
}
