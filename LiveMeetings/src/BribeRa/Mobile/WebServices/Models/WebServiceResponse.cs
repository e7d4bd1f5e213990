/*
 * Generic form of the same envelope, with a typed Result. The Code and Message setters create
 * Error when it is absent, so assigning either one, even Code = 0, makes IsError true.
 */
using Newtonsoft.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class WebServiceResponse<T>
	{
		[JsonProperty("error")]
		public WebServiceError Error { get; set; }

		[JsonProperty("result")]
		public T Result { get; set; }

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
