/*
 * Wraps a list result; Items starts as an empty collection rather than null.
 */
using BribeRa.Mobile.Helpers.Collections;

namespace BribeRa.Mobile.WebServices.Models
{
	public class ListResponse<T> : WebServiceError
	{
		public ObservableRangeCollection<T> Items { get; set; } = new ObservableRangeCollection<T>();
	}
}
