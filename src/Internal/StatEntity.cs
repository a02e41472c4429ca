/*
 * Pairs a header with a body and turns them into a UTF-8 JSON buffer of the form
 * {"head":{...},"body":{...}}. The header is either a clone of a template, so later changes to the
 * template do not reach it, or is filled from the configuration singleton.
 */
using System;
using System.Text;

namespace TorviVio.Internal
{
    internal class StatEntity
    {
        public StatEntity(StatHeader headerTemplate = null)
        {
            if (headerTemplate != null)
            {
                Header = headerTemplate.Clone();
            }
            else
            {
                Header = new StatHeader();
                Header.ClientVersion = Configurator.GetSingleton().AppVersion;
                Header.PCMACAddr = Configurator.GetSingleton().PCMACAddr;
                Header.PCOSVersion = Configurator.GetSingleton().PCOSVersion;
                Header.PCIPAddr = Configurator.GetSingleton().PCIPAddress;
            }
            Body = new StatBody();
        }

        public StatHeader Header { get; private set; }

        public StatBody Body { get; private set; }

        /// <summary>
        /// Throws when the body has no items. The RemoveLastComma calls after each closing object
        /// strip the commas that JsonStringWriter leaves, so the text ends in } with no trailing
        /// comma. If every header field is null, the head serializes as {}.
        /// </summary>
        internal StatBuffer GenerateBuffer()
        {
            if (Body.ItemsCount == 0)
            {
                throw new InvalidOperationException("Body has no any items.");
            }
            #region generate json string
            JsonStringWriter jsonBuilder = new JsonStringWriter();
            jsonBuilder.WriteBeginObject(null);

            jsonBuilder.WriteBeginObject("head");
            Header.WriteTo(jsonBuilder);
            jsonBuilder.WriteEndObject();

            jsonBuilder.WriteBeginObject("body");
            Body.WriteTo(jsonBuilder);
            jsonBuilder.WriteEndObject();
            jsonBuilder.RemoveLastComma();

            jsonBuilder.WriteEndObject();
            jsonBuilder.RemoveLastComma();

            string jsonString = jsonBuilder.ToString();
            #endregion

            byte[] bufferArr = Encoding.UTF8.GetBytes(jsonString);
            return new StatBuffer(bufferArr);
        }
    }
}
