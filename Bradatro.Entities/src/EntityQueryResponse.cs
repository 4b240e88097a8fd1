namespace Bradatro.Entities
{
    /// <summary>
    /// Envelope of every service reply: {status, message, code, content}.
    /// </summary>
    public class EntityQueryResponse<T>
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public T Response { get; set; }
    }
}
