/*
 * Lists the connector and event kinds a VScout link can hold. Each member has a display label and
 * a separate JSON string name, so its text in views and in JSON can differ from the member name.
 */
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.VScout
{
    public enum ConnectorType
    {
        /// <summary>
        /// Unknown is the first member, so it has value 0 and is the default of an unset
        /// ConnectorType.
        /// </summary>
        [DisplayName("Unknown")]
        [JsonEnumString("unknown")]
        Unknown,

        [DisplayName("Link Start")]
        [JsonEnumString("linkStart")]
        LinkStart,

        [DisplayName("Link End")]
        [JsonEnumString("linkEnd")]
        LinkEnd,

        /// <summary>
        /// This label is shared with OfficeSplitter, so only the JSON names tell the two splitter
        /// kinds apart.
        /// </summary>
        [DisplayName("Splitter")]
        [JsonEnumString("subscriberSplitter")]
        SubscriberSplitter,

        [DisplayName("Connector")]
        [JsonEnumString("connector")]
        Connector,

        [DisplayName("APC Connector")]
        [JsonEnumString("apcConnector")]
        ApcConnector,

        [DisplayName("Splice")]
        [JsonEnumString("splice")]
        Splice,

        [DisplayName("Macrobend")]
        [JsonEnumString("macrobend")]
        Macrobend,

        [DisplayName("Splitter")]
        [JsonEnumString("officeSplitter")]
        OfficeSplitter,

        [DisplayName("Mux")]
        [JsonEnumString("mux")]
        Mux,

        /// <summary>
        /// This JSON name is hyphenated, unlike the camelCase names of the other members.
        /// </summary>
        [DisplayName("DWDM Mux")]
        [JsonEnumString("dwdm-mux")]
        DwdmMux,

        /// <summary>
        /// Co-Existence WDM filter
        /// </summary>
        [DisplayName("CoEx")]
        [JsonEnumString("coex")]
        CoEx,

        [DisplayName("Tap")]
        [JsonEnumString("tap")]
        Tap,

        [DisplayName("Term. Tap")]
        [JsonEnumString("termTap")]
        TermTap,

        [DisplayName("ONT")]
        [JsonEnumString("ont")]
        Ont,

        [DisplayName("Merged Event")]
        [JsonEnumString("mergedEvent")]
        MergedEvent
    }
}
