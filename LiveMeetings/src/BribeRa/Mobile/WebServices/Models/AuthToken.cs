/*
 * Holds the token the service issues, its expiry as parsed by DateTimeConverter, and the member it
 * belongs to, plus the inherited error fields.
 */
using System;
using Newtonsoft.Json;
using BribeRa.Mobile.WebServices.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class AuthToken : WebServiceError
	{
		[JsonProperty("token")]
		public string Token { get; set; }

		[JsonProperty("expiresAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime ExpirationDate { get; set; }

		[JsonProperty("User")]
		public Member User { get; set; }
	}
}
