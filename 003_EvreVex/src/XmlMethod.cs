/*
 * Holds one method's metadata, parsed from a method-library XML element. Most values fall back to
 * the owning XmlMethodSet when this method gives none. The constructor reads attributes and child
 * elements in the given namespace into nullable backing fields. Each getter returns its own field
 * when present and otherwise asks MethodSet, so values shared by a set are stored once. The
 * Notation setter expands comma-form notation into a full lead through GetPNElements and
 * AppendPNElements. After parsing, the title is normalised through MethodStore and must agree with
 * Stage; any failure is rethrown as an ArgumentException that describes the partly read method.
 */
using System.Text;
using System.Text.Json.Serialization;
using System.Xml.Linq;

namespace EvreVex;

/// <summary>
/// Example XML is
/// <method id="46244">
///	 <title>Cambridge Surprise Major</title>
///	 <classification little="false" differential="false" plain="false" trebleDodging="false">Surprise</classification>
///	 <stage>8</stage>
///	 <notation>-56-14-56-38-14-58-14-18,18</notation>
///	 <lengthOfLead>32</lengthOfLead>
///	 <numberOfHunts>1</numberOfHunts>
///	 <huntBellPath>1</huntBellPath>
///	 <leadHead>12345678</leadHead>
///	 <leadHeadCode>1X18X14X18X16X18X12X14X18X18</leadHeadCode>
///	 <falseness>
///	 <falseCourseHeads fixed = "12345678">
///	  <inCourse>23564718 24357618 42736518 47253618 43527618</inCourse>
///	  <outOfCourse>53246718 53426718 35462718 37456218 35647218</outOfCourse>
///	 </falseCourseHeads>
///	  <fchGroups affected = "others">12</fchGroups>
///	 </falseness>
///	 <symmetry>palindromic double</symmetry>
///	 <extensionConstruction>Replace internal places</extensionConstruction>
///	</method>
/// META-DATA ONLY - client program should load the method file (maybe JSON version)
/// that has a complete description of permutations etc
/// </summary>
internal class XmlMethod
{
    /// <summary>
    /// Assigned once, at the start of the parsing constructor. Every getter with a fallback
    /// consults it only when its own field is absent, so with no set an absent value stays null or
    /// false.
    /// </summary>
    internal XmlMethodSet? MethodSet { get; private set; }

    internal string? Id { get; private set; }

    private readonly int? decisionsYear;
    /// <summary>
    /// The method's own decisionsYear attribute wins; otherwise the set's year is used, and the
    /// result is null when neither has one.
    /// </summary>
    internal int? DecisionsYear
    {
        get
        {
            if( !decisionsYear.HasValue && MethodSet != null )
                return MethodSet.DecisionsYear;
            return decisionsYear;
        }
    }

    internal string? Name { get; private set; }

    /// <summary>
    /// Exposed directly as well as through Classification. NotSet is a real value here, so an
    /// unrecognised classification text stops the fallback to the set.
    /// </summary>
    internal readonly MethodClass? classification;
    internal MethodClass? Classification
    {
        get
        {
            if (!classification.HasValue && MethodSet != null)
                return MethodSet.Classification;
            // When neither this method nor its set gives a classification, this returns NotSet
            // (the enum default) rather than null, although the property type is nullable.
            return classification.GetValueOrDefault();
        }
    }

    /// <summary>
    /// A stored false still wins over the set, because only a missing attribute leaves the field
    /// null. With no set the answer is false. The other flag properties below follow the same rule.
    /// </summary>
    private readonly bool? little;
    internal bool Little
    {
        get
        {
            if( !little.HasValue && MethodSet != null )
                return MethodSet.Little;
            return little.GetValueOrDefault();
        }
    }

    private readonly bool? differential;
    internal bool Differential {
        get
        {
            if (!differential.HasValue && MethodSet != null)
                return MethodSet.Differential;
            return differential.GetValueOrDefault();
        }
    }

    private readonly bool? plain;
    internal bool Plain
    {
        get
        {
            if (!plain.HasValue && MethodSet != null)
                return MethodSet.Plain;
            return plain.GetValueOrDefault();
        }
    }

    private readonly bool? trebleDodging;
    internal bool TrebleDodging
    {
        get
        {
            if (!trebleDodging.HasValue && MethodSet != null)
                return MethodSet.TrebleDodging;
            return trebleDodging.GetValueOrDefault();
        }
    }

    internal string? Title { get; private set; }

    private readonly int? stage;
    internal int? Stage
    {
        get
        {
            if (!stage.HasValue && MethodSet != null)
                return MethodSet.Stage;
            return stage;
        }
    }

    private string? notation;
    internal string? Notation
    {
        get
        {
            return notation;
        }
        // Null or empty input is stored as an empty string, so Notation is never null once the
        // constructor has run.
        private set
        {
            // extended Pn notation has comma, followed by lead
            // we remove it
            if (string.IsNullOrEmpty(value))
            {
                notation = string.Empty;
            }
            else if (value.Contains(','))
            {
                // Example: "-56-14-56-38-14-58-14-18,18" splits into the half-lead
                // "-56-14-56-38-14-58-14-18" and the part "18" after the comma.
                string[] parts = value.Split(',');
                List<string> gPlain = GetPNElements(parts[0]);
                StringBuilder longLeadComplete = new();
                // The half-lead is written forwards and then backwards from Count-2. This skips
                // the last token, so the half-lead change ("18" in the example) appears once, as
                // the pivot, and is not doubled.
                AppendPNElements(gPlain, longLeadComplete, 0, gPlain.Count, 1);
                AppendPNElements(gPlain, longLeadComplete, gPlain.Count - 2, -1, -1);

                // The part after the comma is one token in the example, "18". The forward pass
                // appends it. The backward pass starts at -1, which equals beyondLast, so it adds
                // nothing.
                gPlain = GetPNElements(parts[1]);
                AppendPNElements(gPlain, longLeadComplete, 0, gPlain.Count, 1);
                AppendPNElements(gPlain, longLeadComplete, gPlain.Count - 2, -1, -1);
                // The example ends as "-56-14-56-38-14-58-14-18-14-58-14-38-56-14-56-18".
                notation = longLeadComplete.ToString();
            }
            else
            {
                notation = value;
            }
        }
    }

    /// <summary>
    /// Walks i from first by step until it equals beyondLast exactly, so step must be able to reach
    /// that bound. A '.' goes only between two place tokens and never next to '-'. For example,
    /// appending "12" and then "34" to "-" gives "-12.34".
    /// </summary>
    private static void AppendPNElements(List<string> sl, StringBuilder result, int first, int beyondLast, int step)
    {
        for (int i = first; i != beyondLast; i += step)
        {
            if (result.Length > 0 && result[^1] != '-' && sl[i] != "-")
                result.Append('.');
            result.Append(sl[i]);
        }
    }

    /// <summary>
    /// Splits notation into tokens. Runs of letters and digits form one token, each '-' becomes its
    /// own "-" token, and any other character only ends the current token. For example, "-56.14-"
    /// gives "-", "56", "14", "-".
    /// </summary>
    private static List<string> GetPNElements(string s)
    {
        List<string> gResult = [];
        string gNext = string.Empty;
        for (int i = 0; i < s.Length; i++)
        {
            if (char.IsLetterOrDigit(s[i]))
                gNext += s[i];
            else
            {
                if (!string.IsNullOrEmpty(gNext))
                    gResult.Add(gNext);
                gNext = string.Empty;
                if (s[i] == '-')
                    gResult.Add("-");
            }
        }
        // Flushes a trailing token that no separator ended, such as the "18" at the end of a
        // half-lead.
        if (!string.IsNullOrEmpty(gNext))
            gResult.Add(gNext);
        return gResult;
    }

    private readonly int? lengthOfLead;
    internal int? LengthOfLead
    {
        get
        {
            if (!lengthOfLead.HasValue && MethodSet != null)
                return MethodSet.LengthOfLead;
            return lengthOfLead;
        }
    }

    private readonly int? numberOfHunts;
    internal int? NumberOfHunts
    {
        get
        {
            if (!numberOfHunts.HasValue && MethodSet != null)
                return MethodSet.NumberOfHunts;
            return numberOfHunts;
        }
    }

    /// <summary>
    /// An array is treated like the other reference fields: only null defers to the set, while an
    /// empty array would be returned as is.
    /// </summary>
    private readonly int[]? huntBellPath;
    internal int[]? HuntBellPath
    {
        get
        {
            if (huntBellPath == null && MethodSet != null)
                return MethodSet.HuntBellPath;
            return huntBellPath;
        }
    }


    private readonly string? leadHead;
    internal string? LeadHead
    {
        get
        {
            if( leadHead == null && MethodSet != null)
                return MethodSet.LeadHead;
            return leadHead;
        }
    }

    private readonly string? leadHeadCode;
    // Ignore it for the library, as we have actual place notation
    internal string? LeadHeadOrLeadHeadCode
    {
        get
        {
            // Tests the LeadHead property, so a lead head inherited from the set also counts.
            // Unlike the other getters, this one also treats an empty string as absent and falls
            // through to LeadHeadCode, which may be inherited too.
            if( !string.IsNullOrEmpty(LeadHead))
                return LeadHead;
            return LeadHeadCode;
        }
    }
    internal string? LeadHeadCode
    {
        get
        {
            if (leadHeadCode == null && MethodSet != null)
                return MethodSet.LeadHeadCode;
            return leadHeadCode;
        }
    }

    /// <summary>
    /// The falseness values keep the XML text. Only the in-course and out-of-course lists are split
    /// into separate course heads.
    /// </summary>
    private readonly string? fchFixedBells;
    internal string? FCHFixedBells 
    {
        get 
        {
            if (fchFixedBells == null && MethodSet != null)
                return MethodSet.FCHFixedBells;
            return fchFixedBells;
        }
    }
    private readonly string[]? fchInCourse;
    internal string[]? FCHInCourse
    {
        get
        {
            if (fchInCourse == null && MethodSet != null)
                return MethodSet.FCHInCourse;
            return fchInCourse;
        }
    }
    private readonly string[]? fchOutOfCourse;
    internal string[]? FCHOutOfCourse
    {
        get
        {
            if (fchOutOfCourse == null && MethodSet != null)
                return MethodSet.FCHOutOfCourse;
            return fchOutOfCourse;
        }
    }
    private readonly string? fchGroupsAffected;
    internal string? FCHGroupsAffected 
    {
        get
        {
            if (fchGroupsAffected == null && MethodSet != null)
                return MethodSet.FCHGroupsAffected;
            return fchGroupsAffected;
        }
    }
    private readonly string? fchGroups;
    internal string? FCHGroups 
    {
        get
        {
            if (fchGroups == null && MethodSet != null)
                return MethodSet.FCHGroups;
            return fchGroups;
        }
    }

    /// <summary>
    /// Parsing only ever sets the symmetry flags to true. A symmetry element that lacks a word
    /// leaves that flag null, so the set can still supply it.
    /// </summary>
    private readonly bool? palindromic;
    internal bool Palindromic
    {
        get
        {
            if (!palindromic.HasValue && MethodSet != null)
                return MethodSet.Palindromic;
            return palindromic.GetValueOrDefault();
        }
    }

    private readonly bool? dbl;
    internal bool Double
    {
        get
        {
            if (!dbl.HasValue && MethodSet != null)
                return MethodSet.Double;
            return dbl.GetValueOrDefault();
        }
    }

    private readonly bool? rotational;
    internal bool Rotational 
    {
        get
        {
            if (!rotational.HasValue && MethodSet != null)
                return MethodSet.Rotational;
            return rotational.GetValueOrDefault();
        }
    }

    private readonly string? extensionConstruction;
    internal string? ExtensionConstruction 
    {
        get
        {
            if (extensionConstruction == null && MethodSet != null)
                return MethodSet.ExtensionConstruction;
            return extensionConstruction;
        }
    }

    internal string? Notes { get; private set; }
    internal string? NormalisedTitle { get; private set; }

    internal XmlMethod()
    {
        // to stop the compiler moaning about readonly fields
        MethodSet = null;
        Id = null;
        decisionsYear = null;
        Name = null;
        classification = null;
        little = null;
        differential = null;
        plain = null;
        trebleDodging = null;
        Title = null;
        stage = null;
        // This goes through the Notation setter, which stores an empty string rather than null.
        Notation = null;
        lengthOfLead = null;
        numberOfHunts = null;
        huntBellPath = null;
        leadHead = null;
        leadHeadCode = null;
        fchFixedBells = null;
        fchGroups = null;
        fchGroupsAffected = null;
        fchInCourse = null;
        fchOutOfCourse = null;
        palindromic = null;
        dbl = null;
        rotational = null;
        extensionConstruction = null;
        Notes = null;
        NormalisedTitle = null;
    }

    /// <summary>
    /// Uses Stage, which may be inherited from the set, and 0 when neither gives one.
    /// </summary>
    public override string ToString() => $"{Title} {Stage ?? 0} {Notation}";
    /// <summary>
    /// MethodSet is assigned first so that the getters used later can already inherit: Stage in the
    /// title check and ToString in the catch. Element lookups use ns; attribute lookups are
    /// unqualified.
    /// </summary>
    internal XmlMethod( XElement xm, XNamespace ns, XmlMethodSet? ms) : this()
    {
        try
        {
            MethodSet = ms;

            XAttribute? xa = xm.Attribute("id");
            if (xa != null)
                Id = xa.Value;
            xa = xm.Attribute("decisionsYear");
            // int.Parse throws on text that is not a number. The catch below wraps that exception
            // with the method details.
            if (xa != null)
                decisionsYear = int.Parse(xa.Value);
            XElement? xe = xm.Element(ns + "name");
            if (xe != null)
                Name = xe.Value;
            xe = xm.Element(ns + "title");
            if (xe != null)
                Title = xe.Value;
            xe = xm.Element(ns + "classification");
            if (xe != null)
            {
                // The match is exact and case-sensitive, so "Slow Course" with its space maps to
                // SlowCourse. Any other text gives NotSet, which still counts as a value.
                classification = xe.Value switch
                {
                    "Place" => MethodClass.Place,
                    "Bob" => MethodClass.Bob,
                    "Slow Course" => MethodClass.SlowCourse,
                    "Treble Bob" => MethodClass.TrebleBob,
                    "Delight" => MethodClass.Delight,
                    "Surprise" => MethodClass.Surprise,
                    "Alliance" => MethodClass.Alliance,
                    "Treble Place" => MethodClass.TreblePlace,
                    "Hybrid" => MethodClass.Hybrid,
                    _ => MethodClass.NotSet,
                };
                // The attributes are compared ignoring case, so "True" gives true and any other
                // text gives false. A present attribute always stores a value and so never defers
                // to the set.
                xa = xe.Attribute("little");
                if (xa != null)
                    little = string.Compare(xa.Value, "true", true) == 0;
                xa = xe.Attribute("differential");
                if (xa != null)
                    differential = string.Compare(xa.Value, "true", true) == 0;
                xa = xe.Attribute("plain");
                if (xa != null)
                    plain = string.Compare(xa.Value, "true", true) == 0;
                xa = xe.Attribute("trebleDodging");
                if (xa != null)
                    trebleDodging = string.Compare(xa.Value, "true", true) == 0;
            }
            xe = xm.Element(ns + "stage");
            // An empty element counts as absent here, so the set's value is inherited. Empty text
            // would otherwise make int.Parse throw.
            if (xe != null && !string.IsNullOrEmpty(xe.Value))
                stage = int.Parse(xe.Value);
            xe = xm.Element(ns + "notation");
            if (xe != null)
                Notation = xe.Value;
            xe = xm.Element(ns + "lengthOfLead");
            if (xe != null && !string.IsNullOrEmpty(xe.Value))
                lengthOfLead = int.Parse(xe.Value);
            xe = xm.Element(ns + "numberOfHunts");
            if (xe != null && !string.IsNullOrEmpty(xe.Value))
                numberOfHunts = int.Parse(xe.Value);
            xe = xm.Element(ns + "huntBellPath");
            if (xe != null && !string.IsNullOrEmpty(xe.Value))
            {
                // Any mix of spaces, tabs, line breaks and commas separates numbers, with empty
                // entries dropped. For example, "1, 2 3" gives [1, 2, 3].
                string[] nums = xe.Value.Split(new char[] { ' ', '\t', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries);
                huntBellPath = new int[nums.Length];
                for (int i = 0; i < nums.Length; i++)
                    huntBellPath[i] = int.Parse(nums[i]);
            }
            xe = xm.Element(ns + "leadHead");
            if (xe != null)
                leadHead = xe.Value;
            xe = xm.Element(ns + "leadHeadCode");
            if (xe != null)
                leadHeadCode = xe.Value;

            XElement? xf = xm.Element(ns + "falseness");
            if (xf != null)
            {
                XElement? xfch = xf.Element(ns + "falseCourseHeads");
                if (xfch != null)
                {
                    xa = xfch.Attribute("fixed");
                    if (xa != null)
                        fchFixedBells = xa.Value;
                    xe = xfch.Element(ns + "inCourse");
                    if (xe != null)
                        fchInCourse = xe.Value.Split(new char[] { ' ', '\t', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    xe = xfch.Element(ns + "outOfCourse");
                    if (xe != null)
                        fchOutOfCourse = xe.Value.Split(new char[] { ' ', '\t', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
                xe = xf.Element(ns + "fchGroups");
                if (xe != null)
                {
                    xa = xe.Attribute("affected");
                    if (xa != null)
                        fchGroupsAffected = xa.Value;
                    // The group text is stored unsplit, and the affected attribute is stored
                    // separately.
                    fchGroups = xe.Value;
                }
            }

            xe = xm.Element(ns + "symmetry");
            if (xe != null)
            {
                // Words are matched ignoring case, and unknown words are skipped. For example,
                // "palindromic double" sets palindromic and dbl and leaves rotational to the set.
                foreach (string s in xe.Value.Split(new char[] { ' ', '\t', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (string.Compare(s, "palindromic", true) == 0)
                        palindromic = true;
                    else if (string.Compare(s, "double", true) == 0)
                        dbl = true;
                    else if (string.Compare(s, "rotational", true) == 0)
                        rotational = true;
                }
            }

            xe = xm.Element(ns + "extensionConstruction");
            if (xe != null)
                extensionConstruction = xe.Value;


            xe = xm.Element(ns + "notes");
            if (xe != null)
                Notes = xe.Value;

            if (!string.IsNullOrEmpty(Title))
            {
                int stage = 0;
                // The local stage hides the field. NormaliseTitle returns its bell count through
                // the ref argument.
                NormalisedTitle = MethodStore.NormaliseTitle(Title, ref stage);
                // This throws when the title gives no bell count or a different one. It also
                // throws when Stage is null, because an int compared with null is unequal.
                if (stage == 0 || stage != Stage)
                    throw new InvalidOperationException("LibraryMethod title does not match number of bells");
            }
        }
        catch (Exception ex)
        {
            // The message holds Title, Stage (0 when unknown) and Notation as far as they were
            // read, and the original exception is kept as the inner exception.
            throw new ArgumentException(ToString(), ex);
        }
    }
}
