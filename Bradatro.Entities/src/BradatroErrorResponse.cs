namespace Bradatro.Entities
{
    /// <summary>
    /// Body of a failed request (not wrapped in the reply envelope).
    /// </summary>
    public class BradatroErrorResponse
    {
        public string Message { get; set; }
        public int Code { get; set; }
        public BradatroExtraErrorResponse Extras { get; set; }
    }
}
