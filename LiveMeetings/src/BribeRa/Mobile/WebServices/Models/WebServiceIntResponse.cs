/*
 * Envelope for a call whose result is an int, with the result and an optional nested error object
 * side by side. IsError is true for a connection failure or for any non-null Error, even one whose
 * code is 0.
 */
using Newtonsoft.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class WebServiceIntResponse
	{
		[JsonProperty("error")]
		public WebServiceError Error { get; set; }

		[JsonProperty("result")]
		public int Result { get; set; }

		[JsonIgnore]
		public bool IsConnectionError { get; set; }

		[JsonIgnore]
		public bool IsError
		{
			get { return (IsConnectionError || Error != null); }
		}

		[JsonIgnore]
		public int Code
		{
			get { return Error == null ? 0 : Error.Code; }
			set
			{
				if (Error == null)
					Error = new WebServiceError();
				Error.Code = value;
			}
		}

		[JsonIgnore]
		public string Message
		{
			get { return Error == null ? "" : Error.Message; }
			set
			{
				if (Error == null)
					Error = new WebServiceError();
				Error.Message = value;
			}
		}
	}
}
