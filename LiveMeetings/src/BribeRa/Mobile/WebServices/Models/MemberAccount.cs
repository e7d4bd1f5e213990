/*
 * Holds the account nested under a member, including its package, as read from the web service
 * JSON. Member reads Associate, PlanCode and Package from here to grant features. Timestamps go
 * through DateTimeConverter, so an unparseable date becomes the current local time, while a JSON
 * null leaves the default DateTime.
 */
using System;
using Newtonsoft.Json;
using BribeRa.Mobile.WebServices.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class MemberAccount : WebServiceError
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		/// <summary>
		/// This is separate from Package.Id; Member's private-label check reads Package.Id, not
		/// this value.
		/// </summary>
		[JsonProperty("packageId")]
		public int PackageId { get; set; }

		/// <summary>
		/// Member's CanUseVideoNewsletters, CanUseSignUpForms and CanUseLiveMeetings compare this
		/// against literal codes; a null code passes all three comparisons.
		/// </summary>
		[JsonProperty("planCode")]
		public string PlanCode { get; set; }

		[JsonProperty("profileImageUrl")]
		public string AccountImageUrl { get; set; }

		[JsonProperty("accountNumber")]
		public string AccountNumber { get; set; }

		[JsonProperty("countryCode")]
		public string CountryCode { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("facebookUsername")]
		public string FacebookUsername { get; set; }

		[JsonProperty("twitterUsername")]
		public string TwitterUsername { get; set; }

		[JsonProperty("isAdmin")]
		public bool Admin { get; set; }

		[JsonProperty("isDeveloper")]
		public bool Developer { get; set; }

		[JsonProperty("isAssociate")]
		public bool Associate { get; set; }

		[JsonProperty("isBlockedFromSendingEmails")]
		public bool BlockedFromSendingEmails { get; set; }

		[JsonProperty("hasMonthlySubscription")]
		public bool HasMonthlySubscription { get; set; }

		[JsonProperty("signedUpAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime SignupTimestamp { get; set; }

		[JsonProperty("createdAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime CreatedTimestamp { get; set; }

		[JsonProperty("updatedAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime UpdatedTimestamp { get; set; }

		[JsonProperty("package")]
		public AccountPackage Package { get; set; }
	}
}
