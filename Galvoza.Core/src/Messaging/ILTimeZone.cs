/*
 * Named time zones running from MINUS12 to NEW_ZEALAND, with no values written out.
 */
namespace Galvoza.Core.Messaging {
    public enum ILTimeZone {
        /// <summary>
        /// Each member's value is its position, so MINUS12 is 0 and NEW_ZEALAND is 34; inserting or
        /// moving a member renumbers every member after it.
        /// </summary>
        MINUS12,
        PACIFIC_MIDWAY,
        PACIFIC_HAWAII,
        AMERICA_ANCHORAGE,
        AMERICA_LA,
        AMERICA_PHOENIX,
        AMERICA_CST,
        AMERICA_EST,
        AMERICA_HALIFAX,
        AMERICA_ST_JOHNS,
        AMERICA_SAO_PAULO,
        AMERICA_ATLANTIC,
        MINUS1,
        EUROPE_EDINBURGH,
        EUROPE_BERLIN,
        EUROPE_ISTANBUL,
        AFRICA_CAIRO,
        EUROPE_MOSCOW,
        ASIA_TEHRAN,
        ASIA_MUSCAT,
        ASIA_KABUL,
        ASIA_KARACHI,
        ASIA_CALCUTTA,
        ASIA_KATHMANDU,
        ASIA_DHAKA,
        ASIA_RANGOON,
        ASIA_BANGKOK,
        ASIA_BEIJING,
        ASIA_TOKYO,
        ASIA_SEOUL,
        AUSTRALIA_DARWIN,
        AUSTRALIA_ADELAIDE,
        AUSTRALIA_BRISBANE,
        PACIFIC_NOUMEA,
        NEW_ZEALAND
    }

}
