/*
 * Checks method lookup after importing the data folder, title normalising with its stage, and the
 * id allocator's sequences.
 */
using EvreVex;

namespace Tests;

public class EvreVexTests
{
    [Fact]
    public void SelectFindsImportedMethodsExactlyOrByPart()
    {
        MethodStore store = new();
        store.ImportXml("data");

        LibraryMethod cambridge = Assert.Single(store.Select("Cambridge Surprise Minor", 0, true));
        Assert.Equal("-36-14-12-36-14-56-14-36-12-14-36-12", cambridge.Notation);
        Assert.Empty(store.Select("Cambridge Minor", 0, true));
        // Part matching at stage 6 lists both titles; "bob" finds "Plain Bob Minor" regardless of
        // case, while "Bob Major" finds nothing.
        Assert.Equal(["Cambridge Surprise Minor", "Plain Bob Minor"], store.Select("b", 6, false).Select(m => m.Title));
        Assert.Equal("Plain Bob Minor", Assert.Single(store.Select("bob", 0, false)).Title);
        Assert.Empty(store.Select("Bob Major", 0, false));
    }

    [Fact]
    public void NormaliseTitleStripsTheStageWord()
    {
        int stage = 0;
        // The stage word is dropped and its number is returned through stage; a title without one
        // leaves stage as passed in.
        Assert.Equal("cambridgesurprise", MethodStore.NormaliseTitle("Cambridge Surprise Minor", ref stage));
        Assert.Equal(6, stage);

        stage = 5;
        Assert.Equal("grandsire", MethodStore.NormaliseTitle("Grandsire", ref stage));
        Assert.Equal(5, stage);
    }

    [Fact]
    public void IdAllocatorSequences()
    {
        IdAllocator sequential = new(), scrambled = new();

        Assert.Equal([1, 2, 3], new[] { sequential.NextIntId(), sequential.NextIntId(), sequential.NextIntId() });
        // A thousand scrambled ids must contain no repeat.
        long[] run = [.. Enumerable.Range(0, 1000).Select(_ => scrambled.NextScrambledLongId())];
        Assert.Equal(run.Length, run.Distinct().Count());
        // Once TickBasedId has been used, NextIntId refuses to run.
        sequential.TickBasedId();
        Assert.Throws<InvalidOperationException>(() => sequential.NextIntId());
    }
}
