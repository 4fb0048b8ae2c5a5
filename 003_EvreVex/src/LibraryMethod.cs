/*
 * Keeps a store of bell-ringing method records and fills it from a folder of XML method data.
 * ImportXml reads that folder through XmlMethodFactory, copies each parsed XmlMethod onto a record
 * obtained from New(), and saves the store. Select finds records by title and stage, using
 * NormaliseTitle to put the query into a lower-case, symbol-free form and to take a stage from a
 * trailing word such as "minor". StripBellCount does that last step and also supplies a fallback
 * Name when the XML gives none.
 */
namespace EvreVex;

using System.Reflection;
using System.Text;
using System.Text.Json.Serialization;

public class LibraryMethod : IID
{
    /// <summary>
    /// Marked required, so JSON deserialisation fails for a record that has no Id property.
    /// </summary>
    [JsonRequired]
    public long Id { get; set; }
    /// <summary>
    /// Holds the string Id carried by the XML method, kept apart from the numeric Id.
    /// </summary>
    public string? CCCId { get; set; }

    public int? DecisionsYear { get; set; }
    public string? Name { get; set; }
    public MethodClass Classification { get; set; }
    public bool Little { get; set; }
    public bool Differential { get; set; }
    public bool Plain { get; set; }
    public bool TrebleDodging { get; set; }

    // integers :
    public int? Stage { get; set; }
    public int? LengthOfLead { get; set; }
    public int? NumberOfHunts { get; set; }
    public int[]? HuntBellPath { get; set; }
    public string? LeadHead { get; set; }
    public string? LeadHeadCode { get; set; }

    // false course head elements:
    public string? FCHFixedBells { get; set; }
    public string[]? FCHInCourse { get; set; }
    public string[]? FCHOutOfCourse { get; set; }
    public string? FCHGroupsAffected { get; set; }
    public string? FCHGroups { get; set; }

    public bool Palindromic { get; set; }
    public bool Double { get; set; }
    public bool Rotational { get; set; }

    public string? ExtensionConstruction { get; set; }
    public string? Title { get; set; }
    public string? NormalisedTitle { get; set; }
    public string? Notes { get; set; }
    public string? Notation { get; set; }
}

public class MethodStore : Storage<LibraryMethod>
{
    /// <summary>
    /// Index i names a stage of i + 2 bells: "two" is 2, "doubles" 5, "minor" 6, "twenty-four" 24,
    /// so the order of entries must not change.
    /// </summary>
    private static readonly string[] bellNums = ["two", "singles", "minimus", "doubles", "minor",
                "triples", "major", "caters", "royal", "cinques", "maximus", "sextuples", "fourteen",
                "septuples", "sixteen", "octuples", "eighteen", "nonuples", "twenty", "decuples",
                "twenty-two", "undecuples", "twenty-four"];

    public MethodStore() : base(MethodLibFolder, ignoreErrors:true)
    {
    }
    /// <summary>
    /// Falls back to an empty string when Path.GetDirectoryName returns null.
    /// </summary>
    public static string MethodLibFolder => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? String.Empty;

    public void ImportXml(string path)
    {
        if (!Directory.Exists(path))
            throw new ArgumentException(String.Format("LibraryMethod lib folder {0} does not exist", path));

        List<XmlMethod> returnList = XmlMethodFactory.ReadMethodLibFolder(path);
        // An existing folder that yields no methods returns before All.Clear, so the current
        // records survive.
        if (returnList == null || returnList.Count == 0)
            return;

        // The import replaces rather than merges: earlier records are dropped before the new ones
        // are mapped and saved.
        All.Clear();

        foreach (XmlMethod xm in returnList)
        {
            MapXmlMethod(xm);
        }

        Save();
    }

    private void MapXmlMethod(XmlMethod xm)
    {
        int n = 0;
        LibraryMethod lm = New();
        lm.CCCId = xm.Id;
        lm.LeadHead = xm.LeadHead;
        lm.LeadHeadCode = xm.LeadHeadCode;
        lm.LengthOfLead = xm.LengthOfLead;
        lm.Little = xm.Little;
        lm.Name = xm.Name;
        // With no name in the XML, the title minus a trailing stage word, matched ignoring case,
        // is used: "Cambridge Surprise Minor" gives "Cambridge Surprise".
        if (String.IsNullOrWhiteSpace(lm.Name))
            lm.Name = StripBellCount(new StringBuilder(xm.Title), ref n);
        lm.NormalisedTitle = xm.NormalisedTitle;
        lm.Notation = xm.Notation;
        lm.Notes = xm.Notes;
        lm.NumberOfHunts = xm.NumberOfHunts;
        lm.Palindromic = xm.Palindromic;
        lm.Plain = xm.Plain;
        lm.Rotational = xm.Rotational;
        lm.Stage = xm.Stage;
        lm.Title = xm.Title;
        lm.TrebleDodging = xm.TrebleDodging;
    }

    /// <summary>
    /// NormaliseTitle overwrites nb when the title ends in a stage word. Both branches return lazy
    /// LINQ queries over All, ordered by Title and run only when enumerated.
    /// </summary>
    public IEnumerable<LibraryMethod> Select(string title, int nb, bool exactMatch)
    {
        string normTitle = NormaliseTitle(title, ref nb);
        // Exact mode needs an equal normalised title and stage, so records with a null Stage never
        // match.
        if (exactMatch)
        {
            return All
            .Where(m => m.Stage == nb && m.NormalisedTitle == normTitle)
            .OrderBy(m => m.Title);
        }
        // Loose mode treats nb <= 0 as any stage and accepts a culture-sensitive substring of the
        // stored normalised title, skipping null titles.
        return All
            .Where(m => (nb <= 0 || m.Stage == nb) && m.NormalisedTitle != null && m.NormalisedTitle.Contains(normTitle, StringComparison.CurrentCulture))
            .OrderBy(m => m.Title);
    }

    /// <summary>
    /// Convert to lower case; remove all symbols except for '-' used in 
    /// double-half methods; replace occurrences of "doubles" etc with 
    /// number of bells e.g. "Cambridge Minor" returns "Cambridge", 6
    /// </summary>
    /// <param name="title">title of method with optional bell number</param>
    /// <param name="nBells">value changed if title contains word for number of bells
    /// e.g. minor, major, doubles; otherwise input value is unchanged.</param>
    /// <returns>lower case stripped title without bell count</returns>
    public static string NormaliseTitle(string title, ref int nBells)
    {
        StringBuilder normalisedTitle = new StringBuilder();
        foreach (char ch in title)
        {
            // Spaces are dropped too, so "Cambridge Surprise Minor" becomes
            // "cambridgesurpriseminor", then "cambridgesurprise" with nBells 6; '.' and '~' are
            // kept as well as '-'.
            if (Char.IsLetterOrDigit(ch) || ch == '-' || ch == '.' || ch == '~')
                normalisedTitle.Append(Char.ToLower(ch));
        }
        return StripBellCount(normalisedTitle, ref nBells);
    }

    /// <summary>
    /// Edits the given builder in place on a match; otherwise returns its text untrimmed and leaves
    /// nBells unchanged.
    /// </summary>
    public static string StripBellCount(StringBuilder title, ref int nBells)
    {
        string str = title.ToString();
        // Scanning from the end tests "twenty-two" before "two", so such a title yields 22 rather
        // than 2.
        for (int i = bellNums.Length - 1; i >= 0; i--)
        {
            string number = bellNums[i];
            if (str.EndsWith(number, StringComparison.CurrentCultureIgnoreCase))
            {
                nBells = i + 2; // 0 is two, 1 is singles, ...
                return title.Remove(title.Length - number.Length, number.Length).ToString().Trim();
            }
        }
        return title.ToString();
    }

}
