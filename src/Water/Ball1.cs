/*
 * Game item whose only level data is a free-form custom string. The string is read from JSON in
 * Deserialize, written back in Serialize and returned through GetCustomData for the ICustomData
 * contract.
 */
using UnityEngine;

namespace Water {
    namespace Items {

        public class Ball1 : Item, ICustomData {

            public Data data;

            public override void Deserialize (string data) {
                // A null or empty string keeps the current data, so values set in the inspector
                // survive.
                if (!string.IsNullOrEmpty (data)) {
                    this.data = JsonUtility.FromJson<Data> (data);
                }
            }

            public override string Serialize () {
                return JsonUtility.ToJson (data);
            }

            public string GetCustomData () {
                return data.customData;
            }

            [System.Serializable]
            public struct Data {
                public string customData;
            }

        }

    }
}
