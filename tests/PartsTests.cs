/*
 * Calls the parts' public methods directly and reads their private state through Match.Get,
 * stepping a single frame wherever a part needs one to update what it shows.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Match;

// Deck, Hand and GameBoard in the scene, before the match deals its first card
public class PartsTests
{
    [Fact]
    public void Deck_ShowsItsOwnerCountAndSize_DrawsFromTheTop_AndRebuildsWhenEmpty()
    {
        new Match();
        var deck = Deck(Owner.Player);
        var texts = deck.GetComponentsInChildren<TMP_Text>();
        Assert.Equal("Player", texts.Single(t => t.name == "DeckOwnerText").text);

        // The deck's private draw order gives the top four cards: Draw(3) must return the first
        // three, in order, and NextCard the fourth.
        var top = Get<List<CardScriptableObject>>(deck, "deck").Take(4).ToList();
        Assert.Equal(top.Take(3), deck.Draw(3));
        Assert.Equal(top[3], deck.NextCard());

        // Each step draws the deck down to the given total and lets one frame pass; the deck then
        // plays the named animation state, for example SmallDeck at 6 cards, and the counter shows
        // the total, or nothing at zero.
        foreach (var (total, size) in new[] { (59, "FullDeck"), (20, "BigDeck"), (12, "MediumDeck"), (6, "SmallDeck"), (1, "OneCardDeck"), (0, "EmptyDeck") })
        {
            // At the empty step it asks for five cards more than remain, so with 1 card left it
            // asks for 6 and Count shows that only 1 is returned.
            Assert.Equal(deck.TotalCards - total, deck.Draw(deck.TotalCards - total + ((total == 0) ? 5 : 0)).Count);
            PlayerLoop.Frame();
            Assert.Equal(size, deck.GetComponent<Animator>().CurrentState);
            Assert.Equal((total > 0) ? $"{total}" : "", texts.Single(t => t.name == "CardCounterText").text);
        }

        // An empty deck without rebuilding gives null; with autoRebuildDeck on, the next draw
        // refills all 63 cards and takes one, leaving 62.
        Assert.Null(deck.NextCard());
        deck.Set("autoRebuildDeck", true);
        Assert.NotNull(deck.NextCard());
        Assert.Equal(62, deck.TotalCards);
    }

    [Fact]
    public void Hand_LaysOutCardsGroupedByValueAndCentred_ChainsCombos_AndResetsDefeatedCards()
    {
        new Match();
        var hand = Hand(Owner.Player);
        // The cards are added as Rock, Paper, Scissor, Rock, but the hand puts the second Rock
        // next to the first.
        foreach (var (value, color) in new[] { (Value.Rock, CardColor.Red), (Value.Paper, CardColor.Red), (Value.Scissor, CardColor.Red), (Value.Rock, CardColor.Blue) })
            hand.AddCard(NewCard(value, color, Owner.Player));
        var (rockRed, rockBlue, paperRed, scissorRed) = (hand.Cards[0], hand.Cards[1], hand.Cards[2], hand.Cards[3]);

        Assert.Equal(new[] { Value.Rock, Value.Rock, Value.Paper, Value.Scissor }, hand.Cards.Select(c => c.Value));
        // Cards sit one unit apart from 0 to 3, and the hand moves to -1.5, half that span to the
        // left, so the row is centred.
        Assert.Equal(new[] { 0f, 1f, 2f, 3f }, hand.Cards.Select(c => c.transform.localPosition.x));
        Assert.Equal(-1.5f, hand.transform.position.x);

        // For the Blue Rock the result is both Rocks; for the Red Rock it is the three Red cards,
        // without the Blue Rock.
        Assert.Equal(new[] { rockRed, rockBlue }, hand.BasicCombo(rockBlue));
        Assert.Equal(new[] { rockRed, paperRed, scissorRed }, hand.BasicCombo(rockRed));
        var played = NewCard(Value.Paper, CardColor.Blue, Owner.Player);
        // The played Blue Paper is not in the hand, yet the result holds all four hand cards, with
        // the Blue Rock first.
        Assert.Equal(new[] { rockBlue, rockRed, paperRed, scissorRed }, hand.MediumCombo(played));

        // A defeated card gets back both its state and its white tint from ResetCardStatus.
        rockRed.Defeated(true);
        hand.ResetCardStatus();
        Assert.False(rockRed.IsDefeated);
        Assert.Equal(Color.white, rockRed.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void GameBoard_CapsThePile_TurnsAndClearsIt_TimesCombos_ShowsTheBackground_PlacesCards_AndExits()
    {
        var match = new Match();
        var board = Board;
        var cards = Enumerable.Range(0, 6).Select(_ => NewCard(Value.Rock, CardColor.Red, Owner.NPC)).ToList();
        cards.ForEach(c => board.DiscardCard(c, true));

        // Only five cards stay on the pile: the first is hidden when the sixth arrives, and the
        // others take sorting orders 0 to 4 from the bottom up.
        Assert.False(cards[0].gameObject.activeSelf);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, cards.Skip(1).Select(c => c.SortingOrder));
        Assert.All(cards.Skip(1), c =>
        {
            Assert.Equal(board.DiscardXForm, c.transform.parent);
            Assert.Equal("Card", c.SortingLayer);
            // Each card on the pile is tilted by an angle other than zero and within 30 degrees
            // either way.
            Assert.InRange(c.transform.localRotation.eulerAngles.z, -30f, 30f);
            Assert.NotEqual(0f, c.transform.localRotation.eulerAngles.z);
        });

        board.ClearDiscardedPile();
        // Clearing sends the pile back to the pool: the next six cards taken are the same objects
        // in the same order, now Blue Paper and no longer tilted.
        Assert.Equal(cards, cards.Select(_ => NewCard(Value.Paper, CardColor.Blue, Owner.Player)));
        Assert.All(cards, c => Assert.Equal(0f, c.transform.localRotation.eulerAngles.z));

        Assert.Equal(board.PlayerStartXForm.position, board.GetStartingPosition(cards[0]));
        // A null card gets the player's starting position.
        Assert.Equal(board.PlayerStartXForm.position, board.GetStartingPosition(null));
        Assert.Equal(board.NPCStartXForm.position, board.GetStartingPosition(NewCard(Value.Rock, CardColor.Red, Owner.NPC)));

        var timer = board.GetComponentInChildren<Slider>();
        Assert.False(timer.gameObject.activeSelf);
        // A one-second timer: halfway through, the slider reads about 0.5, and TimerIsDone must
        // become true within another second, after which the slider is hidden again.
        board.StartCoroutine(board.ComboTimerRoutine(1f));
        Assert.True(timer.gameObject.activeSelf);
        match.Run(() => false, 0.5f);
        Assert.InRange(timer.value, 0.4f, 0.6f);
        Assert.True(match.Run(() => board.TimerIsDone, 1f));
        Assert.False(timer.gameObject.activeSelf);
        // The board shows the background sprite held by GameManager.
        Assert.Equal(GameManager.instance.Background, board.GetComponentInChildren<SpriteRenderer>().sprite);

        // After the exit button, running ten more seconds leaves Time.time where it was.
        board.OnExitButtonClicked();
        var time = Time.time;
        match.Run(() => false, 10f);
        Assert.Equal(time, Time.time);
    }
}
