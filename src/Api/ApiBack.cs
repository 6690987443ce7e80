/*
 * Response envelope whose return_code 0 means success to ApiClient.
 */
namespace UtilityLibrary.Api
{
    public class ApiBack
    {
        public int return_code { get; set; }
    }
}
