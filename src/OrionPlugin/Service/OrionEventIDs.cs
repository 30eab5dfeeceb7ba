/*
 * Gives names to a fixed set of numeric event codes and tags each one with a DescriptionAttribute
 * whose text is a dotted key ending in that same code. Every member has an explicit value, and the
 * values rise through the list with many holes between them. An int that arrives from elsewhere
 * can therefore be cast to this type without being one of the listed codes, so Enum.IsDefined is
 * the check that separates named codes from the rest. The key text is not part of the value
 * itself: it lives on the enum field and has to be read by reflection, and only named values have
 * such a field.
 */
namespace OrionPlugin.Service
{
    using System.ComponentModel;

    /// <summary>
    /// The underlying type is int by default, and the largest value here (8201) fits easily. The
    /// enum has no FlagsAttribute and no member for 0, so default(OrionEventIDs) and any field left
    /// unset hold an unnamed value whose ToString() is "0" and which has no Description to read.
    /// </summary>
    public enum OrionEventIDs
    {
        /// <summary>
        /// Each key is the fixed prefix "Plugins.Integration.Orion.EventTypeDescription.Event"
        /// followed by the member's own number. Nothing in the compiler checks this pairing, so a
        /// copied line whose key suffix, member name and value disagree compiles without complaint
        /// and silently attaches the wrong key.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1")]
        Event1 = 1,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event2")]
        Event2 = 2,
        /// <summary>
        /// The values are plain counts, not bit flags, so combining members with | gives misleading
        /// results: Event1 | Event2 evaluates to 3, which is Event3, and Event4 | Event1 evaluates
        /// to 5, which is Event5.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3")]
        Event3 = 3,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event4")]
        Event4 = 4,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5")]
        Event5 = 5,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event6")]
        Event6 = 6,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event7")]
        Event7 = 7,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event8")]
        Event8 = 8,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event9")]
        Event9 = 9,
        /// <summary>
        /// Codes 1 through 10 form an unbroken run. A numeric range check of 1 to 10 matches
        /// exactly these ten names, but no wider range in this enum is unbroken.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event10")]
        Event10 = 10,
        /// <summary>
        /// The values 11, 12 and 13 have no member. For example, Event10 + 1 compiles and gives
        /// (OrionEventIDs)11, whose ToString() is "11" and for which Enum.IsDefined returns false.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event14")]
        Event14 = 14,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event15")]
        Event15 = 15,
        /// <summary>
        /// The value 16 has no member. Enum.Parse(typeof(OrionEventIDs), "16") still succeeds and
        /// returns that unnamed value, while Enum.Parse with the text "Event16" throws
        /// ArgumentException because no such name exists.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event17")]
        Event17 = 17,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event18")]
        Event18 = 18,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event19")]
        Event19 = 19,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event20")]
        Event20 = 20,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event21")]
        Event21 = 21,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event22")]
        Event22 = 22,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event23")]
        Event23 = 23,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event24")]
        Event24 = 24,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event25")]
        Event25 = 25,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event26")]
        Event26 = 26,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event27")]
        Event27 = 27,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event28")]
        Event28 = 28,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event29")]
        Event29 = 29,
        /// <summary>
        /// From 19 through 42 the codes run without a break. A switch over this range still needs a
        /// default branch, because the type itself does not stop a caller from passing a value
        /// outside the list.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event30")]
        Event30 = 30,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event31")]
        Event31 = 31,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event32")]
        Event32 = 32,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event33")]
        Event33 = 33,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event34")]
        Event34 = 34,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event35")]
        Event35 = 35,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event36")]
        Event36 = 36,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event37")]
        Event37 = 37,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event38")]
        Event38 = 38,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event39")]
        Event39 = 39,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event40")]
        Event40 = 40,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event41")]
        Event41 = 41,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event42")]
        Event42 = 42,
        /// <summary>
        /// The value 43 is skipped. Enum.TryParse with the text "Event43" returns false, so lookup
        /// by name fails for any code that is not listed here.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event44")]
        Event44 = 44,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event45")]
        Event45 = 45,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event46")]
        Event46 = 46,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event47")]
        Event47 = 47,
        /// <summary>
        /// Nothing is defined for 48 through 57; the next member after Event47 is Event58.
        /// Enum.GetValues returns the named values in ascending order, so its output steps straight
        /// from 47 to 58.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event58")]
        Event58 = 58,
        /// <summary>
        /// Neither 59 nor 66 is named, nor anything between them. Casting any of those numbers
        /// compiles and does not throw, but calling
        /// typeof(OrionEventIDs).GetField(value.ToString()) on the result returns null, so there is
        /// no Description to read.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event67")]
        Event67 = 67,
        /// <summary>
        /// The value 68 is unnamed, so 69 follows 67 directly.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event69")]
        Event69 = 69,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event70")]
        Event70 = 70,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event71")]
        Event71 = 71,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event72")]
        Event72 = 72,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event73")]
        Event73 = 73,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event74")]
        Event74 = 74,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event75")]
        Event75 = 75,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event76")]
        Event76 = 76,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event77")]
        Event77 = 77,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event78")]
        Event78 = 78,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event79")]
        Event79 = 79,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event80")]
        Event80 = 80,
        /// <summary>
        /// The value 81 is unnamed. Because members are listed in ascending order, inserting a new
        /// code means placing it between its neighbours by value; the compiler accepts any order,
        /// but the explicit numbers, not the position, decide each value.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event82")]
        Event82 = 82,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event83")]
        Event83 = 83,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event84")]
        Event84 = 84,
        /// <summary>
        /// Codes 85 through 89 have no member.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event90")]
        Event90 = 90,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event91")]
        Event91 = 91,
        /// <summary>
        /// Codes 92 and 93 have no member.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event94")]
        Event94 = 94,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event95")]
        Event95 = 95,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event96")]
        Event96 = 96,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event97")]
        Event97 = 97,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event98")]
        Event98 = 98,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event99")]
        Event99 = 99,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event100")]
        Event100 = 100,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event101")]
        Event101 = 101,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event102")]
        Event102 = 102,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event103")]
        Event103 = 103,
        /// <summary>
        /// Codes 104 through 108 have no member.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event109")]
        Event109 = 109,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event110")]
        Event110 = 110,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event111")]
        Event111 = 111,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event112")]
        Event112 = 112,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event113")]
        Event113 = 113,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event114")]
        Event114 = 114,
        /// <summary>
        /// Codes 115 and 116 are absent, as are 120 (next line group), 124, 125 and 129 further on;
        /// each such number cast to this type is an unnamed value.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event117")]
        Event117 = 117,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event118")]
        Event118 = 118,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event119")]
        Event119 = 119,
        /// <summary>
        /// The value 120 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event121")]
        Event121 = 121,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event122")]
        Event122 = 122,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event123")]
        Event123 = 123,
        /// <summary>
        /// Codes 124 and 125 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event126")]
        Event126 = 126,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event127")]
        Event127 = 127,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event128")]
        Event128 = 128,
        /// <summary>
        /// The value 129 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event130")]
        Event130 = 130,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event131")]
        Event131 = 131,
        /// <summary>
        /// Codes 132 through 134 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event135")]
        Event135 = 135,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event136")]
        Event136 = 136,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event137")]
        Event137 = 137,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event138")]
        Event138 = 138,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event139")]
        Event139 = 139,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event140")]
        Event140 = 140,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event141")]
        Event141 = 141,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event142")]
        Event142 = 142,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event143")]
        Event143 = 143,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event144")]
        Event144 = 144,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event145")]
        Event145 = 145,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event146")]
        Event146 = 146,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event147")]
        Event147 = 147,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event148")]
        Event148 = 148,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event149")]
        Event149 = 149,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event150")]
        Event150 = 150,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event151")]
        Event151 = 151,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event152")]
        Event152 = 152,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event153")]
        Event153 = 153,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event154")]
        Event154 = 154,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event155")]
        Event155 = 155,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event156")]
        Event156 = 156,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event157")]
        Event157 = 157,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event158")]
        Event158 = 158,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event159")]
        Event159 = 159,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event160")]
        Event160 = 160,
        /// <summary>
        /// From 135 through 161 every code is named, which makes this the longest unbroken run so
        /// far.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event161")]
        Event161 = 161,
        /// <summary>
        /// Codes 162 through 164 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event165")]
        Event165 = 165,
        /// <summary>
        /// Codes 166 through 171 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event172")]
        Event172 = 172,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event173")]
        Event173 = 173,
        /// <summary>
        /// Codes 174 through 186 are unnamed, so Event187 follows Event173 directly.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event187")]
        Event187 = 187,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event188")]
        Event188 = 188,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event189")]
        Event189 = 189,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event190")]
        Event190 = 190,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event191")]
        Event191 = 191,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event192")]
        Event192 = 192,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event193")]
        Event193 = 193,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event194")]
        Event194 = 194,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event195")]
        Event195 = 195,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event196")]
        Event196 = 196,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event197")]
        Event197 = 197,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event198")]
        Event198 = 198,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event199")]
        Event199 = 199,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event200")]
        Event200 = 200,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event201")]
        Event201 = 201,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event202")]
        Event202 = 202,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event203")]
        Event203 = 203,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event204")]
        Event204 = 204,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event205")]
        Event205 = 205,
        /// <summary>
        /// Codes 187 through 206 form an unbroken run.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event206")]
        Event206 = 206,
        /// <summary>
        /// Codes 207 through 210 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event211")]
        Event211 = 211,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event212")]
        Event212 = 212,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event213")]
        Event213 = 213,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event214")]
        Event214 = 214,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event215")]
        Event215 = 215,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event216")]
        Event216 = 216,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event217")]
        Event217 = 217,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event218")]
        Event218 = 218,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event219")]
        Event219 = 219,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event220")]
        Event220 = 220,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event221")]
        Event221 = 221,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event222")]
        Event222 = 222,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event223")]
        Event223 = 223,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event224")]
        Event224 = 224,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event225")]
        Event225 = 225,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event226")]
        Event226 = 226,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event227")]
        Event227 = 227,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event228")]
        Event228 = 228,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event229")]
        Event229 = 229,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event230")]
        Event230 = 230,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event231")]
        Event231 = 231,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event232")]
        Event232 = 232,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event233")]
        Event233 = 233,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event234")]
        Event234 = 234,
        /// <summary>
        /// Codes 235 and 236 are unnamed; the codes from 211 to 234 before them are all named.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event237")]
        Event237 = 237,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event238")]
        Event238 = 238,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event239")]
        Event239 = 239,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event240")]
        Event240 = 240,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event241")]
        Event241 = 241,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event242")]
        Event242 = 242,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event243")]
        Event243 = 243,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event244")]
        Event244 = 244,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event245")]
        Event245 = 245,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event246")]
        Event246 = 246,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event247")]
        Event247 = 247,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event248")]
        Event248 = 248,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event249")]
        Event249 = 249,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event250")]
        Event250 = 250,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event251")]
        Event251 = 251,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event252")]
        Event252 = 252,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event253")]
        Event253 = 253,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event254")]
        Event254 = 254,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event255")]
        Event255 = 255,
        /// <summary>
        /// Codes 256 through 264 are unnamed. Event255 is the last member whose value fits in a
        /// byte, which matters only if values are ever narrowed: (byte)Event265 would wrap to 9 and
        /// land on Event9.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event265")]
        Event265 = 265,
        /// <summary>
        /// Codes 266 through 269 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event270")]
        Event270 = 270,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event271")]
        Event271 = 271,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event272")]
        Event272 = 272,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event273")]
        Event273 = 273,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event274")]
        Event274 = 274,
        /// <summary>
        /// Codes 275 through 279 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event280")]
        Event280 = 280,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event281")]
        Event281 = 281,
        /// <summary>
        /// Codes 282 through 300 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event301")]
        Event301 = 301,
        /// <summary>
        /// Codes 302 through 309 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event310")]
        Event310 = 310,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event311")]
        Event311 = 311,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event312")]
        Event312 = 312,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event313")]
        Event313 = 313,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event314")]
        Event314 = 314,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event315")]
        Event315 = 315,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event316")]
        Event316 = 316,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event317")]
        Event317 = 317,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event318")]
        Event318 = 318,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event319")]
        Event319 = 319,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event320")]
        Event320 = 320,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event321")]
        Event321 = 321,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event322")]
        Event322 = 322,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event323")]
        Event323 = 323,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event324")]
        Event324 = 324,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event325")]
        Event325 = 325,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event326")]
        Event326 = 326,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event327")]
        Event327 = 327,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event328")]
        Event328 = 328,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event329")]
        Event329 = 329,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event330")]
        Event330 = 330,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event331")]
        Event331 = 331,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event332")]
        Event332 = 332,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event333")]
        Event333 = 333,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event334")]
        Event334 = 334,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event335")]
        Event335 = 335,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event336")]
        Event336 = 336,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event337")]
        Event337 = 337,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event338")]
        Event338 = 338,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event339")]
        Event339 = 339,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event340")]
        Event340 = 340,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event341")]
        Event341 = 341,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event342")]
        Event342 = 342,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event343")]
        Event343 = 343,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event344")]
        Event344 = 344,
        /// <summary>
        /// Codes 310 through 345 form an unbroken run.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event345")]
        Event345 = 345,
        /// <summary>
        /// Codes 346 through 359 are unnamed. From here the next three members step by ten, 360,
        /// 370 and 380, and every number in between is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event360")]
        Event360 = 360,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event370")]
        Event370 = 370,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event380")]
        Event380 = 380,
        /// <summary>
        /// The codes 381 to 389 are unnamed, and 390 to 395 form a short unbroken run.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event390")]
        Event390 = 390,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event391")]
        Event391 = 391,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event392")]
        Event392 = 392,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event393")]
        Event393 = 393,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event394")]
        Event394 = 394,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event395")]
        Event395 = 395,
        /// <summary>
        /// The value 396 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event397")]
        Event397 = 397,
        /// <summary>
        /// Codes 398, 399 and 400 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event401")]
        Event401 = 401,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event402")]
        Event402 = 402,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event403")]
        Event403 = 403,
        /// <summary>
        /// Codes 404 through 409 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event410")]
        Event410 = 410,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event411")]
        Event411 = 411,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event412")]
        Event412 = 412,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event413")]
        Event413 = 413,
        /// <summary>
        /// Codes 414 through 417 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event418")]
        Event418 = 418,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event419")]
        Event419 = 419,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event420")]
        Event420 = 420,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event421")]
        Event421 = 421,
        /// <summary>
        /// Codes 422 through 424 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event425")]
        Event425 = 425,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event426")]
        Event426 = 426,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event427")]
        Event427 = 427,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event428")]
        Event428 = 428,
        /// <summary>
        /// The value 429 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event430")]
        Event430 = 430,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event431")]
        Event431 = 431,
        /// <summary>
        /// Codes 432 through 434 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event435")]
        Event435 = 435,
        /// <summary>
        /// Codes 436 and 437 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event438")]
        Event438 = 438,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event439")]
        Event439 = 439,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event440")]
        Event440 = 440,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event441")]
        Event441 = 441,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event442")]
        Event442 = 442,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event443")]
        Event443 = 443,
        /// <summary>
        /// Codes 444 through 469 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event470")]
        Event470 = 470,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event471")]
        Event471 = 471,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event472")]
        Event472 = 472,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event473")]
        Event473 = 473,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event474")]
        Event474 = 474,
        /// <summary>
        /// Codes 475 through 514 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event515")]
        Event515 = 515,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event516")]
        Event516 = 516,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event517")]
        Event517 = 517,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event518")]
        Event518 = 518,
        /// <summary>
        /// Codes 519 through 524 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event525")]
        Event525 = 525,
        /// <summary>
        /// The value 526 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event527")]
        Event527 = 527,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event528")]
        Event528 = 528,
        /// <summary>
        /// Codes 529 through 549 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event550")]
        Event550 = 550,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event551")]
        Event551 = 551,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event552")]
        Event552 = 552,
        /// <summary>
        /// Codes 553 through 599 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event600")]
        Event600 = 600,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event601")]
        Event601 = 601,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event602")]
        Event602 = 602,
        /// <summary>
        /// Codes 603 through 996 are unnamed, the widest hole so far; the next two members are 997
        /// and 999.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event997")]
        Event997 = 997,
        /// <summary>
        /// The value 998 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event999")]
        Event999 = 999,
        /// <summary>
        /// Codes 1000 through 1033 are unnamed. Comparisons between members follow their numbers,
        /// so Event999 &lt; Event1034 is true even though both names start with the same digits and
        /// would sort the other way as text.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1034")]
        Event1034 = 1034,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1035")]
        Event1035 = 1035,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1036")]
        Event1036 = 1036,
        /// <summary>
        /// Codes 1037 through 1100 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1101")]
        Event1101 = 1101,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1102")]
        Event1102 = 1102,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1103")]
        Event1103 = 1103,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1104")]
        Event1104 = 1104,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1105")]
        Event1105 = 1105,
        /// <summary>
        /// Codes 1106 through 1114 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1115")]
        Event1115 = 1115,
        /// <summary>
        /// Codes 1116 through 1132 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1133")]
        Event1133 = 1133,
        /// <summary>
        /// Codes 1134 and 1135 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1136")]
        Event1136 = 1136,
        /// <summary>
        /// Codes 1137 through 1199 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1200")]
        Event1200 = 1200,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1201")]
        Event1201 = 1201,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1202")]
        Event1202 = 1202,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1203")]
        Event1203 = 1203,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1204")]
        Event1204 = 1204,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1205")]
        Event1205 = 1205,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1206")]
        Event1206 = 1206,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1207")]
        Event1207 = 1207,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1208")]
        Event1208 = 1208,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1209")]
        Event1209 = 1209,
        /// <summary>
        /// The value 1210 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1211")]
        Event1211 = 1211,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1212")]
        Event1212 = 1212,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1213")]
        Event1213 = 1213,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1214")]
        Event1214 = 1214,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1215")]
        Event1215 = 1215,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1216")]
        Event1216 = 1216,
        /// <summary>
        /// The value 1217 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1218")]
        Event1218 = 1218,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1219")]
        Event1219 = 1219,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1220")]
        Event1220 = 1220,
        /// <summary>
        /// Codes 1221 through 1223 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1224")]
        Event1224 = 1224,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1225")]
        Event1225 = 1225,
        /// <summary>
        /// Codes 1226 through 1229 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1230")]
        Event1230 = 1230,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1231")]
        Event1231 = 1231,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1232")]
        Event1232 = 1232,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1233")]
        Event1233 = 1233,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1234")]
        Event1234 = 1234,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1235")]
        Event1235 = 1235,
        /// <summary>
        /// Codes 1236 through 1239 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1240")]
        Event1240 = 1240,
        /// <summary>
        /// Codes 1241 through 1269 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1270")]
        Event1270 = 1270,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1271")]
        Event1271 = 1271,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1272")]
        Event1272 = 1272,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1273")]
        Event1273 = 1273,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1274")]
        Event1274 = 1274,
        /// <summary>
        /// Codes 1275 through 1279 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1280")]
        Event1280 = 1280,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1281")]
        Event1281 = 1281,
        /// <summary>
        /// Codes 1282 through 1300 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1301")]
        Event1301 = 1301,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1302")]
        Event1302 = 1302,
        /// <summary>
        /// The value 1303 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1304")]
        Event1304 = 1304,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1305")]
        Event1305 = 1305,
        /// <summary>
        /// Codes 1306 through 1309 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1310")]
        Event1310 = 1310,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1311")]
        Event1311 = 1311,
        /// <summary>
        /// Codes 1312 through 1399 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1400")]
        Event1400 = 1400,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1401")]
        Event1401 = 1401,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1402")]
        Event1402 = 1402,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1403")]
        Event1403 = 1403,
        /// <summary>
        /// Codes 1404 through 1449 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1450")]
        Event1450 = 1450,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1451")]
        Event1451 = 1451,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1452")]
        Event1452 = 1452,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1453")]
        Event1453 = 1453,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1454")]
        Event1454 = 1454,
        /// <summary>
        /// Codes 1455 through 1479 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1480")]
        Event1480 = 1480,
        /// <summary>
        /// Codes 1481 through 1530 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1531")]
        Event1531 = 1531,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1532")]
        Event1532 = 1532,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1533")]
        Event1533 = 1533,
        /// <summary>
        /// Codes 1534 through 1540 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1541")]
        Event1541 = 1541,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1542")]
        Event1542 = 1542,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1543")]
        Event1543 = 1543,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1544")]
        Event1544 = 1544,
        /// <summary>
        /// Codes 1545 through 1580 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1581")]
        Event1581 = 1581,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1582")]
        Event1582 = 1582,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1583")]
        Event1583 = 1583,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1584")]
        Event1584 = 1584,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1585")]
        Event1585 = 1585,
        /// <summary>
        /// Codes 1586 through 1601 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1602")]
        Event1602 = 1602,
        /// <summary>
        /// The value 1603 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1604")]
        Event1604 = 1604,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1605")]
        Event1605 = 1605,
        /// <summary>
        /// Codes 1606 through 1649 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1650")]
        Event1650 = 1650,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1651")]
        Event1651 = 1651,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1652")]
        Event1652 = 1652,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1653")]
        Event1653 = 1653,
        /// <summary>
        /// Codes 1654 through 1699 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1700")]
        Event1700 = 1700,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1701")]
        Event1701 = 1701,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1702")]
        Event1702 = 1702,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1703")]
        Event1703 = 1703,
        /// <summary>
        /// Codes 1704 through 1749 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1750")]
        Event1750 = 1750,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event1751")]
        Event1751 = 1751,
        /// <summary>
        /// Codes 1752 through 2999 are unnamed, so no member has a value in the 2000s.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3000")]
        Event3000 = 3000,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3001")]
        Event3001 = 3001,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3002")]
        Event3002 = 3002,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3003")]
        Event3003 = 3003,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3004")]
        Event3004 = 3004,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3005")]
        Event3005 = 3005,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3006")]
        Event3006 = 3006,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3007")]
        Event3007 = 3007,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3008")]
        Event3008 = 3008,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3009")]
        Event3009 = 3009,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3010")]
        Event3010 = 3010,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3011")]
        Event3011 = 3011,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3012")]
        Event3012 = 3012,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3013")]
        Event3013 = 3013,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3014")]
        Event3014 = 3014,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3015")]
        Event3015 = 3015,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3016")]
        Event3016 = 3016,
        /// <summary>
        /// Codes 3000 through 3016 form an unbroken run, followed by a hole from 3017 through 3038.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3039")]
        Event3039 = 3039,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3040")]
        Event3040 = 3040,
        /// <summary>
        /// Codes 3041 through 3049 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3050")]
        Event3050 = 3050,
        /// <summary>
        /// The value 3051 is unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event3052")]
        Event3052 = 3052,
        /// <summary>
        /// Codes 3053 through 3999 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event4000")]
        Event4000 = 4000,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event4001")]
        Event4001 = 4001,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event4002")]
        Event4002 = 4002,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event4003")]
        Event4003 = 4003,
        /// <summary>
        /// Codes 4004 through 4999 are unnamed.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5000")]
        Event5000 = 5000,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5001")]
        Event5001 = 5001,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5002")]
        Event5002 = 5002,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5003")]
        Event5003 = 5003,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event5004")]
        Event5004 = 5004,
        /// <summary>
        /// Codes 5005 through 8198 are unnamed, the widest hole in the list.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event8199")]
        Event8199 = 8199,
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event8200")]
        Event8200 = 8200,
        /// <summary>
        /// This is the highest value, and it has no trailing comma. A member added after it needs a
        /// comma on this line first, or the enum will not compile.
        /// </summary>
        [Description("Plugins.Integration.Orion.EventTypeDescription.Event8201")]
        Event8201 = 8201
    }
}
