/*
 * Plays whole matches through the scene: the opening deal, an autoplayed match through its result
 * and the reload into the next match, a match cut short when one side runs out of cards, and the
 * rock-paper-scissors rule. Each test builds a new Match, and the assembly's tests run one at a
 * time because the scene and the singleton instances are shared.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Match;

public class MatchTests
{
    /// <summary>
    /// The three lines a match can end on; the whole-match test waits for the last announcer line
    /// to be one of them.
    /// </summary>
    private static readonly string[] MatchResults = { "Winner!", "You Lose", "No Contest" };

    [Fact]
    public void AMatchStarts_DealsElevenShuffledCardsEach_AnnouncesRoundOne_AndWaitsForThePlayer()
    {
        var match = new Match();

        Assert.True(match.Run(() => State == GameState.Waiting));
        Assert.Equal(new[] { "ROUND 1" }, match.Said);
        Assert.All(new[] { Owner.Player, Owner.NPC }, owner =>
        {
            Assert.Equal(11, Hand(owner).TotalCards);
            // Each deck starts with 63 cards, so dealing 11 to the hand leaves 52.
            Assert.Equal(63 - 11, Deck(owner).TotalCards);
            Assert.True(Hand(owner).Cards.Select(c => c.Value).Distinct().Count() > 1); // built in order, then shuffled
        });
        // Once the game is waiting for the player, every card in the player's hand has its
        // collider on and can be clicked.
        Assert.All(Hand(Owner.Player).Cards, c => Assert.True(c.EnableCollider));
    }

    [Fact]
    public void AWholeMatch_RefillsTheHands_AnnouncesEachRound_EndsWithTheResult_AndReloadsIntoTheNext()
    {
        // Autoplay lets the match play itself, so this test sends no clicks.
        var match = new Match(autoplay: true);
        var dealer = CurrentDealer;

        Assert.True(match.Run(() => match.Said.Contains("ROUND 2")));
        Assert.Equal(11, Hand(Owner.Player).TotalCards);
        Assert.Equal(11, Hand(Owner.NPC).TotalCards);

        Assert.True(match.Run(() => MatchResults.Contains(match.Said.Last())));
        var player = Hand(Owner.Player).TotalCards + Deck(Owner.Player).TotalCards;
        var npc = Hand(Owner.NPC).TotalCards + Deck(Owner.NPC).TotalCards;
        // Fewer cards left in hand and deck wins: for example 10 for the player against 14 for the
        // NPC gives Winner!, and equal counts give No Contest.
        var result = (player < npc) ? "Winner!" : (npc < player) ? "You Lose" : "No Contest";

        // The dealer object changes only after the scene reloads, so this waits for the next
        // match's ROUND 1 and not the first one.
        Assert.True(match.Run(() => CurrentDealer != dealer && match.Said.Last() == "ROUND 1"));
        // Combo and Fight lines are filtered out because how many of them appear depends on the
        // play.
        Assert.Equal(new[] { "ROUND 1", "ROUND 2", "Final Round", result, (result == "Winner!") ? "Play Again?" : "Continue?", "ROUND 1" },
            match.Said.Where(s => !s.Contains("Combo") && s != "Fight"));
    }

    [Fact]
    public void ASideOutOfCards_EndsTheMatch_Perfect_AndFewerCardsWins_AfterTheDangerOfAnEmptyDeck()
    {
        var match = new Match(arrange: () =>
        {
            // The NPC holds only Scissor cards and the player two copies of one Rock, so the
            // player wins both rounds and is out of cards after the second.
            Deck(Owner.NPC).Set("cards", Cards(Value.Scissor)).Set("totalOfEachCard", 1);
            Deck(Owner.Player).Set("cards", Cards(Value.Rock).Take(1).ToArray()).Set("totalOfEachCard", 2);
        });

        for (int round = 1; round <= 2; round++)
        {
            Assert.True(match.Run(() => State == GameState.Waiting));
            // The player's only value is Rock, so the first card always beats the NPC's Scissor.
            Send(Hand(Owner.Player).Cards[0], "OnMouseDown");
            Assert.True(match.Run(() => State != GameState.Waiting));
        }

        Assert.True(match.Run(() => match.Said.Last() == "Play Again?"));
        // The danger clip must have been heard before the end, when a deck ran empty.
        Assert.Contains(SFXLibrary.instance.danger, match.Heard);
        Assert.Equal(new[] { "ROUND 1", "ROUND 2", "Perfect!", "Winner!", "Play Again?" },
            match.Said.Where(s => !s.Contains("Combo") && s != "Fight"));
    }

    [Fact]
    public void CalculateWinner_RockBeatsScissor_ScissorBeatsPaper_PaperBeatsRock()
    {
        // The match is built only so that the dealer and the card pool exist.
        new Match();
        var cases = new[]
        {
            (Value.Rock, Value.Rock, Results.Tie), (Value.Rock, Value.Paper, Results.NPCWins), (Value.Rock, Value.Scissor, Results.PlayerWins),
            (Value.Paper, Value.Rock, Results.PlayerWins), (Value.Paper, Value.Paper, Results.Tie), (Value.Paper, Value.Scissor, Results.NPCWins),
            (Value.Scissor, Value.Rock, Results.NPCWins), (Value.Scissor, Value.Paper, Results.PlayerWins), (Value.Scissor, Value.Scissor, Results.Tie),
        };

        // Both cards are Red and taken from the pool, so only the values differ between the cases.
        foreach (var (player, npc, result) in cases)
            Assert.Equal(result, CurrentDealer.CalculateWinner(NewCard(player, CardColor.Red, Owner.Player), NewCard(npc, CardColor.Red, Owner.NPC)));
    }
}
