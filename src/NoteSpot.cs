namespace ValviVan
{
    /// <summary>
    /// Stores a location for a note to be placed.
    /// </summary>
    public struct NoteSpot
    {
        /// <summary>
        /// A plain pair of beat positions; the constructor does no range checking.
        /// </summary>
        public int beat;
        public int totalBeat;

        public NoteSpot(int beat, int totalBeat)
        {
            this.beat = beat;
            this.totalBeat = totalBeat;
        }
    }
}
