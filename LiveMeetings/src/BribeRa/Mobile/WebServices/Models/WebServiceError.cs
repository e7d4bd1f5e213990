using Newtonsoft.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	/// <summary>
	/// Base for replies that carry their own code and message at top level.
	/// </summary>
	public class WebServiceError
	{
		[JsonIgnore]
		public bool Timeout { get; set; }

		[JsonIgnore]
		public bool IsError
		{
			// Any non-zero code or non-blank message counts as an error even without a connection
			// failure, and so does an expired session, whose result carries no data.
			get { return (Timeout || IsConnectionError || Code != 0 || !string.IsNullOrWhiteSpace(Message)); }
		}

		[JsonIgnore]
		public bool IsConnectionError { get; set; }

		[JsonProperty("code")]
		public int Code { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
