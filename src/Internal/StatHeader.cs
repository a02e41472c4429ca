/*
 * Holds device and client identity fields, copies them with Clone, and writes each non-null one as
 * a JSON member. Several JSON keys differ from the property names: PCIPAddr is written as md5_sum,
 * PCMACAddr as id and PCOSVersion as channel.
 */
namespace TorviVio.Internal
{
    internal class StatHeader : IJsonSerializable
    {
        /// <summary>
        /// Copies all ten properties. Afterwards, setting a property on the copy leaves the
        /// original unchanged, and the reverse.
        /// </summary>
        public StatHeader Clone()
        {
            return new StatHeader()
            {
                PhoneIMEI = this.PhoneIMEI,
                PhoneModel = this.PhoneModel,
                PhoneOsVersion = this.PhoneOsVersion,
                PhoneRomVersion = this.PhoneRomVersion,
                PhoneVendor = this.PhoneVendor,
                UserId = this.UserId,
                ClientVersion = this.ClientVersion,
                PCMACAddr = this.PCMACAddr,
                PCIPAddr = this.PCIPAddr,
                PCOSVersion = this.PCOSVersion
            };
        }

        public string PhoneIMEI { get; set; }

        public string PCIPAddr { get; set; }

        public string PhoneVendor { get; set; }

        public string PhoneModel { get; set; }

        public string PhoneOsVersion { get; set; }

        public string PhoneRomVersion { get; set; }

        public string PCMACAddr { get; set; }

        public string UserId { get; set; }

        public string ClientVersion { get; set; }

        public string PCOSVersion { get; set; }

        /// <summary>
        /// Null properties are skipped, so the head object contains only the fields that are set.
        /// The trailing comma is removed here, and the caller writes the closing brace.
        /// </summary>
        public void WriteTo(JsonStringWriter jsonBuilder)
        {
            jsonBuilder.WriteField("imei", PhoneIMEI);
            jsonBuilder.WriteField("md5_sum", PCIPAddr);
            jsonBuilder.WriteField("vendor", PhoneVendor);
            jsonBuilder.WriteField("model", PhoneModel);
            jsonBuilder.WriteField("os_version", PhoneOsVersion);
            jsonBuilder.WriteField("rom_version", PhoneRomVersion);
            jsonBuilder.WriteField("id", PCMACAddr);
            jsonBuilder.WriteField("account", UserId);
            jsonBuilder.WriteField("version", ClientVersion);
            jsonBuilder.WriteField("channel", PCOSVersion);
            jsonBuilder.RemoveLastComma();
        }
    }
}
