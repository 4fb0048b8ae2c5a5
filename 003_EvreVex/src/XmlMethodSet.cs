/*
 * Parses one method-set element of the XML library into properties shared by its methods, then
 * into the methods themselves. The main constructor first runs the parameterless one to set
 * defaults, reads the set's decisionsYear and notes, and then, if a properties block exists, its
 * classification, flags, stage, lead data, falseness, symmetry and notes. Only after that does it
 * turn each method child into an XmlMethod, handing each one this set and appending it to the
 * caller's list. A malformed number makes int.Parse throw, ending the parse of the whole set.
 */
namespace EvreVex;

using System;
using System.Collections.Generic;
using System.Xml.Linq;

internal class XmlMethodSet
{
    // provides common label for the methods
    internal XmlMethodCollection? Collection { get; set; }
    // overides that in XmlMethodCollection but usually will be the same
    internal int? DecisionsYear { get; set; }

    /// <summary>
    /// Comes from the set's own notes element; notes inside the properties block go to
    /// PropertyNotes instead.
    /// </summary>
    internal string? Notes { get; set; }

    //properties
    internal MethodClass? Classification { get; set; }
    /// <summary>
    /// These four flags stay false unless the classification element carries the matching
    /// attribute.
    /// </summary>
    internal bool Little { get; set; }
    internal bool Differential { get; set; }
    internal bool Plain { get; set; }
    internal bool TrebleDodging { get; set; }


    // integers :
    internal int? Stage { get; set; }
    internal int? LengthOfLead { get; set; }
    internal int? NumberOfHunts { get; set; }
    /// <summary>
    /// Parsed from a separated list of numbers, one entry per token.
    /// </summary>
    internal int[]? HuntBellPath { get; set; }
    internal string? LeadHead { get; set; }
    internal string? LeadHeadCode { get; set; }

    // false course head elements:
    internal string? FCHFixedBells { get; set; }
    /// <summary>
    /// Kept as string tokens, unlike the hunt bell path, which is parsed to integers.
    /// </summary>
    internal string[]? FCHInCourse { get; set; }
    internal string[]? FCHOutOfCourse { get; set; }
    internal string? FCHGroupsAffected { get; set; }
    internal string? FCHGroups { get; set; }

    internal bool Palindromic { get; set; }
    internal bool Double { get; set; }
    internal bool Rotational { get; set; }

    internal string? ExtensionConstruction { get; set; }
    internal string? PropertyNotes { get; set; }

    internal XmlMethodSet()
    {
        Collection = null;
        DecisionsYear = null;

        // Although the property is nullable, parsing never sets null: an absent or unknown
        // classification leaves NotSet.
        Classification = MethodClass.NotSet;
        Little = false;
        Differential = false;
        Plain = false;
        TrebleDodging = false;

        Stage = null;
        LengthOfLead = null;
        NumberOfHunts = null;
        HuntBellPath = null;
        LeadHead = null;
        LeadHeadCode = null;

        FCHFixedBells = null;
        FCHInCourse = null;
        FCHOutOfCourse = null;
        FCHGroupsAffected = null;
        FCHGroups = null;

        Palindromic = false;
        Double = false;
        Rotational = false;

        ExtensionConstruction = null;
        PropertyNotes = null;
    }

    /// <summary>
    /// Every element name is looked up in namespace ns, so elements in another namespace are not
    /// seen.
    /// </summary>
    internal XmlMethodSet(XElement xe, XNamespace ns, List<XmlMethod> methodList) : this()
    {
        // int.Parse throws on non-numeric text, so one bad attribute stops the whole set.
        XAttribute? attr = xe.Attribute("decisionsYear");
        if (attr != null)
            DecisionsYear = int.Parse(attr.Value);

        XElement? xn = xe.Element(ns + "notes");
        if (xn != null)
            Notes = xn.Value;

        XElement? propertyElement = xe.Element(ns + "properties");
        if (propertyElement != null)
        {
            xn = propertyElement.Element(ns + "classification");
            if (xn != null)
            {
                // The match is exact and case-sensitive: "Treble Bob" gives TrebleBob, while
                // "treble bob" falls to NotSet.
                switch (xn.Value)
                {
                    case "Place":
                        Classification = MethodClass.Place;
                        break;
                    case "Bob":
                        Classification = MethodClass.Bob;
                        break;
                    case "Slow Course":
                        Classification = MethodClass.SlowCourse;
                        break;
                    case "Treble Bob":
                        Classification = MethodClass.TrebleBob;
                        break;
                    case "Delight":
                        Classification = MethodClass.Delight;
                        break;
                    case "Surprise":
                        Classification = MethodClass.Surprise;
                        break;
                    case "Alliance":
                        Classification = MethodClass.Alliance;
                        break;
                    case "Treble Place":
                        Classification = MethodClass.TreblePlace;
                        break;
                    case "Hybrid":
                        Classification = MethodClass.Hybrid;
                        break;
                    default:
                        Classification = MethodClass.NotSet;
                        break;
                }

                // The flags are read only when a classification element exists, since they are its
                // attributes.
                attr = xn.Attribute("little");
                if (attr != null)
                    Little = string.Compare(attr.Value, "true", ignoreCase: true) == 0; // might be string "true", "false" etc

                attr = xn.Attribute("differential");
                if (attr != null)
                    Differential = string.Compare(attr.Value, "true", ignoreCase: true) == 0; // might be string "true", "false" etc

                attr = xn.Attribute("plain");
                if (attr != null)
                    Plain = string.Compare(attr.Value, "true", ignoreCase: true) == 0; // might be string "true", "false" etc

                attr = xn.Attribute("trebleDodging");
                if (attr != null)
                    TrebleDodging = string.Compare(attr.Value, "true", ignoreCase: true) == 0; // might be string "true", "false" etc
            }

            xn = propertyElement.Element(ns + "stage");
            // An empty element leaves Stage null; any other non-numeric text makes int.Parse
            // throw.
            if (xn != null && !string.IsNullOrEmpty(xn.Value))
                Stage = int.Parse(xn.Value);

            xn = propertyElement.Element(ns + "lengthOfLead");
            if (xn != null && !string.IsNullOrEmpty(xn.Value))
                LengthOfLead = int.Parse(xn.Value);

            xn = propertyElement.Element(ns + "numberOfHunts");
            if (xn != null && !string.IsNullOrEmpty(xn.Value))
                NumberOfHunts = int.Parse(xn.Value);

            xn = propertyElement.Element(ns + "huntBellPath");
            if (xn != null && !string.IsNullOrEmpty(xn.Value))
            {
                // Space, tab, newline, carriage return and comma all separate entries, and empty
                // entries are dropped, so "1 2,, 3" gives [1, 2, 3].
                string[] ha = xn.Value.Split([' ', '\t', '\n', '\r', ','], StringSplitOptions.RemoveEmptyEntries);
                HuntBellPath = new int[ha.Length];
                for (int i = 0; i < ha.Length; i++)
                {
                    HuntBellPath[i] = int.Parse(ha[i]);
                }
            }

            xn = propertyElement.Element(ns + "leadHead");
            if (xn != null)
                LeadHead = xn.Value;

            xn = propertyElement.Element(ns + "leadHeadCode");
            if (xn != null)
                LeadHeadCode = xn.Value;

            // Falseness holds two optional parts: falseCourseHeads, with a fixed attribute and
            // in-course and out-of-course lists, and fchGroups.
            XElement? falseness = propertyElement.Element(ns + "falseness");
            if (falseness != null)
            {
                XElement? fch = falseness.Element(ns + "falseCourseHeads");
                if (fch != null)
                {
                    attr = fch.Attribute("fixed");
                    if (attr != null)
                        FCHFixedBells = attr.Value;

                    xn = fch.Element(ns + "inCourse");
                    if (xn != null)
                        FCHInCourse = xn.Value.Split([' ', '\t', '\n', '\r', ','], StringSplitOptions.RemoveEmptyEntries);

                    xn = fch.Element(ns + "outOfCourse");
                    if (xn != null)
                        FCHOutOfCourse = xn.Value.Split([' ', '\t', '\n', '\r', ','], StringSplitOptions.RemoveEmptyEntries);
                }

                xn = falseness.Element(ns + "fchGroups");
                if (xn != null)
                {
                    attr = xn.Attribute("affected");
                    if (attr != null)
                        FCHGroupsAffected = attr.Value;
                    // The group text is stored raw, without splitting.
                    FCHGroups = xn.Value;
                }
            }

            xn = propertyElement.Element(ns + "symmetry");
            if (xn != null)
            {
                // Each recognised token sets its flag and unknown tokens are ignored, so
                // "palindromic double" sets Palindromic and Double and leaves Rotational false.
                foreach (string s in xn.Value.Split([' ', '\t', '\n', '\r', ','], StringSplitOptions.RemoveEmptyEntries))
                {
                    if (string.Compare(s, "palindromic", ignoreCase: true) == 0)
                        Palindromic = true;
                    else if (string.Compare(s, "double", ignoreCase: true) == 0)
                        Double = true;
                    else if (string.Compare(s, "rotational", ignoreCase: true) == 0)
                        Rotational = true;
                }
            }

            xn = propertyElement.Element(ns + "extensionConstruction");
            if (xn != null)
                ExtensionConstruction = xn.Value;

            xn = propertyElement.Element(ns + "notes");
            if (xn != null)
                PropertyNotes = xn.Value;
        }

        // finally get individual methods -- those with a title element
        foreach (XElement xme in xe.Elements(ns + "method"))
        {
            // Methods are built after all set properties are read, so each XmlMethod receives a
            // fully populated set; they are added in document order.
            methodList.Add(new XmlMethod(xme, ns, this));
        }
    }
}
