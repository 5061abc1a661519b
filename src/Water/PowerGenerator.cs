namespace Water
{
    namespace Items
    {
        /// <summary>
        /// An item that makes power for the bulbs of a Turn Me On level.
        /// </summary>
        public abstract class PowerGenerator : Item
        {
            public float Power { get; protected set; }
        }
    }
}
