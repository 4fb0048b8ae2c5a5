namespace EvreVex;

using System.IO.Compression;
using System.Text.Json;

/// <summary>
/// Keeps every T in All and saves them as one JSON array inside the zip file
/// "&lt;T's full name&gt;.json.zip" in the given folder.
/// </summary>
public class Storage<T> where T : IID, new()
{
    /// <summary>
    /// Tick-based ids keep rising across runs, so items added to a reloaded store stay unique.
    /// </summary>
    private static readonly IdAllocator idAllocator = new();

    private readonly string filePath;

    public List<T> All { get; } = [];

    /// <summary>
    /// With ignoreErrors a missing or unreadable file gives an empty store; otherwise it throws.
    /// </summary>
    public Storage(string folder, bool ignoreErrors = false)
    {
        filePath = Path.Combine(folder, typeof(T).FullName + ".json.zip");
        try
        {
            using ZipArchive archive = ZipFile.OpenRead(filePath);
            using Stream stream = archive.Entries[0].Open();
            All = JsonSerializer.Deserialize<List<T>>(stream) ?? [];
        }
        catch (Exception) when (ignoreErrors)
        {
            // All stays empty.
        }
    }

    public T New()
    {
        T item = new();
        item.Id = idAllocator.TickBasedId();
        All.Add(item);
        return item;
    }

    /// <summary>
    /// Replaces the file with the current contents of All.
    /// </summary>
    public void Save()
    {
        using FileStream file = new(filePath, FileMode.Create);
        using ZipArchive archive = new(file, ZipArchiveMode.Create);
        using Stream stream = archive.CreateEntry(typeof(T).FullName + ".json").Open();
        JsonSerializer.Serialize(stream, All);
    }
}
