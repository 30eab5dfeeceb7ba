/*
 * Gives callers strongly typed access to a fixed set of translated texts: each static read-only
 * property, when read, asks the shared LocalizationManager instance to translate one dotted key.
 * Each key is the nested class path Plugins.Integration.Orion.EventTypeDescription, then a dot,
 * then the property's own name. Nothing is cached or stored in these classes, so every read calls
 * Translate again and returns whatever the manager gives for that key at that moment. The
 * properties do not depend on each other, and the order in which they are declared or read does
 * not matter.
 */
namespace Localization.Strings
{
    public static partial class Plugins
    {
        public static partial class Integration
        {
            public static partial class Orion
            {
                public static partial class EventTypeDescription
                {
                    /// <summary>
                    /// Each read calls LocalizationManager.Instance.Translate with a literal key,
                    /// and that key must match the entry name the manager looks up. For example,
                    /// the key here is "Plugins.Integration.Orion.EventTypeDescription.Event251":
                    /// the four enclosing class names joined by dots, then the property name. The
                    /// compiler never compares the key with the property name, so renaming one
                    /// without the other lets them drift apart silently.
                    /// </summary>
                    public static string Event251
                    {
                        get
                        {
                            // The manager instance is fetched inside the getter on every read, not
                            // held in a field. If LocalizationManager.Instance is null when the
                            // property is read, this line throws a NullReferenceException. A
                            // caller that keeps the returned string keeps the text from the moment
                            // it was read.
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event251");
                        }
                    }

                    /// <summary>
                    /// This property shares no state with its neighbours; its value depends only on
                    /// its own key and on the manager's current answer for that key.
                    /// </summary>
                    public static string Event252
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event252");
                        }
                    }

                    public static string Event253
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event253");
                        }
                    }

                    public static string Event254
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event254");
                        }
                    }

                    public static string Event255
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event255");
                        }
                    }

                    /// <summary>
                    /// The numbers in the property names are not contiguous; Event255 is followed
                    /// by Event265. No code here iterates over them or relies on a sequence, so a
                    /// new entry can go anywhere and needs only its own property and a matching
                    /// key.
                    /// </summary>
                    public static string Event265
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event265");
                        }
                    }

                    public static string Event270
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event270");
                        }
                    }

                    public static string Event271
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event271");
                        }
                    }

                    public static string Event272
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event272");
                        }
                    }

                    public static string Event273
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event273");
                        }
                    }

                    public static string Event274
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event274");
                        }
                    }

                    /// <summary>
                    /// The key suffix is the property name exactly, digits and letter case included
                    /// ("Event280"). A lookup that compares keys case-sensitively would miss a key
                    /// written as "event280".
                    /// </summary>
                    public static string Event280
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event280");
                        }
                    }

                    public static string Event281
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event281");
                        }
                    }

                    /// <summary>
                    /// Event301 begins a long run of consecutive numbers up to Event345, but each
                    /// one is still an independent getter with its own hard-coded key. Editing one
                    /// entry cannot change the text any other returns.
                    /// </summary>
                    public static string Event301
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event301");
                        }
                    }

                    public static string Event310
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event310");
                        }
                    }

                    public static string Event311
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event311");
                        }
                    }

                    public static string Event312
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event312");
                        }
                    }

                    public static string Event313
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event313");
                        }
                    }

                    public static string Event314
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event314");
                        }
                    }

                    public static string Event315
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event315");
                        }
                    }

                    public static string Event316
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event316");
                        }
                    }

                    public static string Event317
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event317");
                        }
                    }

                    public static string Event318
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event318");
                        }
                    }

                    public static string Event319
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event319");
                        }
                    }

                    /// <summary>
                    /// A copy-and-paste slip is possible in this block. For example, if this getter
                    /// passed the key ending in "Event319", Event320 would quietly return the same
                    /// text as Event319 and the compiler would not complain. Check that the key
                    /// suffix equals the property name whenever an entry is added or copied.
                    /// </summary>
                    public static string Event320
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event320");
                        }
                    }

                    public static string Event321
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event321");
                        }
                    }

                    public static string Event322
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event322");
                        }
                    }

                    public static string Event323
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event323");
                        }
                    }

                    public static string Event324
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event324");
                        }
                    }

                    public static string Event325
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event325");
                        }
                    }

                    public static string Event326
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event326");
                        }
                    }

                    public static string Event327
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event327");
                        }
                    }

                    public static string Event328
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event328");
                        }
                    }

                    public static string Event329
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event329");
                        }
                    }

                    /// <summary>
                    /// Reading the property twice makes two Translate calls. A caller that shows
                    /// this text in a loop can read it once and reuse the local string, as long as
                    /// a language change during the loop does not matter.
                    /// </summary>
                    public static string Event330
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event330");
                        }
                    }

                    public static string Event331
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event331");
                        }
                    }

                    public static string Event332
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event332");
                        }
                    }

                    public static string Event333
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event333");
                        }
                    }

                    public static string Event334
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event334");
                        }
                    }

                    public static string Event335
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event335");
                        }
                    }

                    public static string Event336
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event336");
                        }
                    }

                    public static string Event337
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event337");
                        }
                    }

                    public static string Event338
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event338");
                        }
                    }

                    public static string Event339
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event339");
                        }
                    }

                    public static string Event340
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event340");
                        }
                    }

                    public static string Event341
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event341");
                        }
                    }

                    public static string Event342
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event342");
                        }
                    }

                    public static string Event343
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event343");
                        }
                    }

                    public static string Event344
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event344");
                        }
                    }

                    public static string Event345
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event345");
                        }
                    }

                    /// <summary>
                    /// Event360, Event370, Event380 and Event390 are spaced ten apart in the names.
                    /// Nothing in this class treats that spacing specially; each is looked up by
                    /// its literal key like every other entry.
                    /// </summary>
                    public static string Event360
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event360");
                        }
                    }

                    public static string Event370
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event370");
                        }
                    }

                    public static string Event380
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event380");
                        }
                    }

                    public static string Event390
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event390");
                        }
                    }

                    public static string Event391
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event391");
                        }
                    }

                    public static string Event392
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event392");
                        }
                    }

                    public static string Event393
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event393");
                        }
                    }

                    public static string Event394
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event394");
                        }
                    }

                    public static string Event395
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event395");
                        }
                    }

                    /// <summary>
                    /// There is no Event396 between Event395 and Event397. Code elsewhere that
                    /// builds a key from a number cannot rely on a matching property existing here
                    /// for every value.
                    /// </summary>
                    public static string Event397
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event397");
                        }
                    }

                    public static string Event401
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event401");
                        }
                    }

                    public static string Event402
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event402");
                        }
                    }

                    public static string Event403
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event403");
                        }
                    }

                    public static string Event410
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event410");
                        }
                    }

                    public static string Event411
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event411");
                        }
                    }

                    public static string Event412
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event412");
                        }
                    }

                    public static string Event413
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event413");
                        }
                    }

                    /// <summary>
                    /// The properties are static members of a static class, so they are reached as
                    /// Plugins.Integration.Orion.EventTypeDescription.Event418 with no instance to
                    /// create. The key is resolved at the point of reading, not when the class is
                    /// first loaded.
                    /// </summary>
                    public static string Event418
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event418");
                        }
                    }

                    public static string Event419
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event419");
                        }
                    }

                    public static string Event420
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event420");
                        }
                    }

                    public static string Event421
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event421");
                        }
                    }

                    public static string Event425
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event425");
                        }
                    }

                    public static string Event426
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event426");
                        }
                    }

                    public static string Event427
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event427");
                        }
                    }

                    public static string Event428
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event428");
                        }
                    }

                    public static string Event430
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event430");
                        }
                    }

                    public static string Event431
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event431");
                        }
                    }

                    public static string Event435
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event435");
                        }
                    }

                    public static string Event438
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event438");
                        }
                    }

                    public static string Event439
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event439");
                        }
                    }

                    public static string Event440
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event440");
                        }
                    }

                    public static string Event441
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event441");
                        }
                    }

                    public static string Event442
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event442");
                        }
                    }

                    public static string Event443
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event443");
                        }
                    }

                    /// <summary>
                    /// The Event470 to Event474 block follows the same pattern. Only the final
                    /// segment of the key changes, and the four leading segments stay identical to
                    /// the enclosing class path.
                    /// </summary>
                    public static string Event470
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event470");
                        }
                    }

                    public static string Event471
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event471");
                        }
                    }

                    public static string Event472
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event472");
                        }
                    }

                    public static string Event473
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event473");
                        }
                    }

                    public static string Event474
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event474");
                        }
                    }

                    public static string Event515
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event515");
                        }
                    }

                    public static string Event516
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event516");
                        }
                    }

                    public static string Event517
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event517");
                        }
                    }

                    public static string Event518
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event518");
                        }
                    }

                    public static string Event525
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event525");
                        }
                    }

                    public static string Event527
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event527");
                        }
                    }

                    public static string Event528
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event528");
                        }
                    }

                    /// <summary>
                    /// Getters run on whatever thread reads them. Any thread safety depends on
                    /// LocalizationManager.Instance and Translate, because this code adds no
                    /// locking of its own.
                    /// </summary>
                    public static string Event550
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event550");
                        }
                    }

                    public static string Event551
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event551");
                        }
                    }

                    public static string Event552
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event552");
                        }
                    }

                    public static string Event600
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event600");
                        }
                    }

                    public static string Event601
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event601");
                        }
                    }

                    public static string Event602
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event602");
                        }
                    }

                    /// <summary>
                    /// After Event602 the names jump to Event997 and Event999. The larger number
                    /// has no effect on the lookup; it is only part of the key text passed to
                    /// Translate.
                    /// </summary>
                    public static string Event997
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event997");
                        }
                    }

                    public static string Event999
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event999");
                        }
                    }

                    /// <summary>
                    /// From here the names have four digits, so the key grows by one character; for
                    /// Event1034 it is "Plugins.Integration.Orion.EventTypeDescription.Event1034".
                    /// Key length plays no part in this code.
                    /// </summary>
                    public static string Event1034
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1034");
                        }
                    }

                    public static string Event1035
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1035");
                        }
                    }

                    public static string Event1036
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1036");
                        }
                    }

                    public static string Event1101
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1101");
                        }
                    }

                    public static string Event1102
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1102");
                        }
                    }

                    public static string Event1103
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1103");
                        }
                    }

                    public static string Event1104
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1104");
                        }
                    }

                    public static string Event1105
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1105");
                        }
                    }

                    public static string Event1115
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1115");
                        }
                    }

                    public static string Event1133
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1133");
                        }
                    }

                    public static string Event1136
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1136");
                        }
                    }

                    /// <summary>
                    /// Event1200 begins a dense block through Event1240 with several gaps (no
                    /// Event1210, Event1217 or Event1221 to Event1223). Adding one of those means
                    /// declaring a new getter and supplying its translation under the same key.
                    /// </summary>
                    public static string Event1200
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1200");
                        }
                    }

                    public static string Event1201
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1201");
                        }
                    }

                    public static string Event1202
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1202");
                        }
                    }

                    public static string Event1203
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1203");
                        }
                    }

                    public static string Event1204
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1204");
                        }
                    }

                    public static string Event1205
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1205");
                        }
                    }

                    public static string Event1206
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1206");
                        }
                    }

                    public static string Event1207
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1207");
                        }
                    }

                    public static string Event1208
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1208");
                        }
                    }

                    public static string Event1209
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1209");
                        }
                    }

                    /// <summary>
                    /// Like every entry here, this getter takes no arguments and returns the
                    /// translated string unchanged. Any formatting or substitution in the text is
                    /// left to the caller.
                    /// </summary>
                    public static string Event1211
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1211");
                        }
                    }

                    public static string Event1212
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1212");
                        }
                    }

                    public static string Event1213
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1213");
                        }
                    }

                    public static string Event1214
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1214");
                        }
                    }

                    public static string Event1215
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1215");
                        }
                    }

                    public static string Event1216
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1216");
                        }
                    }

                    public static string Event1218
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1218");
                        }
                    }

                    public static string Event1219
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1219");
                        }
                    }

                    public static string Event1220
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1220");
                        }
                    }

                    public static string Event1224
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1224");
                        }
                    }

                    public static string Event1225
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1225");
                        }
                    }

                    public static string Event1230
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1230");
                        }
                    }

                    public static string Event1231
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1231");
                        }
                    }

                    public static string Event1232
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1232");
                        }
                    }

                    public static string Event1233
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1233");
                        }
                    }

                    public static string Event1234
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1234");
                        }
                    }

                    public static string Event1235
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1235");
                        }
                    }

                    public static string Event1240
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1240");
                        }
                    }

                    public static string Event1270
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1270");
                        }
                    }

                    public static string Event1271
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1271");
                        }
                    }

                    public static string Event1272
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1272");
                        }
                    }

                    public static string Event1273
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1273");
                        }
                    }

                    public static string Event1274
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1274");
                        }
                    }

                    public static string Event1280
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1280");
                        }
                    }

                    public static string Event1281
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1281");
                        }
                    }

                    /// <summary>
                    /// There is no Event1303 between Event1302 and Event1304, so a caller expecting
                    /// one gets a compile error rather than a runtime lookup failure. That
                    /// compile-time check is what typed properties offer over passing raw key
                    /// strings.
                    /// </summary>
                    public static string Event1301
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1301");
                        }
                    }

                    public static string Event1302
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1302");
                        }
                    }

                    public static string Event1304
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1304");
                        }
                    }

                    public static string Event1305
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1305");
                        }
                    }

                    public static string Event1310
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1310");
                        }
                    }

                    public static string Event1311
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1311");
                        }
                    }

                    public static string Event1400
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1400");
                        }
                    }

                    public static string Event1401
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1401");
                        }
                    }

                    public static string Event1402
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1402");
                        }
                    }

                    public static string Event1403
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1403");
                        }
                    }

                    public static string Event1450
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1450");
                        }
                    }

                    public static string Event1451
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1451");
                        }
                    }

                    public static string Event1452
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1452");
                        }
                    }

                    public static string Event1453
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1453");
                        }
                    }

                    public static string Event1454
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1454");
                        }
                    }

                    /// <summary>
                    /// Event1480 stands alone between the Event1450 to Event1454 block and
                    /// Event1531. Its getter is identical in form to the rest, so moving it within
                    /// the class changes nothing at runtime.
                    /// </summary>
                    public static string Event1480
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1480");
                        }
                    }

                    public static string Event1531
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1531");
                        }
                    }

                    public static string Event1532
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1532");
                        }
                    }

                    public static string Event1533
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1533");
                        }
                    }

                    public static string Event1541
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1541");
                        }
                    }

                    public static string Event1542
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1542");
                        }
                    }

                    public static string Event1543
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1543");
                        }
                    }

                    public static string Event1544
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1544");
                        }
                    }

                    public static string Event1581
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1581");
                        }
                    }

                    public static string Event1582
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1582");
                        }
                    }

                    public static string Event1583
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1583");
                        }
                    }

                    public static string Event1584
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1584");
                        }
                    }

                    public static string Event1585
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1585");
                        }
                    }

                    /// <summary>
                    /// Event1602, Event1604 and Event1605 skip Event1603. The missing number leaves
                    /// no placeholder and no fallback; only the declared properties can be read.
                    /// </summary>
                    public static string Event1602
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1602");
                        }
                    }

                    public static string Event1604
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1604");
                        }
                    }

                    public static string Event1605
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1605");
                        }
                    }

                    public static string Event1650
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1650");
                        }
                    }

                    public static string Event1651
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1651");
                        }
                    }

                    public static string Event1652
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1652");
                        }
                    }

                    public static string Event1653
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1653");
                        }
                    }

                    /// <summary>
                    /// Event1700 is the last property declared in this class. A new entry added
                    /// after it follows the same rule: the key string ends in exactly the new
                    /// property's name, and its translation is stored under that full dotted key.
                    /// </summary>
                    public static string Event1700
                    {
                        get
                        {
                            return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1700");
                        }
                    }
                }
            }
        }
    }
}
