/*
 * Loads method metadata from a folder of zipped XML method-library files. ReadMethodLibFolder
 * selects the archives, ReadMethodLibFile opens each one and passes every entry's stream to
 * AddMethodFile. AddMethodFile loads the XML and hands each methodSet element, together with the
 * one shared list, to a new XmlMethodSet.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace EvreVex;

internal static class XmlMethodFactory
{
    /// <summary>
    /// Reads a single subfolder of the CCCBR method library, and returns the methods found
    /// </summary>
    /// <param name="fPath">Folder to read from</param>
    internal static List<XmlMethod> ReadMethodLibFolder(string fPath)
    {
        List<XmlMethod> mList = [];
        if (!Directory.Exists(fPath))
            throw new ArgumentException("Folder " + fPath + " was not found");
        // Takes .zip files, ignoring case, but leaves out .json.zip archives. Subfolders are not
        // searched.
        IEnumerable<string> files = Directory.GetFiles(fPath).Where(f => f.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase) 
                && !f.EndsWith(".json.zip", StringComparison.CurrentCultureIgnoreCase));
        foreach (string file in files)
            ReadMethodLibFile(file, mList);
        return mList;
    }

    private static void ReadMethodLibFile(string zPath, List<XmlMethod> mList)
    {
        if (!zPath.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase)
            || !File.Exists(zPath))
            throw new ArgumentException("File was not found, or filename does not end with '.zip'");

        using ZipArchive archive = ZipFile.OpenRead(zPath);
        // Every entry in the archive is parsed as XML, whatever its name.
        foreach (ZipArchiveEntry entry in archive.Entries)
        {
            using Stream stream
                = entry.Open();
            AddMethodFile(stream, mList);
        }
    }

    private static void AddMethodFile(Stream s, List<XmlMethod> mList)
    {
        XNamespace ns = "http://www.cccbr.org.uk/methods/schemas/2007/05/methods";
        using XmlReader rdr = XmlReader.Create(s);
        XDocument xd = XDocument.Load(rdr);
        // A document with no root adds nothing.
        if (xd.Root == null)
            return;

        // In this file the list reaches only the XmlMethodSet constructor. The constructed object
        // itself is discarded.
        IEnumerable<XElement> methods = xd.Root.Descendants(ns + "methodSet");
        foreach (XElement method in methods)
            _ = new XmlMethodSet(method, ns, mList);
    }
}
