/*
 * Holds the member id a reset is for and posts it as the only form field to the reset endpoint,
 * with the loading overlay on only while the request runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BribeRa.Mobile.WebServices.Models;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class ResetPasswordPageViewModel : LiveMeetingsWebServiceViewModel
    {
        private string memberId;
        public string MemberId
        {
            get { return memberId; }
            set
            {
                memberId = value;
                OnPropertyChanged();
            }
        }

        public ResetPasswordPageViewModel(string memberId)
        {
            MemberId = memberId;
        }

        /// <summary>
        /// Asks the server to send the member their password.
        /// </summary>
        public async Task<WebServiceError> SendPassword()
        {
            IsLoading = true;
            var response = await Post<WebServiceError>(WebServices.ResetPassword, new[]
            {
                new KeyValuePair<string, string>(WebServices.ResetPasswordParameter, MemberId)
            }, "SendPassword");
            // The overlay is cleared whatever the outcome, and the response, error or not, is
            // handed back unchanged.
            IsLoading = false;
            return response;
        }
    }
}
