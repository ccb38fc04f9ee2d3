using BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// Holds the Powerup row type and nothing else.
    /// </summary>
    public class BbhPowerup : LgBaseClass
    {
        /// <summary>
        /// Powerup record stored as a JSON dictionary; its UniqueId is read from the "UniqueId" key
        /// and is empty when the key is absent.
        /// </summary>
        public class Powerup : LgJsonDictionary
        {
            public Powerup()
            {

            }

            public string UniqueId // shared unique id that is in common between controllers
            {
                get { return GetValue("UniqueId", string.Empty); }
                set { SetValue("UniqueId", value); }
            }
        }
    }
}
