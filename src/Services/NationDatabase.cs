/*
 * Turns numeric nation ids into display text: a nation name, a continent and a capital city. Each
 * comes from a static lookup table, with a fallback for ids the table lacks. Names come from the
 * public frozen table, which callers may also enumerate. Continents come from a small explicit
 * table first and then from fixed id ranges, and capitals come only from their own table. All
 * three tables are built during type initialization and nothing here writes to them afterward, so
 * the lookups share no changing state and need no call order.
 */
using System.Collections.Frozen;
using System.Collections.Generic;

namespace FM26Studio.Services;

/// <summary>
/// Static only, with no instance to create; the three tables are initialized by the runtime before
/// any method can read them.
/// </summary>
public static class NationDatabase
{
    /// <summary>
    /// A table hit returns the stored name. Otherwise a nonzero id becomes a placeholder carrying
    /// the number, and zero becomes a dash. For example, 771 gives "Germany", 999 gives "Nation
    /// #999" and 0 gives "-".
    /// </summary>
    public static string GetName(uint id) => Nations.TryGetValue(id, out var name) ? name : (id > 0 ? $"Nation #{id}" : "-");
    /// <summary>
    /// The explicit table is checked first, then six disjoint id ranges, so the order of the range
    /// tests does not change the result. Any id matching neither falls through to "Europe", and
    /// that includes 0 and ids above every range. For example, 1658 is absent from the table but
    /// lies in 1640–1660, so it gives "South America". Likewise 38 is absent from the table, lies
    /// in 5–105 and gives "Africa". A new nation outside these ranges needs a table entry or a new
    /// range test, or it will report Europe.
    /// </summary>
    public static string GetContinent(uint id) => Continents.TryGetValue(id, out var cont) ? cont : (id is >= 750 and <= 850 ? "Europe" : id is >= 1640 and <= 1660 ? "South America" : id is >= 5 and <= 105 ? "Africa" : id is >= 106 and <= 200 ? "Asia" : id is >= 350 and <= 450 ? "North America" : id is >= 1435 and <= 1444 ? "Oceania" : "Europe");
    /// <summary>
    /// Only ids listed in Capitals get a city, and every other id returns "-". For example, 1658
    /// has a name in Nations but no capital entry, so it gives "-".
    /// </summary>
    public static string GetCapital(uint id) => Capitals.TryGetValue(id, out var cap) ? cap : "-";

    /// <summary>
    /// The literal is first built as an ordinary Dictionary and then frozen into a read-optimized,
    /// immutable copy. A duplicate key here would make Add throw while the type is being
    /// initialized, which breaks every member of the class. Distinct ids may share a name, as the
    /// two South Vietnam entries do. Ids are neither contiguous nor grouped by region only: 119
    /// appears among Europe, and several large ids fall outside every range that GetContinent
    /// checks.
    /// </summary>
    public static readonly FrozenDictionary<uint, string> Nations = new Dictionary<uint, string> {
        {5, "Algeria"}, {6, "Angola"}, {7, "Benin"}, {8, "Botswana"}, {9, "Burkina Faso"}, {10, "Burundi"}, {11, "Cameroon"}, {12, "Cape Verde Islands"},
        {13, "Central African Republic"}, {14, "Chad"}, {15, "Djibouti"}, {16, "Egypt"}, {17, "Equatorial Guinea"}, {18, "Ethiopia"}, {19, "Gabon"},
        {20, "The Gambia"}, {21, "Ghana"}, {22, "Guinea"}, {23, "Guinea-Bissau"}, {24, "Ivory Coast"}, {25, "Kenya"}, {26, "Lesotho"}, {27, "Liberia"},
        {28, "Libya"}, {29, "Madagascar"}, {30, "Malawi"}, {31, "Mali"}, {32, "Mauritania"}, {33, "Mauritius"}, {34, "Morocco"}, {35, "Mozambique"},
        {36, "Namibia"}, {37, "Niger"}, {38, "Nigeria"}, {39, "Rwanda"}, {40, "São Tomé and Príncipe"}, {41, "Senegal"}, {42, "Seychelles"},
        {43, "Sierra Leone"}, {44, "Somalia"}, {45, "South Africa"}, {46, "Sudan"}, {47, "Eswatini"}, {48, "Tanzania"}, {49, "Congo"}, {50, "Togo"},
        {51, "Tunisia"}, {52, "Uganda"}, {53, "Democratic Republic of the Congo"}, {54, "Zambia"}, {55, "Zimbabwe"}, {129511, "Eritrea"}, {917510, "Réunion"},
        {917840, "Mayotte"}, {919586, "Comoros"}, {13100103, "Zanzibar"}, {13113220, "South Sudan"}, {106, "Afghanistan"}, {107, "Bahrain"}, {108, "Bangladesh"},
        {109, "Brunei Darussalam"}, {110, "China PR"}, {111, "Hong Kong (China PR)"}, {112, "India"}, {113, "Indonesia"}, {114, "Iran"}, {115, "Iraq"},
        {116, "Japan"}, {117, "Jordan"}, {118, "Cambodia"}, {120, "Kuwait"}, {121, "Kyrgyzstan"}, {122, "Laos"}, {123, "Lebanon"}, {124, "Macau (China PR)"},
        {125, "Malaysia"}, {126, "Maldives"}, {127, "Myanmar"}, {128, "Nepal"}, {129, "North Korea"}, {130, "Oman"}, {131, "Pakistan"}, {132, "Qatar"},
        {133, "Saudi Arabia"}, {134, "Singapore"}, {135, "South Korea"}, {136, "Sri Lanka"}, {137, "Syria"}, {138, "Chinese Taipei (China PR)"},
        {139, "Tajikistan"}, {140, "Thailand"}, {141, "Philippines"}, {142, "Turkmenistan"}, {143, "United Arab Emirates"}, {144, "Uzbekistan"}, {145, "Vietnam"},
        {146, "Yemen"}, {1435, "Australia"}, {1662, "Palestine"}, {129505, "Mongolia"}, {129508, "Guam"}, {131012, "Bhutan"}, {5626837, "East Timor"},
        {23008660, "Northern Mariana Islands"}, {359, "Antigua and Barbuda"}, {360, "Aruba"}, {361, "Barbados"}, {362, "Belize"}, {363, "Bermuda"}, {364, "Canada"},
        {365, "Cayman Islands"}, {366, "Costa Rica"}, {367, "Cuba"}, {368, "Dominica"}, {370, "El Salvador"}, {371, "Grenada"}, {373, "Guatemala"}, {374, "Guyana"},
        {375, "Haiti"}, {376, "Honduras"}, {377, "Jamaica"}, {379, "Mexico"}, {380, "Curaçao"}, {381, "Nicaragua"}, {382, "Panama"}, {383, "Puerto Rico"},
        {384, "Saint Lucia"}, {385, "Saint Kitts and Nevis"}, {386, "Saint Vincent and the Grenadines"}, {387, "Suriname"}, {388, "The Bahamas"},
        {389, "Trinidad and Tobago"}, {390, "United States"}, {129514, "Anguilla"}, {129517, "British Virgin Islands"}, {129520, "Montserrat"},
        {129523, "US Virgin Islands"}, {129526, "Turks and Caicos Islands"}, {142527, "Dominican Republic"}, {214395, "Bonaire"}, {917496, "French Guiana"},
        {917498, "Guadeloupe"}, {917502, "Martinique"}, {917506, "Sint Maarten"}, {917508, "Saint Martin"}, {917848, "Saint Pierre and Miquelon"},
        {82082526, "Saint Barthélemy"}, {82082540, "Netherlands Antilles"}, {1649, "Argentina"}, {1650, "Bolivia"}, {1651, "Brazil"}, {1652, "Chile"},
        {1653, "Colombia"}, {1654, "Ecuador"}, {1655, "Paraguay"}, {1656, "Peru"}, {1657, "Uruguay"}, {1658, "Venezuela"}, {119, "Kazakhstan"}, {752, "Albania"},
        {753, "Andorra"}, {754, "Armenia"}, {755, "Austria"}, {756, "Azerbaijan"}, {757, "Belgium"}, {758, "Belarus"}, {759, "Bosnia and Herzegovina"},
        {760, "Bulgaria"}, {761, "Croatia"}, {762, "Cyprus"}, {763, "Czechia"}, {764, "Denmark"}, {765, "England"}, {766, "Estonia"}, {767, "Faroe Islands"},
        {768, "Finland"}, {769, "France"}, {770, "Georgia"}, {771, "Germany"}, {772, "Greece"}, {773, "Hungary"}, {774, "Iceland"}, {775, "Israel"}, {776, "Italy"},
        {777, "Latvia"}, {778, "Liechtenstein"}, {779, "Lithuania"}, {780, "Luxembourg"}, {781, "North Macedonia"}, {782, "Malta"}, {783, "Moldova"}, {784, "Netherlands"},
        {785, "Northern Ireland"}, {786, "Norway"}, {787, "Poland"}, {788, "Portugal"}, {789, "Republic of Ireland"}, {790, "Romania"}, {791, "Russia"}, {792, "San Marino"},
        {793, "Scotland"}, {794, "Slovakia"}, {795, "Slovenia"}, {796, "Spain"}, {797, "Sweden"}, {798, "Switzerland"}, {799, "Türkiye"}, {800, "Ukraine"}, {801, "Wales"},
        {802, "Serbia"}, {145174, "Great Britain"}, {214394, "Gibraltar"}, {215446, "Crimea"}, {217945, "Kosovo"}, {219003, "United Kingdom"}, {8162661, "Monaco"},
        {62002127, "Montenegro"}, {1436, "Cook Islands"}, {1437, "Fiji"}, {1438, "New Zealand"}, {1439, "Papua New Guinea"}, {1440, "Solomon Islands"},
        {1441, "Tahiti"}, {1442, "Tonga"}, {1443, "Vanuatu"}, {1444, "Samoa"}, {129504, "American Samoa"}, {129532, "New Caledonia"}, {209002, "Kiribati"},
        {917845, "Wallis and Futuna Islands"}, {15064643, "Micronesia"}, {23088616, "Tuvalu"}, {574, "Commonwealth of Independent States"},
        {575, "Czechoslovakia"}, {577, "East Germany"}, {583, "Soviet Union"}, {584, "West Germany"}, {100349, "Tamil Indian"}, {103277, "Zaire"}, {114502, "Pays Basque"},
        {208996, "South Yemen"}, {788980, "SEA Chinese"}, {788987, "Singh Indian"}, {788995, "Borneo Malay"}, {788999, "West Malay"}, {5626565, "South Vietnam"},
        {5626585, "South Vietnam"}, {5630219, "Burma"}, {13116454, "Upper Volta"}, {29118470, "United Arab Republic"}, {52024163, "Ireland (Pre-1922)"},
        {62003815, "Yugoslavia"}
    }.ToFrozenDictionary();

    /// <summary>
    /// Every entry here lies inside the GetContinent range that yields the same continent, so today
    /// a hit gives the same answer the range tests would. Some keys, such as 803 to 813, 1647, 1648
    /// and 394 to 399, have no entry in Nations, so GetName returns the placeholder for them. The
    /// dictionary is mutable but private, and nothing in the class modifies it.
    /// </summary>
    private static readonly Dictionary<uint, string> Continents = new()
    {
        // Europe
        {755, "Europe"}, {756, "Europe"}, {757, "Europe"}, {758, "Europe"}, {759, "Europe"}, {760, "Europe"}, {761, "Europe"},
        {762, "Europe"}, {763, "Europe"}, {764, "Europe"}, {765, "Europe"}, {766, "Europe"}, {767, "Europe"}, {768, "Europe"},
        {769, "Europe"}, {770, "Europe"}, {771, "Europe"}, {772, "Europe"}, {773, "Europe"}, {774, "Europe"}, {775, "Europe"},
        {776, "Europe"}, {777, "Europe"}, {778, "Europe"}, {779, "Europe"}, {780, "Europe"}, {781, "Europe"}, {782, "Europe"},
        {783, "Europe"}, {784, "Europe"}, {785, "Europe"}, {786, "Europe"}, {787, "Europe"}, {788, "Europe"}, {789, "Europe"},
        {790, "Europe"}, {791, "Europe"}, {792, "Europe"}, {793, "Europe"}, {794, "Europe"}, {795, "Europe"}, {796, "Europe"},
        {797, "Europe"}, {798, "Europe"}, {799, "Europe"}, {800, "Europe"}, {801, "Europe"}, {802, "Europe"}, {803, "Europe"},
        {804, "Europe"}, {805, "Europe"}, {806, "Europe"}, {807, "Europe"}, {808, "Europe"}, {809, "Europe"}, {810, "Europe"},
        {811, "Europe"}, {812, "Europe"}, {813, "Europe"}, 
        // South America
        {1647, "South America"}, {1648, "South America"}, {1649, "South America"}, {1650, "South America"}, {1651, "South America"},
        {1652, "South America"}, {1653, "South America"}, {1654, "South America"}, {1655, "South America"}, {1656, "South America"}, {1657, "South America"},
        // North America
        {394, "North America"}, {395, "North America"}, {396, "North America"}, {397, "North America"}, {398, "North America"}, {399, "North America"}
    };

    /// <summary>
    /// Every key here also has a name in Nations, and the order of entries has no effect on lookup.
    /// An id added here without a matching Nations entry would return a capital while GetName still
    /// returns the placeholder.
    /// </summary>
    private static readonly Dictionary<uint, string> Capitals = new()
    {
        {765, "London"}, {793, "Edinburgh"}, {801, "Cardiff"}, {785, "Belfast"}, {769, "Paris"}, {771, "Berlin"}, {776, "Rome"}, {784, "Amsterdam"}, {796, "Madrid"}, 
        {788, "Lisbon"}, {757, "Brussels"}, {755, "Vienna"}, {798, "Bern"}, {799, "Ankara"}, {761, "Zagreb"}, {764, "Copenhagen"}, {786, "Oslo"}, {797, "Stockholm"}, 
        {768, "Helsinki"}, {772, "Athens"}, {787, "Warsaw"}, {763, "Prague"}, {800, "Kyiv"}, {790, "Bucharest"}, {773, "Budapest"}, {791, "Moscow"}, {1649, "Buenos Aires"}, 
        {1651, "Brasília"}, {1657, "Montevideo"}, {1653, "Bogotá"}, {1652, "Santiago"}, {390, "Washington, D.C."}, {379, "Mexico City"}, {364, "Ottawa"}, {116, "Tokyo"}, 
        {135, "Seoul"}, {133, "Riyadh"}, {1435, "Canberra"}, {110, "Beijing"}, {16, "Cairo"}, {38, "Abuja"}, {41, "Dakar"}, {34, "Rabat"}, {45, "Pretoria"}, {1438, "Wellington"}
    };
}
