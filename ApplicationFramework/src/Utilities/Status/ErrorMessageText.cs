/*
 * Holds a settable title and message as a plain pair of strings.
 */
using ApplicationFramework.Presentation;


namespace ApplicationFramework.Utilities.Status
{
    public class ErrorMessageText 
    {
        public string Title { get; set; }       
        public string Message { get; set; }
    }
}
