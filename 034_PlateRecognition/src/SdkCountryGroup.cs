/*
 * Fixed catalogue of SDK country groups, each made of an id, a display name and a list of country
 * codes, used to decide whether a Calvara feature belongs to a group. IsMatch accepts every
 * feature for a group holding "*". Otherwise it takes the first app entry of a feature that has a
 * templates app and compares that entry's plugin key with each code, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

internal class SdkCountryGroup
{
    /// <summary>
    /// Only the first group holds "*"; the others list codes separated by single spaces. Some codes
    /// repeat within a group, which does not change matching.
    /// </summary>
    public static readonly List<SdkCountryGroup> All = new List<SdkCountryGroup>
    {
        new SdkCountryGroup("3998", "SDK 2.5 World(all countries)",
            "*"),
        new SdkCountryGroup("8002", "SDK 2.5 Europe (all)",
            "os pmr ab by bg hu md pl ro ru sk ua cz ge tr at al ad be va gb de gr dk ie is es it lv lt li lu mk mt md mc nl no sm rs si fi fr hr me ch se ee rk"),
        new SdkCountryGroup("8003", "SDK 2.5 Europe (east)",
            "os pmr ab by bg hu md pl ro ru sk ua cz ge tr"),
        new SdkCountryGroup("8004", "SDK 2.5 Asia (all)",
            "tr af az am bh ge il jo iq ir ye qa cy kw lb ae om sa sy eg kz tj uz ir ru mn kg tm af bd bt in mv np pk lk vn kh la mm th my bn tl id sg ph tw cn tw jp kp kr mn"),
        new SdkCountryGroup("8005", "SDK 2.5 Asia (central)",
            "kz tj uz ir ru mn kg tm"),
        new SdkCountryGroup("8006", "SDK 2.5 Asia (arabic)",
            "tr af az am bh ge il jo iq ir ye qa cy kw lb ae om sa sy eg"),
        new SdkCountryGroup("8007", "SDK 2.5 Asia (India)",
            "af bd bt in mv np pk lk"),
        new SdkCountryGroup("8008", "SDK 2.5 Asia (Indo-China)",
            "vn kh la mm th my bn tl id sg ph tw"),
        new SdkCountryGroup("8009", "SDK 2.5 Asia (China)",
            "cn tw jp kp kr mn"),
        new SdkCountryGroup("8010", "SDK 2.5 Africa (north)",
            "dz eg eh ly ma sd tn ss"),
        new SdkCountryGroup("8011", "SDK 2.5 Africa (all) ",
            "dz eg eh ly ma sd tn ss ao bj bw bf bi ga gm gh gn gw dj zm eh zw cv cm ke km cg cd ci ls lr mu mr mg mw ml mz na ne ng rw st sz sc sn so sd sl tz tg ug cf td gq er et za ss"),
        new SdkCountryGroup("8012", "SDK 2.5 America (north)",
            "us ca cr"),
        new SdkCountryGroup("8013", "SDK 2.5 America (latin)",
            "ag bs bb bz ht gt hn gd dm do cu mx ni pa sv vc kn lc tt jm ar bo br ve gy co py pe sr uy cl ec"),
        new SdkCountryGroup("8014", "SDK 2.5 Australia Oceania",
            "au vu ki mh fm nr nz pw pg ws sb to tv fj"),
        new SdkCountryGroup("8015", "SDK 2.5 CIS",
            "os pmr ab az am by ge kz kg lv lt md ru tj tm uz ua ee mn")
    };

    private readonly string _id;

    private readonly string _name;

    private readonly List<string> _countries;
    /// <summary>
    /// Id is the only public data; the name and codes are read only inside the class.
    /// </summary>
    public string Id
    {
        get { return _id; }
    }

    private string Name { get { return _name; } }

    private List<string> Countries { get { return _countries; } }

    private bool IncludesAllCountries { get { return Countries.Contains("*"); } }

    private SdkCountryGroup(string id, string name, string countries)
    {
        _id = id;
        _name = name;
        // Split on a single space; the lists use no other separator, so each entry is either a
        // code or "*".
        _countries = countries.Split(' ').ToList();
    }

    public bool IsMatch(CalvaraXmlFeature i)
    {
        return IncludesAllCountries || ContainsFeatureCountry(i);
    }

    private bool ContainsFeatureCountry(CalvaraXmlFeature i)
    {
        CountryMatchContext j = new CountryMatchContext();

        // A feature without a templates app never matches a group that lacks "*".
        if (!FeatureExtensions.HasTemplatesApp(i)) return false;
        // Only the first app entry is compared; any others are ignored.
        j.AppFeature = i.AppFeatures.FirstOrDefault();

        if (j.AppFeature == null) return false;

        return Countries.Any(j.MatchesCountry);
    }

    /// <summary>
    /// Holds the app entry so that MatchesCountry can be passed to Any as a method group.
    /// </summary>
    private sealed class CountryMatchContext
    {
       public CalvaraXmlFeatureApp AppFeature;

       public bool MatchesCountry(string i)
       {
           // Uses current-culture, case-insensitive equality, so "RU" matches "ru".
           return i.Equals(FeatureAppExtensions.GetPluginKey(AppFeature), StringComparison.CurrentCultureIgnoreCase);
       }
    }
}
