/*
 * Defines a fixed set of sparse event numbers as an enum. Each member has an explicit integer
 * value and a DescriptionAttribute whose text is the member name prefixed with the namespace. A
 * numeric code can be cast straight to a typed value, and a text label can then be read from that
 * member's attribute by reflection. The integers are what identify an event, so changing one
 * changes what every cast or stored number means.
 */
using System.ComponentModel;

namespace OrionPlugin
{
    /// <summary>
    /// The underlying type is int by default. No member has value 0, so default(OrionEventIDs) or
    /// an unset field holds 0, which Enum.IsDefined reports as undefined and ToString renders as
    /// "0". Casting any unlisted number, such as 4 or 34, also succeeds silently and yields a value
    /// with no name and no description. Numbers that come from outside need an Enum.IsDefined
    /// check.
    /// </summary>
    public enum OrionEventIDs
    {

        /// <summary>
        /// Each Description string can be read by reflection on the enum field, for example with
        /// GetField(value.ToString()) and then the DescriptionAttribute. Renaming a member without
        /// updating its string, or the reverse, makes the two disagree. Keep each number unique: if
        /// two members shared a value, ToString could return either name, and the description
        /// lookup would follow that name.
        /// </summary>
        [Description("OrionPlugin.Event1")]
        Event1 = 1,
        [Description("OrionPlugin.Event2")]
        Event2 = 2,
        [Description("OrionPlugin.Event3")]
        Event3 = 3,
        [Description("OrionPlugin.Event17")]
        Event17 = 17,
        [Description("OrionPlugin.Event23")]
        Event23 = 23,
        [Description("OrionPlugin.Event24")]
        Event24 = 24,
        [Description("OrionPlugin.Event25")]
        Event25 = 25,
        [Description("OrionPlugin.Event26")]
        Event26 = 26,
        [Description("OrionPlugin.Event27")]
        Event27 = 27,
        [Description("OrionPlugin.Event28")]
        Event28 = 28,
        [Description("OrionPlugin.Event29")]
        Event29 = 29,
        [Description("OrionPlugin.Event30")]
        Event30 = 30,
        [Description("OrionPlugin.Event31")]
        Event31 = 31,
        [Description("OrionPlugin.Event32")]
        Event32 = 32,
        [Description("OrionPlugin.Event33")]
        Event33 = 33,
        [Description("OrionPlugin.Event35")]
        Event35 = 35,
        [Description("OrionPlugin.Event36")]
        Event36 = 36,
        [Description("OrionPlugin.Event37")]
        Event37 = 37,
        [Description("OrionPlugin.Event41")]
        Event41 = 41,
        [Description("OrionPlugin.Event44")]
        Event44 = 44,
        [Description("OrionPlugin.Event45")]
        Event45 = 45,
        [Description("OrionPlugin.Event47")]
        Event47 = 47,
        [Description("OrionPlugin.Event67")]
        Event67 = 67,
        [Description("OrionPlugin.Event69")]
        Event69 = 69,
        [Description("OrionPlugin.Event70")]
        Event70 = 70,
        [Description("OrionPlugin.Event73")]
        Event73 = 73,
        [Description("OrionPlugin.Event76")]
        Event76 = 76,
        [Description("OrionPlugin.Event78")]
        Event78 = 78,
        [Description("OrionPlugin.Event109")]
        Event109 = 109,
        [Description("OrionPlugin.Event110")]
        Event110 = 110,
        [Description("OrionPlugin.Event117")]
        Event117 = 117,
        [Description("OrionPlugin.Event118")]
        Event118 = 118,
        [Description("OrionPlugin.Event119")]
        Event119 = 119,
        [Description("OrionPlugin.Event121")]
        Event121 = 121,
        [Description("OrionPlugin.Event122")]
        Event122 = 122,
        [Description("OrionPlugin.Event123")]
        Event123 = 123,
        [Description("OrionPlugin.Event126")]
        Event126 = 126,
        [Description("OrionPlugin.Event127")]
        Event127 = 127,
        [Description("OrionPlugin.Event149")]
        Event149 = 149,
        [Description("OrionPlugin.Event152")]
        Event152 = 152,
        [Description("OrionPlugin.Event158")]
        Event158 = 158,
        [Description("OrionPlugin.Event165")]
        Event165 = 165,
        [Description("OrionPlugin.Event187")]
        Event187 = 187,
        [Description("OrionPlugin.Event188")]
        Event188 = 188,
        [Description("OrionPlugin.Event189")]
        Event189 = 189,
        [Description("OrionPlugin.Event190")]
        Event190 = 190,
        [Description("OrionPlugin.Event191")]
        Event191 = 191,
        [Description("OrionPlugin.Event201")]
        Event201 = 201,
        [Description("OrionPlugin.Event214")]
        Event214 = 214,
        [Description("OrionPlugin.Event215")]
        Event215 = 215,
        [Description("OrionPlugin.Event216")]
        Event216 = 216,
        [Description("OrionPlugin.Event217")]
        Event217 = 217,
        [Description("OrionPlugin.Event218")]
        Event218 = 218,
        [Description("OrionPlugin.Event219")]
        Event219 = 219,
        [Description("OrionPlugin.Event222")]
        Event222 = 222,
        [Description("OrionPlugin.Event238")]
        Event238 = 238,
        [Description("OrionPlugin.Event239")]
        Event239 = 239,
        [Description("OrionPlugin.Event240")]
        Event240 = 240,
        [Description("OrionPlugin.Event241")]
        Event241 = 241,
        [Description("OrionPlugin.Event242")]
        Event242 = 242,
        [Description("OrionPlugin.Event250")]
        Event250 = 250, 
        [Description("OrionPlugin.Event251")]
        Event251 = 251,
        [Description("OrionPlugin.Event265")]
        Event265 = 265,
        [Description("OrionPlugin.Event270")]
        Event270 = 270,
        [Description("OrionPlugin.Event271")]
        Event271 = 271,
        [Description("OrionPlugin.Event272")]
        Event272 = 272,
        [Description("OrionPlugin.Event273")]
        Event273 = 273,
        [Description("OrionPlugin.Event274")]
        Event274 = 274,
        [Description("OrionPlugin.Event280")]
        Event280 = 280,
        [Description("OrionPlugin.Event281")]
        Event281 = 281,
        /// <summary>
        /// The four-digit values follow the same naming pattern. The whole set has gaps, so a range
        /// check such as value &gt;= 1 &amp;&amp; value &lt;= 1533 does not prove a value is
        /// defined; 4 passes that check but has no member.
        /// </summary>
        [Description("OrionPlugin.Event1035")]
        Event1035 = 1035,
        [Description("OrionPlugin.Event1133")]
        Event1133 = 1133,
        [Description("OrionPlugin.Event1136")]
        Event1136 = 1136,
        [Description("OrionPlugin.Event1204")]
        Event1204 = 1204,
        [Description("OrionPlugin.Event1205")]
        Event1205 = 1205,
        [Description("OrionPlugin.Event1531")]
        Event1531 = 1531,
        [Description("OrionPlugin.Event1532")]
        Event1532 = 1532,
        [Description("OrionPlugin.Event1533")]
        Event1533 = 1533,
        /// <summary>
        /// 1211 and 1212 are declared after 1533, but declaration order does not affect their
        /// values. Enum.GetValues returns members sorted by value, so these two come before 1531 in
        /// that array.
        /// </summary>
        [Description("OrionPlugin.Event1211")]
        Event1211 = 1211,
        [Description("OrionPlugin.Event1212")]
        Event1212 = 1212,


    }
}
