using System;
using UnityEngine;

namespace Water
{
    namespace Items
    {
        /// <summary>
        /// Pinwheel turned by the water passing through it. Each drop in its wheel speeds it up and
        /// friction slows it down; its power is its speed, rated at data.maxPower for a full flow.
        /// </summary>
        public class PinwheelPower1 : PowerGenerator
        {
            public CircleCollider2D wheel;
            public Transform blades;
            public LayerMask waterLayerMask;
            public float powerPerDrop = 60f;
            public float friction = 1.5f;

            public Data data;

            private Collider2D[] drops = new Collider2D[20];

            private void FixedUpdate()
            {
                var count = wheel.OverlapCollider(new ContactFilter2D()
                {
                    layerMask = waterLayerMask,
                    useLayerMask = true
                }, drops);

                Power = Mathf.Max(0, Power + (count * powerPerDrop - Power * friction) * Time.fixedDeltaTime);
                blades.localRotation = Quaternion.Euler(0, 0, blades.localEulerAngles.z - Power * Time.fixedDeltaTime);
            }

            public override void Deserialize(string data)
            {
                if (!string.IsNullOrEmpty(data))
                {
                    this.data = JsonUtility.FromJson<Data>(data);
                }
            }

            [Serializable]
            public struct Data
            {
                public float maxPower;
            }
        }
    }
}
