/*
 * Checks the library's pieces one by one: async parsing, row numbering, CRC hashing, the
 * discarding writer, place-notation changes, methods, the prover, music patterns and the
 * per-thread proof table.
 */
using ChangeLib;

namespace Tests;

public class ChangeLibTests
{
    [Fact]
    public async Task ParseAsyncRaisesParseCompletedWithTheResult()
    {
        // Six bells, then one 12-change lead repeated five times, so the single touch is 60 rows
        // long.
        ChangeLibParser parser = ChangeLibParser.Create("6;\n-16-16-16-16-16-12 * 5;\n", new StringWriter(), false);
        bool? completed = null;
        parser.ParseCompleted = ok => completed = ok;

        Assert.True(await parser.ParseAsync());
        Assert.True(completed);
        Assert.Equal(60, Assert.Single(parser.Touches!).Length);
    }

    [Fact]
    public void NumberedRowNumbersAndTenBellIndicesRoundTrip()
    {
        // Each row number, from 0 up to a fourteen-digit value, must come back unchanged through
        // FromRowNumber and then RowNumber.
        foreach (long number in new long[] { 0, 1, 719, 40319, 3628799, 20922789887999 })
            Assert.Equal(number, NumberedRow.FromRowNumber(number).RowNumber());
        // Ten-bell text writes the tenth bell as 0; each row must print back as typed and rebuild
        // to the same Value from IndexTen.
        foreach (string text in new[] { "1234567890", "2143658709", "0987654321", "3152746980" })
        {
            NumberedRow row = new(text);
            Assert.Equal(text, ((Row)row).ToString(10));
            Assert.Equal(row.Value, new NumberedRow(row.IndexTen).Value);
        }
    }

    [Fact]
    public void CrcTableAndBitByBitShiftsAgree()
    {
        // Both hashers use the same settings; Shift and ShiftNoTable must agree, and the nonzero
        // check keeps the match from being trivial.
        CrcHasher table = new(0x1021, 16, 8), bitByBit = new(0x1021, 16, 8);
        foreach (byte data in "change ringing"u8)
        {
            table.Shift(data);
            bitByBit.ShiftNoTable(data);
        }

        Assert.NotEqual(0UL, table.CheckSum);
        Assert.Equal(bitByBit.CheckSum, table.CheckSum);
    }

    [Fact]
    public void DebugTextWriterDiscardsWhatIsWritten()
    {
        using DebugTextWriter writer = new();

        writer.WriteLine("nothing keeps this");

        // The writer's stream cannot be read back and has no position, so nothing written is kept.
        Assert.False(writer.BaseStream.CanRead);
        Assert.Throws<InvalidOperationException>(() => writer.BaseStream.Position);
    }

    [Fact]
    public void PlacesMustMakeALegalChange()
    {
        // On six bells "1" is completed to "16" and "x" means "-"; "-" on five bells, "13",
        // descending "21", bell 7 and empty text all give Bad.
        Assert.Equal("16", Change.FromPlaces("1", 6).ToString(6));
        Assert.Equal("-", Change.FromPlaces("x", 6).ToString(6));
        Assert.Equal(Change.Bad, Change.FromPlaces("-", 5));
        Assert.Equal(Change.Bad, Change.FromPlaces("13", 6));
        Assert.Equal(Change.Bad, Change.FromPlaces("21", 6));
        Assert.Equal(Change.Bad, Change.FromPlaces("7", 6));
        Assert.Equal(Change.Bad, Change.FromPlaces("", 6));
        Assert.False(Change.ValidatePlaces("", 6));
    }

    [Fact]
    public void MethodFactoryParsesPatchesAndReverses()
    {
        MethodFactory factory = new(6);
        Method plain = factory.FromPlaceNotation("-16-16-16-16-16-12");

        Assert.Equal(12, plain.LeadLength);
        // Patch replaces change 12 of the 12-change lead, and 13 is past the end. Reverse reads
        // "-12.36" back to front. A bad character or a bad change leaves no changes.
        Assert.Equal("-16-16-16-16-16-14", factory.Patch(plain, "14", 12).PlaceNotation);
        Assert.Throws<ArgumentException>(() => factory.Patch(plain, "14", 13));
        Assert.Equal("36.12-", factory.Reverse(factory.FromPlaceNotation("-12.36")).PlaceNotation);
        Assert.Empty(factory.FromPlaceNotation("-1q").Changes);
        Assert.Empty(factory.FromPlaceNotation("-13").Changes);
    }

    [Fact]
    public void ProverRefusesARepeatedRowAndRollsBackALead()
    {
        Prover prover = new();
        Method plain = new MethodFactory(6).FromPlaceNotation("-16-16-16-16-16-12");

        // One lead ends at lead head 135264. Ringing its last change 12 again would bring back the
        // row before it, which is already in Rows, so the change is refused and Rows stays at 12.
        Assert.True(prover.TryMethod(plain));
        Assert.Equal("135264", prover.Leads[0].LeadHead.ToString(6));
        Assert.False(prover.TryChange(Change.FromPlaces("12", 6)));
        Assert.Equal(12, prover.Rows.Count);

        // RollBackLead removes the lead's rows as well as the lead, so the same method proves
        // again.
        prover.RollBackLead();
        Assert.Empty(prover.Rows);
        Assert.Empty(prover.Leads);
        Assert.True(prover.TryMethod(plain));
    }

    [Fact]
    public void MusicPatternsMatchRowsAndRejectBadBells()
    {
        // *56 matches rows ending 56 and 65* matches rows starting 65; a repeated bell, a bell
        // above six or two stars give null.
        MusicPattern backRounds = MusicPattern.ValidateAndCreate("*56", 6)!;

        Assert.True(backRounds.Matches(new Row("214356")));
        Assert.False(backRounds.Matches(new Row("123465")));
        Assert.True(MusicPattern.ValidateAndCreate("65*", 6)!.Matches(new Row("651234")));
        Assert.Null(MusicPattern.ValidateAndCreate("1123", 6));
        Assert.Null(MusicPattern.ValidateAndCreate("1237", 6));
        Assert.Null(MusicPattern.ValidateAndCreate("*12*", 6));
    }

    [Fact]
    public void ProofTableMarksRowsPerThread()
    {
        // The table covers every ten-bell row: about 1.6 GB, built in tens of seconds.
        ProofTable table = new();
        // Change number 88 takes ten-bell rounds to 2143658709, with every pair swapped.
        const int tenBellCross = 88;
        int thread = table.AllocThread();
        int rounds = NumberedRow.Rounds.IndexTen;

        int crossed = table.TryRow(rounds, tenBellCross, thread);
        Assert.Equal(new NumberedRow("2143658709").IndexTen, crossed);
        Assert.Equal(rounds, table.TryRow(crossed, tenBellCross, thread));
        // The third call would reach crossed again, which this thread has already reached, so it
        // returns -1.
        Assert.Equal(-1, table.TryRow(rounds, tenBellCross, thread));

        // A freed thread id is handed out again by the next AllocThread.
        table.FreeThread(thread);
        Assert.Equal(thread, table.AllocThread());
        // Every thread marker keeps clear of the changes' own slots.
        while (table.AllocThread() >= 0) { }
        // Permute needs no thread, so with every id allocated it still maps rounds to crossed.
        Assert.Equal(crossed, table.Permute(rounds, tenBellCross));
    }
}
