using System;
using System.Linq;

namespace ValviVan
{
    /// <summary>
    /// Represents a music key.
    /// </summary>
    struct Key 
    {
        /// <summary>
        /// The letter part of a music key.
        /// </summary>
        public string letter;
        /// <summary>
        /// The mode part of a music key.
        /// </summary>
        public string mode;

        /// <summary>
        /// Constructs a key with a string.
        /// </summary>
        /// <param name="key">The string to construct a Key from.</param>
        public Key(string key)
        {
            // Precondition: the key is a letter and a mode separated by a space. "C Major" gives
            // letter "c" and mode "major". Without a space, Split returns one part and [1] throws.
            letter = key.ToLower().Split(' ')[0];
            mode = key.ToLower().Split(' ')[1];
        }

        /// <summary>
        /// Full describe a key.
        /// </summary>
        /// <returns>The letter and mode followed by a space.</returns>
        public override string ToString()
        {
            return letter + " " + mode;
        }
    }
}
