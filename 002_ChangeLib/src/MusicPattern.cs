namespace ChangeLib;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// for counting and verifying music
/// </summary>
public class MusicPattern {
	/// <summary>
	/// contains regex for matching patterns
	/// </summary>
	private static readonly Regex rxLiePattern = new(@"^\*[0-9A-ET][0-9A-ET\.]*$", RegexOptions.Compiled),
	rxLeadPattern = new(@"^[0-9A-ET\.]*[0-9A-ET]\*$", RegexOptions.Compiled),
	rxRowPattern = new(@"^[0-9A-ET\.]+$", RegexOptions.Compiled);
	/// <summary>
	/// Position i of a row is held in nibble i of a ulong. Mask selects the nibbles that must match
	/// and Pattern holds the bells expected there.
	/// </summary>
	private readonly string pattern;

	public ulong Pattern { get; init; }

	public ulong Mask { get; init; }

	/// <summary>
	/// parses and validates a music pattern
	/// </summary>
	public static MusicPattern? ValidateAndCreate(string textPattern, int numBells) {
		// validate the Regex
		if(rxLiePattern.IsMatch(textPattern) || rxLeadPattern.IsMatch(textPattern) || rxRowPattern.IsMatch(textPattern)) {
			// ensure digits are only the ones used, and not repeated
			if(ValidatePatternDigits(textPattern, numBells)) {
				// The constructor assumes the text has passed the regex and digit checks above.
				return new MusicPattern(textPattern, numBells);
			}
		}
		return null;
	}

	private static MusicPattern? dummyPattern = null;

	/// <summary>
	/// Only the first call's bell count is used, since the result is cached in a shared static.
	/// </summary>
	public static MusicPattern DummyPattern(int nBells = 4) {
		// create a dummy pattern for music matching
		return dummyPattern ??= ValidateAndCreate("1*", nBells)!;
	}

	/// <summary>
	/// this private constructor assumes that the pattern has been validated
	/// </summary>
	private MusicPattern(string textPattern, int numBells) {
		pattern = textPattern;
		if(pattern.StartsWith('*')) {
			// pattern is matched on the last characters
			int j = numBells - pattern.Length + 1;
			for(int i = 1; i < pattern.Length; i++) {
				int d = Row.ValidChars.IndexOf(pattern[i]);
				if(d >= 0) {
					Mask |= 0xfUL << (j << 2);
					Pattern |= (ulong)d << (j << 2);
				}
				j++;
			}
			// mask out all unused digits
			for(; j < Row.ValidChars.Length; j++) {
				Mask |= 0xfUL << (j << 2);
				Pattern |= (ulong)j << (j << 2);
			}
		} else {
			for(int i = 0; i < pattern.Length; i++) {
				int d = Row.ValidChars.IndexOf(pattern[i]);
				if(d >= 0) {
					Mask |= 0xfUL << (i << 2);
					Pattern |= (ulong)d << (i << 2);
				}
			}
			// Same rule for leading or fixed patterns: unused high positions must hold their own
			// bell.
			for(int j = numBells; j < Row.ValidChars.Length; j++) {
				Mask |= 0xfUL << (j << 2);
				Pattern |= (ulong)j << (j << 2);
			}
		}
	}

	/// <summary>
	/// ensures that the bell designators do not appear twice, and only
	/// appear for valid numbers of bells
	/// </summary>
	private static bool ValidatePatternDigits(string textPattern, int numBells) {
		for(int i = 0; i < textPattern.Length; i++) {
			char c = textPattern[i];
			int d = Row.ValidChars.IndexOf(c);
			if(d >= numBells) {
				return false;
			}
			// A '.' wildcard is skipped because IndexOf gives -1. Each real bell may appear only
			// once.
			if(d >= 0 && textPattern.Count((char ch) => ch == c) > 1) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// returns true if the given row matches the mask/pattern
	/// </summary>
	public bool Matches(Row row) {
		return (row.Value & Mask) == Pattern;
	}

	public bool Matches(NumberedRow row) {
		return Matches((Row)row);
	}

	public override string ToString() {
		return pattern;
	}

	/// <summary>
	/// returns a list of music patterns, and the corresponding count of
	/// rows in the collection that contain them
	/// </summary>
	public static List<KeyValuePair<string, int>> ContainedMusic(IEnumerable<Row> rows, int numBells) {
		List<KeyValuePair<string, int>> ret = [];
		// Stages outside 4 to 12 fall back to the empty set in slot 0.
		int index = numBells < 4 || numBells > 12 ? 0 : numBells - 3;

		List<MusicPattern> music = [.. StandardMusic[index].Select(m => new MusicPattern(m, numBells))];
		int patternIdx = 0;
		// From 7 bells up, the first five patterns are only reported as present or absent. Each
		// becomes one letter of a string, with a space where no row matches, and the count is -1.
		if(numBells >= 7) {
			patternIdx = 5;
			char[] fiveHunds = ['Q', 'T', 'W', 'K', 'B'];
			for(int i = 0; i < fiveHunds.Length; i++) {
				if(!rows.Any(r => music[i].Matches(r))) {
					fiveHunds[i] = ' ';
				}
			}
			ret.Add(new KeyValuePair<string, int>(new string(fiveHunds), -1));
		}
		// The loop variable is captured by the lambda. That works only because Count runs at once,
		// inside the same iteration.
		for(; patternIdx < music.Count; patternIdx++) {
			ret.Add(new KeyValuePair<string, int>(StandardMusic[index][patternIdx], rows.Count(r => music[patternIdx].Matches(r))));
		}
		return ret;
	}

	/// <summary>
	/// the standard music pattern sets, indexed by the number of bells less three,
	/// from four bells up to twelve
	/// </summary>
	private readonly static string[][] StandardMusic = [
		[],
		[ "1324", "4321", "*4" ],
		[ "13524", "14253", "*5" ],
		[ "135246", "142536", "*56" ],
		[ "1357246", "1526374", "1275346", "7531246", "7654321", "*567", "*46", "*74", "*756", "*146", "*246", "*746" ],
		[ "13572468", "15263748", "1275346", "75312468", "87654321", "*5678", "*6578", "*678", "*5867" ],
		[ "135792468", "162738495", "123497568", "975312468", "987654321", "*6789", "*789", "*6978", "*59687", "*56789" ],
		[ "1357924680", "1627384950", "1234975680", "9753124680", "0987654321", "*567890", "*657890", "*67890" ],
		[ "13579E24680", "172839405E6", "123456E9780", "E9753124680", "E0987654321", "*890E", "*67890E", "*8E90", "*7E809" ],
		[ "13579E24680T", "172839405E6T", "123456E9780T", "E9753124680T", "TE0987654321", "*567890ET", "*657890ET", "*67890ET" ]
	];
}
