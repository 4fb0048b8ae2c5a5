/*
 * Computes a CRC of order len (4 to 64 bits) over data fed in chunks of chunkSize bits. Only the
 * low chunkSize bits of each value are taken, most significant first. The constructor precomputes
 * a table of 2^chunkSize remainders. Shift uses that table to do a whole chunk per call, while
 * ShiftNoTable does the same shift, feed-in and reduce steps one bit at a time. The running
 * register is the only mutable state, and CheckSum reads it masked to len bits.
 */
namespace ChangeLib;

public class CrcHasher
{
    private readonly ulong polynomial;
    private readonly int length;
    private readonly int bitsPerShift;
    private ulong shiftReg;
    private readonly ulong msb;
    private readonly ulong mask;
    private readonly ulong dataMask;
    private readonly ulong[] shiftTable;

    public CrcHasher(ulong poly, int len, int chunkSize)
    {
        if (len < 4 || len > 64)
        {
            throw new ArgumentException("Only polynomials from order 4 to 64 supported");
        }
        msb = 1UL << (len - 1);
        // Builds the len-bit mask from msb so that 1UL << 64 is never needed. For len 16 the mask
        // is 0xFFFF, and for len 64 all bits are set.
        mask = msb | (msb - 1);
        dataMask = (1UL << chunkSize) - 1;
        shiftReg = 0;
        polynomial = poly & mask;
        length = len;
        this.bitsPerShift = chunkSize;
        if (bitsPerShift > 20 || bitsPerShift <= 0)
        {
            throw new ArgumentException("Chunk size size from 1 to 20 bits per shift");
        }
        // A chunk equal to len is allowed. A larger one would push data bits past the top of the
        // register within one shift.
        if (bitsPerShift > len)
        {
            throw new ArgumentException("Shifted chunk size must be < the order of the polynomial");
        }

        // Build CRC shift lookup table
        shiftTable = new ulong[1 << bitsPerShift];
        // Entry i is the remainder left after shifting i, placed in the top chunk bits, through
        // chunkSize zero bits. For len 16 and chunk 8, i = 1 starts at 0x0100 and reaches the msb
        // after 7 shifts; the 8th shift reduces it, so the entry is the polynomial itself.
        for (int i = 0; i < shiftTable.Length; i++)
        {
            // Do a one bit shift for each bit in the chunk, shifting in zero-bits
            ulong dataChunk = (ulong)i << (length - bitsPerShift);
            for (int s = 0; s < bitsPerShift; s++)
            {
                if ((dataChunk & msb) != 0UL)
                {
                    dataChunk = (dataChunk << 1) ^ polynomial;
                }
                else
                {
                    dataChunk <<= 1;
                }
            }
            shiftTable[i] = dataChunk & mask;
        }
    }

    public void Shift(ulong data)
    {
        // Get high bits
        ulong h = (shiftReg >> (length - bitsPerShift)) & dataMask;
        shiftReg <<= bitsPerShift;
        shiftReg |= data & dataMask;
        // Applies in one step all the reductions that those departing top bits would have caused
        // one bit at a time.
        shiftReg ^= shiftTable[h];
    }

    public void ShiftNoTable(ulong data)
    {
        for (var i = bitsPerShift - 1; i >= 0; i--)
        {
            var topShiftBit = shiftReg & msb;
            shiftReg <<= 1;
            if ((data & (1UL << i)) != 0)
            {
                shiftReg++;
            }
            if (topShiftBit != 0)
            {
                shiftReg ^= polynomial;
            }
        }
    }

    /// <summary>
    /// Bits above len can build up in the register, so they are masked off here.
    /// </summary>
    public ulong CheckSum => (shiftReg & mask);
}
