using System;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// The part of a level file that is not an item: the ink budget and the hint path.
    /// </summary>
    public class LevelMetadata
    {
        public Data data;

        [Serializable]
        public class Data
        {
            public float ink;
            public Vector2[] hint;
        }
    }
}
