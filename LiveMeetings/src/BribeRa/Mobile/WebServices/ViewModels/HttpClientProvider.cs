/*
 * Hands out two lazily created HttpClient instances shared across the process: one for regular
 * calls with a 60-second timeout and one for file transfers with a one-hour timeout. Both get the
 * same identifying headers once, when they are created, so the appName and appVersion passed on
 * later calls are ignored.
 */
using System;
using System.Net;
using System.Net.Http;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Xamarin.Forms;

namespace BribeRa.Mobile.WebServices.ViewModels
{
	class HttpClientProvider
	{
		private static HttpClient httpClient;
		private static HttpClient httpFileClient;

		public static HttpClient GetClient(string appName, int appVersion)
		{
			if (httpClient == null)
			{
				httpClient = new HttpClient();
				setupHeaders(httpClient, TimeSpan.FromSeconds(60), appName, appVersion);
			}
			return httpClient;
		}

		public static HttpClient GetFileClient(string appName, int appVersion)
		{
			if (httpFileClient == null)
			{
				httpFileClient = new HttpClient();
				setupHeaders(httpFileClient, TimeSpan.FromSeconds(3600), appName, appVersion);
			}
			return httpFileClient;
		}

		/// <summary>
		/// Timeout is set while the client is still unused, because HttpClient rejects changes to
		/// it after the first request.
		/// </summary>
		private static void setupHeaders(HttpClient client, TimeSpan timeout, string appName, int appVersion)
		{
			client.DefaultRequestHeaders.Add(HttpHeaders.PlatformHeaderKey, Device.RuntimePlatform.ToLower());
			client.DefaultRequestHeaders.Add(HttpHeaders.AppHeaderKey, appName);
			client.DefaultRequestHeaders.Add(HttpHeaders.AppVersionHeaderKey, appVersion.ToString());
			client.DefaultRequestHeaders.Add(HttpHeaders.AuthorizationTypeKey, "V4");
			client.Timeout = timeout;
		}
	}
}
