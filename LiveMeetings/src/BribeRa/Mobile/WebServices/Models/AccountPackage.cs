/*
 * Describes the package attached to a member account, as read from the web service JSON, along
 * with the error fields inherited from WebServiceError. Member compares this Id against fixed
 * numbers to decide private-label access.
 */
using System;
using Newtonsoft.Json;
using BribeRa.Mobile.WebServices.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class AccountPackage : WebServiceError
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// With NullValueHandling.Ignore a JSON null is skipped, so the limit keeps its default of
		/// 0.
		/// </summary>
		[JsonProperty("mediaDataLimit", NullValueHandling = NullValueHandling.Ignore)]
		public int MediaDataLimit { get; set; }

		[JsonProperty("customVideoEmailTemplateLimit", NullValueHandling = NullValueHandling.Ignore)]
		public int CustomVideoEmailTemplateLimit { get; set; }

		[JsonProperty("canRequestPrivateLabeling")]
		public bool CanRequestPrivateLabeling { get; set; }

		[JsonProperty("createdAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime CreatedTimestamp { get; set; }

		[JsonProperty("updatedAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime UpdatedTimestamp { get; set; }
	}
}
