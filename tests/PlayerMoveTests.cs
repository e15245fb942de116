/*
 * Plays single moves by sending mouse messages to cards: hovering, a played card against the NPC's
 * answer, a tie, the player's combo, and a block against the NPC's combo. DealtMatch limits each
 * deck to chosen values and waits until the player may move, so who wins the first fight is known
 * in advance. Some checks read the dealer's and the pool's private lists through Match.Get.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Match;

public class PlayerMoveTests
{
    /// <summary>
    /// Hovering tints a card, so any colour other than white counts as hovered.
    /// </summary>
    private static bool Hovered(PlayingCard card) => !card.GetComponent<SpriteRenderer>().color.Equals(Color.white);

    /// <summary>
    /// The same rule as CalculateWinner, written out again so these tests can name the winner
    /// themselves.
    /// </summary>
    private static bool Beats(Value a, Value b) => (a, b) is (Value.Rock, Value.Scissor) or (Value.Scissor, Value.Paper) or (Value.Paper, Value.Rock);

    private static Match DealtMatch(Value[] player, Value[] npc)
    {
        var match = new Match(arrange: () =>
        {
            // Each deck keeps only the scene's cards of the listed values.
            Deck(Owner.NPC).Set("cards", Cards(npc));
            Deck(Owner.Player).Set("cards", Cards(player));
        });
        Assert.True(match.Run(() => State == GameState.Waiting));
        return match;
    }

    [Fact]
    public void Hover_OnlyAPlayerCard_OnlyOnThePlayersTurn()
    {
        var match = new Match();
        Assert.True(match.Run(() => Hand(Owner.Player).TotalCards > 0));
        // The hand already holds cards but dealing is still going on, so entering a card does
        // nothing.
        Send(Hand(Owner.Player).Cards[0], "OnMouseEnter"); // still dealing
        Assert.False(Hovered(Hand(Owner.Player).Cards[0]));

        Assert.True(match.Run(() => State == GameState.Waiting));
        var card = Hand(Owner.Player).Cards[0];
        // Even on the player's turn, an NPC card does not react to the mouse.
        Send(Hand(Owner.NPC).Cards[0], "OnMouseEnter");
        Assert.False(Hovered(Hand(Owner.NPC).Cards[0]));

        // Clearing first makes sure the hover sound comes from this hover.
        match.Heard.Clear();
        Send(card, "OnMouseEnter");
        // Run is used here only to record what is playing after the hover.
        match.Run(() => true);
        Assert.True(Hovered(card));
        Assert.Contains(SFXLibrary.instance.cardHover, match.Heard);
        Send(card, "OnMouseExit");
        Assert.False(Hovered(card));
    }

    [Fact]
    public void PlayACard_TheNPCAnswersWithAnotherValue_RevealsIt_Fight_AndTheRuleNamesTheWinner()
    {
        var match = new Match();
        Assert.True(match.Run(() => State == GameState.Waiting));
        var npcCards = Hand(Owner.NPC).Cards.ToList();
        var card = Hand(Owner.Player).Cards[0];

        Send(card, "OnMouseDown");
        // The NPC's card is the one that has left its hand after the click.
        var npcCard = npcCards.Single(c => !Hand(Owner.NPC).Cards.Contains(c));
        // The NPC answers with a value different from the player's card.
        Assert.NotEqual(card.Value, npcCard.Value);
        Assert.True(match.Run(() => match.Said.Contains("Fight")));
        // The NPC card is turned face up before the fight.
        Assert.Equal(npcCard.Card.Front, npcCard.GetComponent<SpriteRenderer>().sprite);

        Assert.True(match.Run(() => card.IsDefeated || npcCard.IsDefeated));
        var (winner, loser) = Beats(card.Value, npcCard.Value) ? (card, npcCard) : (npcCard, card);
        Assert.Equal("WinningCard", winner.SortingLayer);
        Assert.True(loser.IsDefeated);
        Assert.False(winner.IsDefeated);
    }

    [Fact]
    public void ATie_SpinsBothCardsOut_BackToThePool()
    {
        // Both sides hold only Rock, so the first play is a tie.
        var match = DealtMatch(new[] { Value.Rock }, new[] { Value.Rock });
        var card = Hand(Owner.Player).Cards[0];
        var npcCards = Hand(Owner.NPC).Cards.ToList();

        Send(card, "OnMouseDown");
        var npcCard = npcCards.Single(c => !Hand(Owner.NPC).Cards.Contains(c));
        Assert.True(match.Run(() => !card.gameObject.activeSelf && !npcCard.gameObject.activeSelf));
        // The two cards spin in opposite directions and leave the board, ending about 12 units out
        // on their own sides.
        Assert.Equal("SlowSpinLeft", card.GetComponent<Animator>().CurrentState);
        Assert.Equal("SlowSpinRight", npcCard.GetComponent<Animator>().CurrentState);
        Assert.Equal(-12f, card.transform.position.x, 0.01f);
        Assert.Equal(12f, npcCard.transform.position.x, 0.01f);
        // After the tie, the player's card is back in the pool's private list.
        Assert.Contains(card, Get<List<PlayingCard>>(Object.FindObjectOfType<CardPool>(), "pool"));
    }

    [Fact]
    public void ThePlayerWins_CombosMatchingCardsToThePile_AndACardMatchingNeitherDropsTheCombo()
    {
        // Rock beats Scissor, so the player's first play wins and the game enters Combo.
        var match = DealtMatch(new[] { Value.Rock, Value.Paper }, new[] { Value.Scissor });
        var hand = Hand(Owner.Player);
        Send(hand.Cards.First(c => c.Value == Value.Rock), "OnMouseDown");
        Assert.True(match.Run(() => State == GameState.Combo));

        var combo = hand.Cards.First(c => c.Value == Value.Rock);
        // A second Rock continues the combo; the dropped card differs from it in both value and
        // colour, so it matches neither.
        var dropped = hand.Cards.First(c => c.Value != combo.Value && c.Color != combo.Color);
        Send(combo, "OnMouseDown");
        Assert.True(match.Run(() => match.Said.Contains("Combo x1")));
        Assert.True(combo.IsDiscarded);
        Assert.Equal(Board.DiscardXForm, combo.transform.parent);

        Send(dropped, "OnMouseDown");
        // After a drop the announcer says Combo Dropped, then the result for one hit, followed by
        // the name of the first comboResults clip.
        Assert.True(match.Run(() => match.Said.Last() == "1 Hit Combo! Nice"));
        Assert.Contains(SFXLibrary.instance.comboDropped, match.Heard);
        Assert.Equal("Combo Dropped", match.Said[^2]);
        // The dropped card stays in the hand and is not defeated.
        Assert.Contains(dropped, hand.Cards);
        Assert.False(dropped.IsDefeated);
    }

    [Fact]
    public void TheNPCWins_ItsCombo_IsBlockedByACardThatBeatsIt_AndAWrongCardLocksThePlayerOut()
    {
        // Rock beats Scissor, so the NPC wins and starts its combo; Paper is the card that beats
        // Rock.
        var match = DealtMatch(new[] { Value.Scissor, Value.Paper }, new[] { Value.Rock });
        var hand = Hand(Owner.Player);
        Send(hand.Cards.First(c => c.Value == Value.Scissor), "OnMouseDown");
        var queued = new List<PlayingCard>();
        // queued refers to the dealer's own list, so the later check of its Count follows the
        // dealer's queue as long as the dealer keeps using that list.
        Assert.True(match.Run(() => State == GameState.Combo && (queued = Get<List<PlayingCard>>(CurrentDealer, "cardsQueued"))?.Count > 0));

        var blocked = queued[0];
        // Paper beats the queued Rock, so this card blocks it and goes to the pile.
        var blocker = hand.Cards.First(c => c.Value == Value.Paper);
        Send(blocker, "OnMouseDown");
        Assert.True(match.Run(() => blocker.IsDiscarded && blocker.transform.parent == Board.DiscardXForm));

        Assert.True(match.Run(() => queued.Count > 0));
        // Scissor loses to Rock, so playing it against the queued card locks the player out.
        Send(hand.Cards.First(c => c.Value == Value.Scissor), "OnMouseDown");
        Assert.True(match.Run(() => match.Said.Last() == "Lockout!"));
        var timer = Board.GetComponentInChildren<Slider>();
        Assert.True(timer.gameObject.activeSelf);
        // The lockout runs on the combo timer with a maximum of 1.5 seconds.
        Assert.Equal(1.5f, timer.maxValue);
        Assert.Contains(SFXLibrary.instance.lockedOut, match.Heard);

        Assert.True(match.Run(() => State != GameState.Combo));
        // The blocked NPC card goes back to the NPC's hand instead of the pile, and the combo is
        // still announced.
        Assert.Equal(Hand(Owner.NPC).transform, blocked.transform.parent);
        Assert.False(blocked.IsDiscarded);
        Assert.Contains(match.Said, s => s.StartsWith("Combo x"));
    }
}
