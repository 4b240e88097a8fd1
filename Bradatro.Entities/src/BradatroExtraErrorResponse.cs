/*
 * Extra error detail carrying a suggestion, held by BradatroErrorResponse.Extras.
 */
namespace Bradatro.Entities
{
    public class BradatroExtraErrorResponse
    {
        public string Suggestion { get; set; }
    }
}
