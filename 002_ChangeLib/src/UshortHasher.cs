namespace ChangeLib;

public class UshortHasher
{
    private readonly int initVal;
    /// <summary>
    /// Starts at 0 rather than initVal, so every CrcFor overload that uses the register calls Reset
    /// first.
    /// </summary>
    private int shiftReg;
    private readonly int polynomial;
    private readonly ushort[] shiftTable;

    public UshortHasher(int poly = 0x9e37, int startVal = 0xffff)
    {
        initVal = startVal;
        shiftReg = 0;
        polynomial = poly;
        const int tableSize = 1 << 16;
        shiftTable = new ushort[tableSize];

        // Fill the shift table which computes the CRC shift, 16 bits at a time.
        // This only needs to run once per hasher instance and
        // is independent of the number of rows hashed.
        for (int dividend = 0; dividend < tableSize; dividend++)
        {
            int remainder = dividend;

            for (int bit = 0; bit < 16; bit++)
            {
                remainder <<= 1;
                // After the shift, bit 16 (value tableSize) is the bit pushed out of the 16-bit
                // register; when it is set, the polynomial is folded back in.
                if ((remainder & tableSize) != 0)
                {
                    remainder ^= polynomial;
                }
            }

            // The cast keeps the low 16 bits, dropping the bit-16 carry that the xor may leave.
            shiftTable[dividend] = (ushort)remainder;
        }
    }

    public void Reset()
    {
        shiftReg = initVal;
    }

    public ushort CrcFor(ulong value)
    {
        // This overload never touches the table or the register; it folds the high bits into the
        // low 16 with two xor-shifts and truncates.
        value ^= value >> 31;
        value ^= value >> 18;
        return (ushort)value;
    }

    public ushort CrcFor(uint value)
    {
        // Feeds the high half first, then the low half; the result is the same for every call with
        // the same value because the register is reset.
        Reset();
        // Each call builds a lookup that advances the 16-bit register by one full 16-bit word, so
        // this loop is Paths[0..65535] and runs once per instance whatever is hashed later.
        shiftReg = shiftTable[shiftReg] ^ ((int)value >>> 16);
        return (ushort)(shiftTable[shiftReg] ^ value);
    }

    public ushort CrcFor(IEnumerable<ushort> values)
    {
        // An empty sequence returns initVal truncated to 16 bits.
        Reset();
        foreach (ushort value in values)
        {            
            shiftReg = shiftTable[shiftReg] ^ value;
        }

        return (ushort)shiftReg;
    }
}
