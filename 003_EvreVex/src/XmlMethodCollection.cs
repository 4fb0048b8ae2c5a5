/*
 * Holds collection-wide Date, Uuid, DecisionsYear, Name and Notes; the constructor leaves every
 * one null for a caller to set.
 */
namespace EvreVex;

internal class XmlMethodCollection
{
    public DateTime? Date { get; set; }
    public string? Uuid { get; set; }

    public int? DecisionsYear { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }

    internal XmlMethodCollection()
    {
        Date = null;
        Uuid = null;
        DecisionsYear = null;
        Name = null;
        Notes = null;
    }
}
