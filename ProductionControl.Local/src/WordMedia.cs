namespace ProductionControl.Local
{
    /// <summary>
    /// One exported picture. Width and Height are in EMUs; Number names the media file and the
    /// drawing ids, Id the relationship.
    /// </summary>
    internal class WordMedia
    {
        public string Id { get; set; }
        public byte[] Bytes { get; set; }
        public long Width { get; set; }
        public long Height { get; set; }
        public int Number { get; set; }
        public int RowNumber { get; set; }
        public string Caption { get; set; }
    }
}
