namespace Bradatro.Entities
{
    public class MediaAttributes
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public MediaType Type { get; set; }

        /// <summary>
        /// Upload date as sent by the service ("uploaddate").
        /// </summary>
        public long? __uploadDate { get; set; }
    }
}
