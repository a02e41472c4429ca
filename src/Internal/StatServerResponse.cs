/*
 * Reads the server's JSON reply with DataContractJsonSerializer. The reply must carry the string
 * members code and msg.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace TorviVio.Internal
{
    [DataContract]
    internal class StatServerResponse
    {
        private StatServerResponse()
        {
            this.Code = "";
            this.Message = "";
        }

        /// <summary>
        /// True only when the code is 1001 and the message is OK, both compared exactly and
        /// case-sensitively.
        /// </summary>
        public bool Succeed
        {
            get { return Code.Equals("1001") && Message.Equals("OK"); }
        }

        [DataMember(Order = 0, IsRequired = true, Name = "code")]
        public string Code { get; set; }

        [DataMember(Order = 1, IsRequired = true, Name = "msg")]
        public string Message { get; set; }

        /// <summary>
        /// Empty input returns null without parsing. Malformed JSON, or a reply missing a required
        /// member, makes ReadObject throw; Sender catches that exception.
        /// </summary>
        public static StatServerResponse Parse(byte[] dataBuffer)
        {
            if (dataBuffer == null || dataBuffer.Length == 0)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream(dataBuffer);
            DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(StatServerResponse));
            return (StatServerResponse)dcjs.ReadObject(ms);
        }
    }
}
