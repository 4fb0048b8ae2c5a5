/*
 * Holds a touch specification, statistics text and a list of touch reports, and saves or loads
 * them as JSON with public fields included.
 */
namespace ChangeLib;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class ProofReport {
	public string TouchSpec { get; set; } = string.Empty;

	public string Statistics { get; set; } = string.Empty;

	public List<TouchReport> Touches { get; set; } = [];

	public void Save(Stream oStream, bool pretty = false) {
		JsonSerializerOptions options = new() {
			IncludeFields = true,
			WriteIndented = pretty
		};
		byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(this, options);
		// The stream is written to but left open; the caller owns it.
		oStream.Write(bytes);
	}

	public void Save(string filePath, bool pretty = false) {
		// Appends ".json" when the path lacks it in any letter case; FileMode.Create replaces an
		// existing file.
		if(!filePath.EndsWith(".json", StringComparison.CurrentCultureIgnoreCase)) {
			filePath += ".json";
		}
		using FileStream fStream = new(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
		Save(fStream, pretty);
	}

	public static ProofReport Load(Stream iStream) {
		// A JSON null literal is turned into an exception, so a null report is never returned.
		// IncludeFields reads back the public fields that Save writes.
		return JsonSerializer.Deserialize<ProofReport>(iStream, new JsonSerializerOptions { IncludeFields = true }) ?? throw new InvalidOperationException("Could not deserialize ProofReport from stream");
	}

	public static ProofReport Load(string filePath) {
		using FileStream fStream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
		return Load(fStream);
	}

}
