using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays out owned cards in a row, keeps equal values next to each other and finds combos by
/// matching value or color.
/// </summary>
public class Hand : MonoBehaviour
{
    [Tooltip("How much to shift the hand to the left for each card it has to 'center' it")]
    [SerializeField]
    private float xOffset = 0.5f;

    [Tooltip("How much to move a card towards the camera so that it renders ontop of the previous one")]
    [SerializeField]
    private float zOffset = -0.25f;

    [Tooltip("The space between the cards")]
    [SerializeField]
    private float cardOffset = 1f;


    [Tooltip("Where to deal a card to from the deck")]
    [SerializeField]
    private Transform dealXForm; // where to spawn a card


    [Tooltip("Where to deal a card to from the deck")]
    [SerializeField]
    private Transform playXForm; // where to put a card when it is being played

    [SerializeField]
    private Owner owner;

    [Header("<<Debugger>>")]
    [SerializeField]
    private List<PlayingCard> cards;



    public Transform DealXForm
    {
        get
        {
            // New cards are dealt from the last card in hand, or from dealXForm when the hand is
            // empty.
            var last = Cards.LastOrDefault();

            return last != null ? last.transform : dealXForm;
        }
    }

    public Transform PlayXForm => playXForm;

    public Owner Owner => owner;

    public List<PlayingCard> Cards
    {
        get
        {
            if (cards == null)
            {
                cards = new List<PlayingCard>();
            }

            return cards;
        }
    }

    public int TotalCards => Cards.Count;

    public PlayingCard RandomCard
    {
        get
        {
            // Returns null for an empty hand.
            if (TotalCards < 1) return null;

            int index = UnityEngine.Random.Range(0, Cards.Count);

            return Cards[index];
        }
    }

    public bool EnableColliders
    {
        set { Cards.ForEach(x => x.EnableCollider = value); }
    }

    public void Clear()
    {
        // Copy is needed because RemoveCard removes from Cards while we iterate.
        var local = new List<PlayingCard>(Cards);

        foreach (PlayingCard card in local)
        {
            // pass false (dont update hand position), since it is empty anyways
            RemoveCard(card, false);
        }

        local.Clear();
    }

    public void ResetCardStatus()
    {
        foreach (PlayingCard card in Cards)
        {
            card.IsDefeated = false; // reset win lose status
            card.OnCardModified(); // update visuals
        }
    }

    public void AddCard(PlayingCard card)
    {
        // Null cards and cards already in the hand are ignored.
        if (card == null || Cards.Contains(card)) return;

        card.IsDiscarded = false;
        Cards.Add(card);
        card.transform.SetParent(transform);

        // players cards are always face down, npc (non-player) cards are always face up
        // this makes it simple for the npc to assess the players cards, while not making the game too easy
        if (Owner == Owner.Player)
        {
            card.FaceDown();
            card.TopSideDown(); // face down, top side down = back facing player
        }
        else
        {
            card.FaceUp();
            card.TopSideUp(); // face up, top side up = front facing player
        }
        OnHandChanged();
    }

    public void RemoveCard(PlayingCard card, bool updateHandPosition = true)
    {
        // Cards not in this hand are ignored.
        if (card == null || !Cards.Contains(card)) return;

        card.IsDiscarded = true;
        Cards.Remove(card);
        card.transform.SetParent(null);
        card.SetHover(false);
        card.EnableCollider = false; // For cards being played

        if (updateHandPosition)
        {
            OnHandChanged();
        }
    }

    public void OnHandChanged()
    {
        UpdateCardsPosition();
        UpdateHandPosition();
    }

    private void UpdateHandPosition()
    {
        // Shifts left by xOffset per extra card: 4 cards with xOffset 0.5 gives x = -1.5. The
        // world x is set directly, not added to the current x.
        float handOffset = ((Cards.Count - 1) >= 0 ? (Cards.Count - 1) : 0) * xOffset;

        Vector3 position = transform.position;
        position.x = -handOffset;
        transform.position = position;
    }

    private void UpdateCardsPosition()
    {
        if (Cards.Count < 1)
        {
            return; // NEED AT LEAST 1 CARD
        }

        // sort matching card values for combos
        cards = Cards.GroupBy(c => c.Value)
            .SelectMany(x => x)
            .ToList();

        for (int c = 0; c < Cards.Count; c++)
        {
            var card = Cards[c];
            // Each later card sits zOffset closer to the camera, e.g. the third card is at z =
            // -0.5.
            float z = c * zOffset;

            card.transform.localPosition = new Vector3(c * cardOffset, 0, z);
            card.SortingOrder = c; // (-c) puts last card to the 'end' or loses z-offset
            card.SortingLayer = $"{SortingLayers.Card}"; // in case it was changed from clicking on it
        }
    }

    public List<PlayingCard> BasicCombo(PlayingCard startingCard)
    {
        if (startingCard == null || Cards.Count < 1) return new List<PlayingCard>();

        // The starting card matches itself, so a card in the hand always counts toward both lists.
        var valueMatch = Cards.Where(c => c.Value == startingCard.Value).ToList();
        var colorMatch = Cards.Where(c => c.Color == startingCard.Color).ToList();

        // return whichever one has more cards to it
        return valueMatch.Count > colorMatch.Count ? valueMatch : colorMatch;
    }

    public List<PlayingCard> MediumCombo(PlayingCard startingCard)
    {
        List<PlayingCard> totalCombo = new List<PlayingCard>();
        List<PlayingCard> exceptList = new List<PlayingCard>();

        // perform 'combo' while there are cards to perform it with
        do
        {
            // Except drops cards already collected, so the loop ends once a pass adds nothing new.
            // A null starting card returns an empty list.
            exceptList = BasicCombo(startingCard).Except(totalCombo).ToList();

            if (exceptList.Count > 0)
            {
                // use last card as starting card for the next combo
                startingCard = exceptList.Last();
            }

            totalCombo.AddRange(exceptList);

        } while (exceptList.Count > 0);

        return totalCombo;
    }
}
