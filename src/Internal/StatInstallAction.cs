/*
 * Describes one install or download event; StatBody keeps the two kinds in separate lists. WriteTo
 * writes the non-null string fields and the event time as members of a JSON object whose braces
 * the caller writes.
 */
using System;

namespace TorviVio.Internal
{
    internal class StatInstallAction : IJsonSerializable
    {
        public StatInstallAction()
        {
            EventTime = DateTime.Now;
        }

        public string AppPackage { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string AppChannel { get; set; }

        public string AppSource { get; set; }

        public DateTime EventTime { get; set; }

        public string AppWebId { get; set; }

        public void WriteTo(JsonStringWriter jsonBuilder)
        {
            jsonBuilder.WriteField("app_package", AppPackage);
            jsonBuilder.WriteField("app_name", AppName);
            jsonBuilder.WriteField("app_version", AppVersion);
            jsonBuilder.WriteField("app_channel", AppChannel);
            jsonBuilder.WriteField("app_source", AppSource);
            // The time is always written because a DateTime cannot be null. It is formatted as
            // yyyy-MM-dd HH:mm:ss and quoted like a string.
            jsonBuilder.WriteField("event_time", EventTime);
            jsonBuilder.WriteField("app_webid", AppWebId);
            jsonBuilder.RemoveLastComma();
        }
    }
}
