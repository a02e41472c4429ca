/*
 * Collects three lists of events and writes each non-empty list as a named JSON array of objects.
 * Install and download events share one type and differ only in which list holds them and the
 * array name. Each Append method returns the combined count across all lists, and StatEntity
 * checks that count before serializing.
 */
using System.Collections.Generic;

namespace TorviVio.Internal
{
    internal class StatBody : IJsonSerializable
    {
        public StatBody()
        {
            _actionList = new List<StatAction>();
            _installActionList = new List<StatInstallAction>();
            _downloadActionList = new List<StatInstallAction>();
        }

        private List<StatAction> _actionList;
        private List<StatInstallAction> _installActionList;
        private List<StatInstallAction> _downloadActionList;

        /// <summary>
        /// The return value is the total across all three lists, not just this one. For example,
        /// with 2 installs queued, adding a first action returns 3.
        /// </summary>
        public int AppendAction(StatAction action)
        {
            _actionList.Add(action);
            return ItemsCount;
        }

        public int AppendInstallAction(StatInstallAction action)
        {
            _installActionList.Add(action);
            return ItemsCount;
        }

        public int AppendDownloadAction(StatInstallAction action)
        {
            _downloadActionList.Add(action);
            return ItemsCount;
        }

        public void Clear()
        {
            _actionList.Clear();
            _installActionList.Clear();
            _downloadActionList.Clear();
        }

        public int ItemsCount
        {
            get
            {
                return _actionList.Count + _installActionList.Count + _downloadActionList.Count;
            }
        }

        /// <summary>
        /// Empty lists write nothing, so a body with no events serializes as {} inside its
        /// enclosing object. With two actions the output is "action":[{...},{...}], and the comma
        /// after the second object is removed before the bracket.
        /// </summary>
        public void WriteTo(JsonStringWriter jsonBuilder)
        {
            if (_actionList.Count > 0)
            {
                jsonBuilder.WriteBeginArray("action");
                foreach (StatAction action in _actionList)
                {
                    jsonBuilder.WriteBeginObject(null);
                    action.WriteTo(jsonBuilder);
                    jsonBuilder.WriteEndObject();
                }
                // Strips the comma left by the last element's WriteEndObject. WriteEndArray also
                // strips it, so its own call finds no comma.
                jsonBuilder.RemoveLastComma();
                jsonBuilder.WriteEndArray();
            }
            if (_installActionList.Count > 0)
            {
                jsonBuilder.WriteBeginArray("install");
                foreach (StatInstallAction action in _installActionList)
                {
                    jsonBuilder.WriteBeginObject(null);
                    action.WriteTo(jsonBuilder);
                    jsonBuilder.WriteEndObject();
                }
                jsonBuilder.RemoveLastComma();
                jsonBuilder.WriteEndArray();
            }
            if (_downloadActionList.Count > 0)
            {
                jsonBuilder.WriteBeginArray("download");
                foreach (StatInstallAction action in _downloadActionList)
                {
                    jsonBuilder.WriteBeginObject(null);
                    action.WriteTo(jsonBuilder);
                    jsonBuilder.WriteEndObject();
                }
                jsonBuilder.RemoveLastComma();
                jsonBuilder.WriteEndArray();
            }
        }

    }
}
