using System;

namespace ValviVan
{
    /// <summary>
    /// Defines a particular tone, such as "A#4"
    /// </summary>
    public struct Tone
    {
        /// <summary>
        /// The note, a-g.
        /// </summary>
        public char note;
        /// <summary>
        /// The modifier. -1 is flat and 1 is sharp.
        /// </summary>
        public int shift;
        private int octave;

        /// <summary>
        /// Constructor for tone take a string and an integer.
        /// </summary>
        /// <param name="name">The name of the tone (i.e. "C#")</param>
        /// <param name="octave">The octave</param>
        public Tone(string name, int octave)
        {
            // The name is a note letter, alone for a natural note or followed by '#', 'b' or '♭';
            // "A#" gives note 'A' and shift 1, "C" gives 'C' and 0. Empty names and names longer
            // than two characters throw ArgumentException. The letter keeps the case it was given.
            char[] chars = name.ToCharArray();
            if (chars.Length > 2 || chars.Length == 0)
            {
                throw new ArgumentException("Invalid note name: bad length");
            }
            note = chars[0];
            shift = 0;
            if (chars.Length == 2)
                switch (chars[1])
                {
                    case '#':
                        shift = 1;
                        break;
                    // Both the flat sign and a lowercase b mean flat.
                    case '♭':
                    case 'b':
                        shift = -1;
                        break;
                    default:
                        throw new ArgumentException("Note modifiers can only be '#' or 'b'");
                }
            this.octave = octave;
        }
    }
}
