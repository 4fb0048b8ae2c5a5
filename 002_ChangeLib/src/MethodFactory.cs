/*
 * Creates Method objects from place notation, a MethodStore or other methods, and keeps each one
 * in a list so that a repeated name and bell count returns the stored instance. ParsePlaceNotation
 * turns notation into Change arrays, and PlaceNotationFromChanges turns them back into text.
 * Patch, Reverse and Catenate copy and rearrange existing changes, and name their results after
 * their sources when no name is given.
 */
namespace ChangeLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvreVex;

public class MethodFactory(int nb) {
	private readonly int numBells = nb;
	/// <summary>
	/// Lookups match name and bell count only, so the first method stored under a name is returned
	/// even when a later call passes different notation.
	/// </summary>
	private readonly List<Method> methods = [];
	private Method? dummyMethod;

	/// <summary>
	/// Each run of Row.ValidChars characters is one place group; '-', 'x' or 'X' adds a cross
	/// change, and '.' only separates groups. For "14.16", "14" is read, the dot is skipped, then
	/// "16" is read.
	/// </summary>
	private static Change[] ParsePlaceNotation(string pn, int numBells) {
		List<Change> c = [];
		string f = string.Empty;
		for(int i = 0; i < pn.Length;) {
			while(i < pn.Length && Row.ValidChars.Contains(pn[i])) {
				f += pn[i++];
			}
			if(f != string.Empty) {
				Change change = Change.FromPlaces(f, numBells);
				// A rejected group, or any other character, returns an empty array.
				// FromPlaceNotation then yields an empty method, and Patch returns the source
				// unchanged.
				if(change == Change.Bad) {
					return [];
				}
				c.Add(change);
				f = string.Empty;
			}
			if(i < pn.Length) {
				if(pn[i] == '-' || pn[i] == 'x' || pn[i] == 'X') {
					c.Add(Change.FromPlaces("-", numBells));
				} else if(pn[i] != '.') {
					return [];
				}
			}
			i++;
		}
		return [.. c];
	}

	public Method FromPlaceNotation(string name, string placeNotation) {
		Method? m = methods.FirstOrDefault(m => m.Name == name && m.NumBells == numBells);
		if(m == null) {
			Change[] c = ParsePlaceNotation(placeNotation, numBells);
			m = new Method(name, numBells, c, c.Length);
			methods.Add(m);
		}
		return m;
	}

	public Method FromPlaceNotation(string placeNotation) {
		return FromPlaceNotation(placeNotation, placeNotation);
	}

	public Method DummyMethod => dummyMethod ??= FromPlaceNotation("Syntax error", "-12-12");

	public Method Patch(Method source, string newName, string pn, int offset, bool noSpill = false) {
		Change[] c = ParsePlaceNotation(pn, source.NumBells);
		return Patch(source, newName, c, offset, noSpill);
	}

	public Method Patch(Method source, string newName, Change[] patch, int offset, bool noSpill = false) {
		Method? p = methods.FirstOrDefault(m => m.Name == newName && m.NumBells == source.NumBells);
		if(p == null) {
			if(patch == null || patch.Length == 0) {
				return source;
			}
			if(offset > source.LeadLength || offset <= 0) {
				throw new ArgumentException("Offset for patching changes must be in range 1 to lead length");
			}
			// Offset is 1-based. A 3-change patch at offset 7 of an 8-change source starts at
			// index 6, so the array is max(3 + 6, 8) = 9 long.
			offset--;
			Change[] c = new Change[Math.Max(patch.Length + offset, source.Changes.Length)];
			Array.Copy(source.Changes, c, source.Changes.Length);
			Array.Copy(patch, 0, c, offset, patch.Length);
			// With noSpill the lead covers every change, including any that run past the source's
			// end.
			p = new Method(newName, source.NumBells, c, noSpill ? c.Length : source.LeadLength);
			methods.Add(p);
		}
		return p;
	}

	public Method Patch(Method source, string pn, int offset, bool noSpill = false) {
		string patchName = $"{source.Name} & ({pn}>>{offset})";
		Change[] c = ParsePlaceNotation(pn, source.NumBells);
		return Patch(source, patchName, c, offset, noSpill);
	}

	public Method Patch(Method source, Change[] patch, int offset, bool noSpill = false) {
		string pn = PlaceNotationFromChanges(patch, source.NumBells);
		// The name takes the same form as in the string overload, with the notation rebuilt from
		// the changes.
		string patchName = $"{source.Name} & ({pn}>>{offset})";
		Method? p = methods.FirstOrDefault(m => m.Name == patchName && m.NumBells == source.NumBells);
		if(p == null) {
			p = Patch(source, patchName, patch, offset, noSpill);
			methods.Add(p);
		}
		return p;
	}

	public Method Reverse(Method source) {
		string revName = "~" + source.Name;
		Method? r = methods.FirstOrDefault(m => m.Name == revName && m.NumBells == source.NumBells);
		if(r == null) {
			Change[] c = source.Changes.Reverse().ToArray();
			r = new Method(revName, source.NumBells, c, c.Length);
			methods.Add(r);
		}
		return r;
	}

	public Method Catenate(Method first, Method second, string? catName = null) {
		if(first.NumBells != second.NumBells) {
			throw new ArgumentException("Cannot concatenate Methods with different numbers of bells");
		}
		catName ??= first.Name + "+" + second.Name;
		Method? c = methods.FirstOrDefault(m => m.Name == catName && m.NumBells == first.NumBells);
		if(c == null) {
			Change[] f, g = first.Changes, h = second.Changes;
			int pos = 0; f = new Change[g.Length + h.Length];
			g.CopyTo(f.AsSpan(pos, g.Length));
			pos += g.Length;
			h.CopyTo(f.AsSpan(pos, h.Length));
			pos += h.Length;
			c = new Method(catName, first.NumBells, f, f.Length);
			methods.Add(c);
		}
		return c;
	}

	public Method? FromLibrary(MethodStore store, string name) {
		Method? m = methods.FirstOrDefault(m => m.Name == name && m.NumBells == numBells);
		if(m != null) {
			return m;
		}
		// Only the first library match is used, and it is stored under the library's own name.
		LibraryMethod? lib = store.Select(name, numBells, true).FirstOrDefault();
		if(lib != null && lib.Name != null && lib.Notation != null) {
			return FromPlaceNotation(lib.Name, lib.Notation);
		}
		return null;
	}

	public static string PlaceNotationFromChanges(Change[] changes, int numBells) {
		StringBuilder sb = new();
		bool gapNeeded = false;
		if(changes != null) {
			for(int i = 0; i < changes.Length; i++) {
				string pn = changes[i].ToString(numBells);
				// A '-' is written with no dot beside it, and a dot goes only between two place
				// groups, so "12" then "14" gives "12.14".
				if(pn == "-") {
					gapNeeded = false;
					sb.Append('-');
				} else {
					if(gapNeeded) {
						sb.Append('.');
					}
					gapNeeded = true;
					sb.Append(pn);
				}
			}
		}
		return sb.ToString();
	}
}
