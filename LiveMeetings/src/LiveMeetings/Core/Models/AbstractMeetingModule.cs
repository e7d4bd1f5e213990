/*
 * Maps the meeting's module state JSON onto typed classes through Newtonsoft attributes, and every
 * module that derives from the abstract base shares its enabled flag. The whiteboard types can
 * also turn a draw back into a JObject. The draw nests its marker and each path point under the
 * same keys they are read from, so a parsed draw can be sent out again in the same shape. The
 * media presenter reports what is on screen through a mode string, plus browser and presentation
 * details.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.LiveMeetings.Core.Models
{
    public abstract class AbstractMeetingModule
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// BatchMode is read from the "shouldUseBatchMode" key, and the enabled flag comes from the
    /// base class.
    /// </summary>
    public class ChatModules : AbstractMeetingModule
    {
        [JsonProperty("shouldUseBatchMode")]
        public bool BatchMode { get; set; }
    }

    /// <summary>
    /// The author's id is read from "inviteHash", the same key MeetingParticipant uses for its Id,
    /// so the two can be matched.
    /// </summary>
    public class ChatAuthor
    {
        [JsonProperty("inviteHash")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class WhiteboardModule : AbstractMeetingModule
    {
        [JsonProperty("historyStep")]
        public int HistoryStep { get; set; }

        [JsonProperty("isWhiteboardVisible")]
        public bool Visible { get; set; }
        
        [JsonProperty("history")]
        public List<WhiteboardDraw> History { get; set; }

        /// <summary>
        /// Creates the list on first use, so a draw can be added even when the module's history
        /// JSON was absent or null.
        /// </summary>
        public void AddHistory(WhiteboardDraw draw)
        {
            if (History == null)
            {
                History = new List<WhiteboardDraw>();
            }
            History.Add(draw);
        }
    }

    public class WhiteboardDraw
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("marker")]
        public WhiteboardMarker Marker { get; set; }

        [JsonProperty("pathPoints")]
        public List<WhiteboardPathPoint> PathPoints { get; set; }

        /// <summary>
        /// Marker and PathPoints must be non-null; the result repeats the action, the marker and
        /// the points under their JSON keys, keeping the points in path order.
        /// </summary>
        public JObject ToJObject()
        {
            var json = new JObject {["action"] = Action, ["marker"] = Marker.ToJObject()};

            var pointArr = new JArray();

            foreach (var point in PathPoints)
            {
                pointArr.Add(point.ToJObject());
            }

            json["pathPoints"] = pointArr;
            return json;
        }
    }

    public class WhiteboardMarker
    {
        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("lineWidth")]
        public int Width { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public JObject ToJObject()
        {
            return new JObject {["color"] = Color, ["lineWidth"] = Width, ["type"] = Type};
        }
    }

    /// <summary>
    /// Coordinates are floats, and ToJObject writes them back unchanged under x and y.
    /// </summary>
    public class WhiteboardPathPoint
    {
        [JsonProperty("x")]
        public float X { get; set; }

        [JsonProperty("y")]
        public float Y { get; set; }

        public JObject ToJObject()
        {
            return new JObject {["x"] = X, ["y"] = Y};
        }
    }

    /// <summary>
    /// Each FileHistory entry is read with its "key" as Id and carries both an S3 URL and a plain
    /// URL.
    /// </summary>
    public class FileModule : AbstractMeetingModule
    {
        [JsonProperty("history")]
        public List<FileHistory> History { get; set; }
    }

    public class FileHistory
    {
        [JsonProperty("key")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("bucket")]
        public string Bucket { get; set; }

        [JsonProperty("s3_url")]
        public string S3Url { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// History is keyed by a string, and Meeting.Participants hands this dictionary out as is.
    /// </summary>
    public class ParticipantModule : AbstractMeetingModule
    {
        [JsonProperty("history")]
        public Dictionary<string, MeetingParticipant> History { get; set; }
    }

    /// <summary>
    /// This class does not derive from AbstractMeetingModule, so it has no enabled flag.
    /// </summary>
    public class MediaPresenterModule
    {
        /// <summary>
        /// Gets a currentlyShowing value of 'presentation' there should be a presentation.
        /// 
        /// Gets a currentlyShowing value of 'browser' there should be website, which we can get the url and scroll top.
        /// 
        /// Gets a currentlyShowing value of 'desktop' meaning the owner is sharing their screen.
        /// </summary>
        /// <value>The currently showing.</value>
        [JsonProperty("currentlyShowing")]
        public string CurrentlyShowing { get; set; }

        [JsonProperty("browser")]
        public MediaBrowser Browser { get; set; }
        
        [JsonProperty("presentations")]
        public MediaPresentations Presentations { get; set; }

        /// <summary>
        /// The three checks use ordinal, case-sensitive string comparison, so a value such as
        /// "Browser" or a null CurrentlyShowing makes every check false.
        /// </summary>
        public bool IsPresentationShowing()
        {
            return string.Equals("presentation", CurrentlyShowing);
        }

        public bool IsBrowserShowing()
        {
            return string.Equals("browser", CurrentlyShowing);
        }

        public bool IsDesktopShowing()
        {
            return string.Equals("desktop", CurrentlyShowing);
        }
    }

    public class MediaBrowser
    {
        [JsonProperty("location")]
        public string Url { get; set; }

        [JsonProperty("scrollTop")]
        public int ScrollTop { get; set; }
    }

    public class MediaPresentations
    {
        [JsonProperty("presentation")]
        public MeetingPresentation Presentation { get; set; }

        [JsonProperty("activeSlideNumber")]
        public int ActiveSlideNumber { get; set; }
    }
}
