// Part of the camera stand-in: two more kinds of stream on the RTSP tunnel at
// /telvonex-media/media.amp. metadata=1 adds an ONVIF metadata track that sends an event (a digital
// input toggling) twice a second; recordingid=<id> plays the recording of that id from the
// camera's storage (its own tracks only; an unknown id gives a stream without tracks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CameraStandIn
{
    internal static class StreamMetadataAndRecordings
    {
        /// <summary>
        /// The recordings on the camera's storage, by id.
        /// </summary>
        public static readonly Dictionary<string, StreamSettings> Recordings = new Dictionary<string, StreamSettings>
        {
            ["20240501_120000_0001"] = new StreamSettings { VideoEncoding = "JPEG", Width = 800, Height = 600, Fps = 10 },
        };

        public static void ProvideTracks(Func<string, string> query, List<StreamTrack> tracks)
        {
            var recordingId = query("recordingid");
            if (recordingId != null)
            {
                tracks.Clear();
                StreamSettings recording;
                if (Recordings.TryGetValue(recordingId, out recording))
                {
                    tracks.Add(new JpegTrack(recording));
                }
            }
            else if (query("metadata") == "1")
            {
                tracks.Add(new MetadataTrack());
            }
        }

        private sealed class MetadataTrack : StreamTrack
        {
            public MetadataTrack()
                : base("application", 107, "vnd.onvif.metadata/90000", 90000, TimeSpan.FromMilliseconds(500))
            {
            }

            public override List<byte[]> Frame(int index)
            {
                var xml = Encoding.UTF8.GetBytes(string.Format(
                    CultureInfo.InvariantCulture,
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:Event>"
                    + "<wsnt:NotificationMessage xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\" xmlns:tns1=\"http://www.onvif.org/ver10/topics\">"
                    + "<wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:Device/Trigger/DigitalInput</wsnt:Topic>"
                    + "<wsnt:Message><tt:Message UtcTime=\"{0:yyyy-MM-ddTHH:mm:ss.fffZ}\"><tt:Source><tt:SimpleItem Name=\"InputToken\" Value=\"1\"/></tt:Source>"
                    + "<tt:Data><tt:SimpleItem Name=\"LogicalState\" Value=\"{1}\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>"
                    + "</tt:Event></tt:MetadataStream>",
                    DateTime.UtcNow,
                    index % 2 == 0 ? "true" : "false"));
                return Enumerable.Range(0, (xml.Length + MaxPayload - 1) / MaxPayload).Select(i => xml.Skip(i * MaxPayload).Take(MaxPayload).ToArray()).ToList();
            }
        }
    }
}
