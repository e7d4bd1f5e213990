/*
 * Contract for objects that can render themselves as a JSON string.
 */
namespace BribeRa.Mobile.WebServices.Models
{
    public interface IJsonWebServiceContent
    {
        string ToJsonContent();
    }
}
