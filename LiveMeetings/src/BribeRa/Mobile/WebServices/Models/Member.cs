/*
 * Models the signed-in member returned by the web service and works out feature permissions from
 * it. Each Can* property combines the isOwner flag with the nested MemberAccount: its isAssociate
 * flag, its plan code, or its package id. The package rule depends on whether the sign-up date
 * falls before GrandfatheredPackageCutoffDate. ToJObject builds a small JSON object from a few
 * fields.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BribeRa.Mobile.WebServices.Json;

namespace BribeRa.Mobile.WebServices.Models
{
	public class Member : WebServiceError
	{

		/// <summary>
		/// As a public field, Json.NET serializes it and will overwrite it if incoming JSON has a
		/// member of this name; IsGrandfathered compares local sign-up times against it.
		/// </summary>
		public DateTime GrandfatheredPackageCutoffDate = new DateTime(2016, 4, 12);

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("accountId")]
		public int AccountId { get; set; }

		[JsonProperty("mysqlV3Id")]
		public int MySqlV3Id { get; set; }

		[JsonProperty("profileImageUrl")]
		public string ProfileImageUrl { get; set; }

		[JsonProperty("encodedAccountAndMssqlUserId")]
		public string UserEncodedAccountMssqlV3 { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }

		[JsonProperty("isOwner")]
		public bool AccountOwner { get; set; }

		[JsonProperty("isOnline")]
		public bool Online { get; set; }
		
		[JsonProperty("signedUpAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime SignedUpTimestamp { get; set; }

		[JsonProperty("createdAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime CreatedTimestamp { get; set; }

		[JsonProperty("updatedAt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateTimeConverter))]
		public DateTime UpdatedTimestamp { get; set; }

		[JsonProperty("account")]
		public MemberAccount Account { get; set; }

		[JsonProperty("newAuthToken", NullValueHandling = NullValueHandling.Ignore)]
		public AuthToken NewAuthToken { get; set; }

		[JsonIgnore]
		public string AuthorizationToken { get; set; }


		public bool IsAffiliate()
		{
			return Account.Associate;
		}

		public bool IsCustomer()
		{
			return !IsAffiliate();
		}

		public string AccountNumber
		{
			get
			{
				return Account?.AccountNumber;
			}
		}

		/// <summary>
		/// Returns true if the user signed up before 4/12/2016
		/// </summary>
		public bool IsGrandfathered {
			get {
				// A missing signedUpAt leaves the default DateTime; when its local conversion
				// equals MinValue, the member is never grandfathered.
				return !DateTime.MinValue.Equals(SignedUpTimestamp.ToLocalTime()) &&
					SignedUpTimestamp.ToLocalTime() < GrandfatheredPackageCutoffDate;
			}
		}

		public bool CanUsePrivateLabel {
			get {
				// In the grandfathered branch a null Account or Package makes the comparison
				// false, while the other branch reads Account.Package directly. For example, a
				// Package.Id of 3 passes only when the member is grandfathered.
				return IsGrandfathered ?
					AccountOwner && Account?.Package?.Id > 2
					: AccountOwner && Account.Package.Id == 4;
			}
		}

		public bool CanUseDownlineMessages {
			get {
				return AccountOwner && IsAffiliate();
			}
		}

		public bool CanUseVideoNewsletters {
			get {
				return Account.PlanCode != "Q";
			}
		}

		public bool CanUseSignUpForms {
			get {
				return Account.PlanCode != "Q" && Account.PlanCode != "R";
			}
		}

		public bool CanUseLiveMeetings {
			get {
				return AccountOwner && Account.PlanCode != "Q" && Account.PlanCode != "R";
			}
		}

		public JObject ToJObject()
		{
			JObject json = new JObject();

			// Sends MySqlV3Id, not Id, under the id key; accountNumber is null when Account is
			// null.
			json.Add("id", MySqlV3Id);
			json.Add("accountNumber", AccountNumber);
			json.Add("profileImageUrl", ProfileImageUrl);
			json.Add("name", Name);
			return json;
		}
	}
}
