/*
 * Names the numeric event codes that can be reported and pairs each one with a Description
 * attribute from System.ComponentModel. Because the values are explicit, converting an incoming
 * integer to this enum keeps its number even when no member matches. An unmatched value has no
 * name, so Enum.IsDefined returns false for it and ToString gives its digits. Each Description
 * string is a dotted key whose last segment repeats the member name.
 */
using System.ComponentModel;

namespace CalneTia.Biostar
{
    /// <summary>
    /// Declaration order is not numeric order (24068 comes before 5120), so no code may rely on
    /// ordinal position. Give every new member an explicit value, because an implicit one would
    /// take the previous value plus one.
    /// </summary>
    internal enum BiostarEventType
    {
        /// <summary>
        /// Renaming a member keeps its number, but its Description key has to be edited separately
        /// to keep matching the name.
        /// </summary>
        [Description("Plugins.Integration.Biostar2.EventTypes.UNLOCK_DOOR_BY_OPERATOR")]
        UNLOCK_DOOR_BY_OPERATOR = 24068,

        [Description("Plugins.Integration.Biostar2.EventTypes.LOCK_DOOR_BY_OPERATOR")]
        LOCK_DOOR_BY_OPERATOR = 23812,

        [Description("Plugins.Integration.Biostar2.EventTypes.RELEASE_DOOR_BY_OPERATOR")]
        RELEASE_DOOR_BY_OPERATOR = 23556,

        [Description("Plugins.Integration.Biostar2.EventTypes.IDENTIFY_FAIL")]
        IDENTIFY_FAIL = 5120,

        // 6xxx
        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_ACCESS_GROUP")]
        ACCESS_DENIED_ACCESS_GROUP = 6401,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_DISABLED")]
        ACCESS_DENIED_DISABLED = 6402,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_EXPIRED")]
        ACCESS_DENIED_EXPIRED = 6403,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_ON_BLACKLIST")]
        ACCESS_DENIED_ON_BLACKLIST = 6404,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_APB")]
        ACCESS_DENIED_APB = 6405,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_FORCED_LOCK_SCHEDULE")]
        ACCESS_DENIED_FORCED_LOCK_SCHEDULE = 6407,

        /// <summary>
        /// Codes 6406 and 6408 through 6411 are not listed, so they convert to unnamed values; the
        /// run goes on at 6412 and then jumps to 6418.
        /// </summary>
        [Description("Plugins.Integration.Biostar2.EventTypes.FAKE_FINGERPRINT_DETECTED")]
        FAKE_FINGERPRINT_DETECTED = 6412,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_ANTI_TAILGATING_DEVICE")]
        ACCESS_DENIED_ANTI_TAILGATING_DEVICE = 6418,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_HIGH_TEMPERATURE")]
        ACCESS_DENIED_HIGH_TEMPERATURE = 6419,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_NONE_TEMPERATURE")]
        ACCESS_DENIED_NONE_TEMPERATURE = 6420,

        [Description("Plugins.Integration.Biostar2.EventTypes.ACCESS_DENIED_UNMASK_DETECT")]
        ACCESS_DENIED_UNMASK_DETECT = 6421,

        [Description("Plugins.Integration.Biostar2.EventTypes.ABNORMAL_FEVER_DETECT_HIGH_TEMPERATURE")]
        ABNORMAL_FEVER_DETECT_HIGH_TEMPERATURE = 7424,


        /// <summary>
        /// Every value here must stay unique, because two members with one number would become
        /// aliases and ToString could return either name.
        /// </summary>
        [Description("Plugins.Integration.Biostar2.EventTypes.FORCED_OPEN")]
        FORCED_OPEN = 21504,

        [Description("Plugins.Integration.Biostar2.EventTypes.HELD_OPEN")]
        HELD_OPEN = 21760,

        [Description("Plugins.Integration.Biostar2.EventTypes.FORCED_OPEN_ALARM")]
        FORCED_OPEN_ALARM = 22016,

        [Description("Plugins.Integration.Biostar2.EventTypes.HELD_OPEN_ALARM")]
        HELD_OPEN_ALARM = 22528,

        [Description("Plugins.Integration.Biostar2.EventTypes.FIRE_ALARM")]
        FIRE_ALARM = 26368,

        [Description("Plugins.Integration.Biostar2.EventTypes.ZONE_INTRUSION_ALARM")]
        ZONE_INTRUSION_ALARM = 38912,

        [Description("Plugins.Integration.Biostar2.EventTypes.LOCKED")]
        LOCKED = 20736,

        [Description("Plugins.Integration.Biostar2.EventTypes.AUTH_FAILED_INVALID_CREDENTIAL")]
        AUTH_FAILED_INVALID_CREDENTIAL = 6146,

        [Description("Plugins.Integration.Biostar2.EventTypes.CLOSE")]
        CLOSE = 21248,

        [Description("Plugins.Integration.Biostar2.EventTypes.IDENTIFY_SUCCESS_FINGERPRINT")]
        IDENTIFY_SUCCESS_FINGERPRINT = 4865,

        [Description("Plugins.Integration.Biostar2.EventTypes.OPEN")]
        OPEN = 20992,

        [Description("Plugins.Integration.Biostar2.EventTypes.UNLOCKED")]
        UNLOCKED = 20480,

        [Description("Plugins.Integration.Biostar2.EventTypes.VERIFY_SUCCESS_CARD")]
        VERIFY_SUCCESS_CARD = 4102,

        [Description("Plugins.Integration.Biostar2.EventTypes.ENROLL_SUCCESS")]
        ENROLL_SUCCESS = 8192,

        [Description("Plugins.Integration.Biostar2.EventTypes.UPDATE_SUCCESS")]
        UPDATE_SUCCESS = 8704,
    }
}
