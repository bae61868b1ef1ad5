namespace ValviVan
{
    /// <summary>
    /// Time signature. Not all are guaranteed to be implemented, but they could be.
    /// </summary>
    public struct TimeSignature
    {
        /// <summary>
        /// beats is the number of beats per measure and noteValue the note that takes one beat, so
        /// 3/4 means three quarter-note beats.
        /// </summary>
        public int beats;
        public int noteValue;

        public TimeSignature(int beats, int noteValue)
        {
            this.beats = beats;
            this.noteValue = noteValue;
        }

        public override string ToString()
        {
            return beats + "/" + noteValue;
        }

    }
}
