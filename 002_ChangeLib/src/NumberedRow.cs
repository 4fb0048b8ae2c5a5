namespace ChangeLib;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// local version of row; a simpler version for the touch prover.
///
/// Representation: nibblewise; nibble i holds the number of earlier
/// positions that hold a bell larger than the bell at position i.
/// Row numbers and ten-bell indices are derived from this code.
/// </summary>
public struct NumberedRow {
	/// <summary>
	/// Rounds holds every valid character in order, so all nibbles are zero.
	/// </summary>
	public static NumberedRow Rounds = new(Row.ValidChars);

	private ulong code;

	public ulong Value {
		readonly get => code;
		private set => code = value;
	}

	/// <summary>
	/// the lowest bit of every nibble, used for borrows in PermuteBy
	/// </summary>
	private readonly static ulong carryMask = 0x1111111111111111UL;

	public NumberedRow(ulong value) {
		Value = value;
	}

	public NumberedRow(int index10) {
		code = 0UL;
		IndexTen = index10;
	}

	public NumberedRow() {
		Value = 0;
	}

	public NumberedRow(string s) {
		code = 0UL;
		FromStr(s);
	}

	private void FromStr(string str) {
		Validate(str);
		int[] nums = new int[Row.ValidChars.Length];
		// Positions past the string keep their own bell, so the code matches rounds beyond the
		// given stage.
		for(int i = Row.ValidChars.Length - 1; i >= str.Length; i--) {
			nums[i] = i;
		}
		for(int i = str.Length - 1; i >= 0; i--) {
			nums[i] = CharToDigit(str[i]);
		}
		FromRowIndices(nums);
	}

	/// <summary>
	/// builds the nibble code from the bells in each position
	/// </summary>
	private void FromRowIndices(int[] nums) {
		Value = 0;
		// Nibble 0 is always zero, since no position comes before it. For the row 2,1,3 the code
		// is 0,1,0.
		for(int i = Row.ValidChars.Length - 1; i > 0; i--) {
			int c = nums.Take(i).Count(v => v > nums[i]);
			Value |= (ulong)c << (i << 2);
		}
	}

	public NumberedRow(Row row) {
		code = 0UL;
		// Sixteen positions is one per nibble of the 64-bit value.
		int[] nums = new int[Row.ValidChars.Length];
		for(int i = 0; i < nums.Length; i++) {
			nums[i] = (int)(row.Value >> (i << 2)) & 0xf;
		}
		FromRowIndices(nums);
	}

	/// <summary>
	/// converts to a Row
	/// </summary>
	public static implicit operator Row(NumberedRow row) {
		List<int> v = row.RowFromValue();
		ulong val = 0UL;
		for(int i = Row.ValidChars.Length - 1; i >= 0; i--) {
			val |= (ulong)v[i] << (i << 2);
		}
		return new Row(val);
	}

	private static int CharToDigit(char c) {
		int d = Row.ValidChars.IndexOf(c);
		if(d >= 0) {
			return d;
		}
		throw new ArgumentException($"Invalid digit '{c}' in row");
	}

	private static void Validate(string str) {
		// A row of n bells must contain each of the first n characters exactly once.
		ReadOnlySpan<char> valid = Row.ValidChars.AsSpan(0, str.Length);
		for(int i = 0; i < valid.Length; i++) {
			char c = valid[i];
			if(str.Count(sc => sc == c) != 1) {
				throw new ArgumentException("Badly formed row: " + str);
			}
		}
	}

	/// <summary>
	/// this is the row of the bells in the positions that the
	/// logical row has digits
	/// </summary>
	private readonly List<int> RowFromValue() {
		List<int> ret = [.. Enumerable.Range(0, Row.ValidChars.Length)];
		for(int bitPos = Row.ValidChars.Length - 1; bitPos >= 0; bitPos--) {
			// Each position's bell is taken back out of the list, counting down from the right.
			// The nibble says how far to the left of that position it lies.
			int insertionPoint = bitPos - ((int)(Value >> (bitPos << 2)) & 0xf);
			int n = ret[insertionPoint];
			ret.RemoveAt(insertionPoint);
			// insert to the right of the digit removed
			ret.Insert(bitPos, n);
		}
		return ret;
	}

	/// <summary>
	/// convert to string of defined length
	/// </summary>
	public override readonly string ToString() {
		return ToString(Row.ValidChars.Length);
	}

	/// <summary>
	/// convert to string of defined length
	/// </summary>
	public readonly string ToString(int numBells) {
		if(numBells <= 0 || numBells > Row.ValidChars.Length) {
			throw new ArgumentException($"Argument  out of range");
		}
		List<int> nums = RowFromValue();
		StringBuilder sb = new();
		foreach(int i in nums.Take(numBells)) {
			sb.Append(Row.ValidChars[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// applies a change to the row, working directly on the nibble code
	/// </summary>
	public readonly NumberedRow PermuteBy(Change ch) {
		// decrement all lexicon bits in the change's Up group
		// when they are non-zero, to the right
		ulong bitsToSubtract = Value >> 4 & ch.Up;
		// Nibble arithmetic decrements the Up nibbles. The low bit of each Down nibble acts as a
		// borrow, so borrows between adjacent nibbles happen with no per-position loop.
		ulong bits = carryMask & ch.Down;
		ulong upDigits = Value & ch.Up;
		ulong borrowBits = upDigits + bits - bitsToSubtract & bits;
		upDigits = (upDigits << 4) + borrowBits;
		borrowBits ^= bits;
		bitsToSubtract -= borrowBits >> 4;
		return new NumberedRow(Value & ch.Place | bitsToSubtract | upDigits);
	}

	/// <summary>
	/// calculates the row number of the row, from Rounds
	/// </summary>
	public readonly long RowNumber() {
		int n;
		// The radix is picked from the highest nonzero nibble, but rows that differ only in lower
		// nibbles still get the same number. Nibble k is a digit in base k+1.
		if((Value & 0xffffffff00000000UL) == 0) {
			n = 8;
		} else if((Value & 0xffffff0000000000UL) == 0) {
			n = 10;
		} else if((Value & 0xffff000000000000UL) == 0) {
			n = 12;
		} else {
			n = 16;
		}
		long ret = 0;
		while(n > 1) {
			ret *= n;
			ret += (int)(Value >> (--n << 2)) & 0xf;
		}
		return ret;
	}

	public static long Factorial(int num) {
		if(num > 16 || num <= 0) {
			throw new ArgumentException("Factorials held for 1 .. 16");
		}
		return factorials[num];
	}

	/// <summary>
	/// calculates the row for the given number
	/// </summary>
	public static NumberedRow FromRowNumber(long rowNumber) {
		ulong val = 0UL;
		int bellPosition = 15;
		// The highest position is the largest one whose factorial does not exceed the number. Each
		// digit is then the quotient at that position.
		while(bellPosition > 0 && rowNumber < factorials[bellPosition]) {
			bellPosition--;
		}
		while(bellPosition > 0) {
			long rem;
			long multiplier = Math.DivRem(rowNumber, factorials[bellPosition], out rem);
			rowNumber = rem;
			val |= (ulong)multiplier << ((bellPosition--) << 2);
		}
		return new NumberedRow(val);
	}

	private readonly static long[] factorials = [
		/* 0! */ 1L, // not used, but added anyway
        /* 1! */ 1L,
		/* 2! */ 2L,
		/* 3! */ 6L,
		/* 4! */ 24L,
		/* 5! */ 120L,
		/* 6! */ 720L,
		/* 7! */ 5040L,
		/* 8! */ 40320L,
		/* 9! */ 362880L,
		/* 10! */ 3628800L,
		/* 11! */ 39916800L,
		/* 12! */ 479001600L,
		/* 13! */ 6227020800L,
		/* 14! */ 87178291200L,
		/* 15! */ 1307674368000L,
		/* 16! */ 20922789888000L,
	];

	/// <summary>
	/// These tables split a combined index back into two digits. For example, entry i + j*7 of
	/// sevenNines holds (i, j).
	/// </summary>
	readonly private static int[,] sevenNines, threeFives, sixTens;

	static NumberedRow() {
		// for conversion to/from indices
		sevenNines = new int[7 * 9, 2];
		for(int i = 0; i < 7; i++) {
			for(int j = 0; j < 9; j++) {
				sevenNines[i + j * 7, 0] = i;
				sevenNines[i + j * 7, 1] = j;
			}
		}
		threeFives = new int[3 * 5, 2];
		for(int i = 0; i < 3; i++) {
			for(int j = 0; j < 5; j++) {
				threeFives[i + j * 3, 0] = i;
				threeFives[i + j * 3, 1] = j;
			}
		}
		sixTens = new int[6 * 10, 2];
		for(int i = 0; i < 6; i++) {
			for(int j = 0; j < 10; j++) {
				sixTens[i + j * 6, 0] = i;
				sixTens[i + j * 6, 1] = j;
			}
		}
	}

	/// <summary>
	/// The index packs nibbles 1 to 9 of a ten-bell row into 22 bits, below 0x400000. It is -1 when
	/// bells above the tenth have moved.
	/// </summary>
	public int IndexTen {
		readonly get {
			// only rows with the bells beyond the tenth in place
			// have an index
			if((Value & 0xffffff0000000000UL) != 0) {
				return -1;	// can't be converted
			}
			// bits[21:19] from nibbles 1 and 3
			int msb = ((int)(Value >> 4) & 0x1) << 21 | ((int)(Value >> 12) & 0x3) << 19;
			// bits[18:15] from nibbles 2 and 4, in [0..14]
			int n = ((int)(Value >> 16) & 0x7);
			int rb7 = ((int)(Value >> 24) & 0x7);
			// Nibbles 2 and 4 are joined as n4*3 + n2, giving a range of 0 to 14.
			int c = msb | ((int)(Value >> 8) & 0x3) + n + (n << 1) << 15 | ((int)(Value >> 28) & 0x7) << 12;
			// bits[11:6] from nibbles 6 and 8, in [0..62]
			n = ((int)(Value >> 32) & 0xf);
			// Nibbles 6 and 8 are joined as n8*7 + n6, giving a range of 0 to 62.
			c |= rb7 + (n << 3) - n << 6;
			// bits[5:0] from nibbles 5 and 9, in [0..59]
			n = ((int)(Value >> 36) & 0xf);
			// Nibbles 5 and 9 are joined as n9*6 + n5, giving a range of 0 to 59.
			c |= ((int)(Value >> 20) & 0x7) + (n << 1) + (n << 2);
			return c;
		}
		// This undoes the getter's packing field by field, using the split tables.
		init {
			int value10 = value & 0x3F;
			Value = (UInt64)sixTens[value10, 1] << 36;
			Value |= (UInt64)sixTens[value10, 0] << 20;
			value10 = (value >> 6) & 0x3F;
			Value |= (UInt64)sevenNines[value10, 1] << 32;
			Value |= (UInt64)sevenNines[value10, 0] << 24;
			Value |= (UInt64)(value & 0x7000) << 16;
			value10 = (value >> 15) & 0xF;
			Value |= (UInt64)threeFives[value10, 1] << 16;
			Value |= (UInt64)threeFives[value10, 0] << 8;
			Value |= (UInt64)(value & 0x180000) >> 7;
			Value |= (UInt64)(value & 0x200000) >> 17;
		}
	}
}
