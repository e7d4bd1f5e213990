/*
 * Lists a meeting's presentations and starts one. RetrievePresentations fetches the list for
 * Meeting.Id, and StartPresentation fetches one presentation's details and broadcasts them over
 * the socket.
 */
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.Resources;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.BribeRa.LiveMeetings.Core.ViewModels
{
    public class PresentationsPageViewModel : LiveMeetingsWebServiceViewModel
    {
        public Meeting Meeting;

        /// <summary>
        /// Null until RetrievePresentations succeeds; replaced, not merged, on each success.
        /// </summary>
        public List<PresentationLookup> Presentations { get; set; }
        bool presentationsShowing;

        public bool PresentationsShowing
        {
            get { return presentationsShowing; }
            set { presentationsShowing = value; }
        }

        public PresentationsPageViewModel(Meeting meeting)
        {
            Meeting = meeting;
        }

        public async Task RetrievePresentations()
        {
            var response = await GetList<PresentationLookup>(GetMeetingPresentationsUrl(Meeting.Id));
            // A null or failed response leaves Presentations as it was and raises no change.
            if (response != null)
            {
                if (!response.IsError)
                {
                    Presentations = response.Items.ToList();
                    OnPropertyChanged(nameof(Presentations));
                }
            }

        }

        public async Task<bool> StartPresentation(string presentationId)
        {
            bool success = false;
            IsLoading = true;
            // The event carries these fetched details, so nothing is sent unless the fetch
            // succeeded.
            var result = await Get<MeetingPresentation>(GetMeetingPresentationUrl(Meeting.Id, presentationId));
            if (result != null && !result.IsError)
            {
                PresentationStartEvent presentationEvent = new PresentationStartEvent(Meeting.Id, Meeting.Me, result);

                LiveMeetingsApp.SocketServer.Emit(EmitType.Send, presentationEvent.ToJObject());
                success = true;
            }
            else
            {
                // A null or error response shows the PresentationLoadFailed message and gives
                // false, with no event sent.
                LiveMeetingsApp.Error(AppResources.PresentationLoadFailed);
                success = false;
            }
            IsLoading = false;
            return success;
        }
    }
}
