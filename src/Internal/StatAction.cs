/*
 * Holds one generic statistics event and writes its fields as the members of a JSON object,
 * leaving the braces to the caller. EventTime defaults to the time of construction.
 */
using System;

namespace TorviVio.Internal
{
    internal class StatAction : IJsonSerializable
    {
        public StatAction()
        {
            EventTime = DateTime.Now;
        }

        public DateTime EventTime { get; set; }

        public int EventDuration { get; set; }

        public int EventId { get; set; }

        public string EventTag { get; set; }

        public int EventCount { get; set; }

        public string ExtraTag { get; set; }

        /// <summary>
        /// Null strings are left out, while the three integers are always written, even when 0.
        /// ExtraTag is written under the key app_package. The final RemoveLastComma leaves the
        /// members ready for the caller's WriteEndObject.
        /// </summary>
        public void WriteTo(JsonStringWriter jsonBuilder)
        {
             jsonBuilder.WriteField("event_time", EventTime);
             jsonBuilder.WriteField("event_duration", EventDuration);
             jsonBuilder.WriteField("event_id", EventId);
             jsonBuilder.WriteField("event_tag", EventTag);
             jsonBuilder.WriteField("event_count", EventCount);
             jsonBuilder.WriteField("app_package", ExtraTag);
             jsonBuilder.RemoveLastComma();
        }
    }
}
