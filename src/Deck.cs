/*
 * Builds a shuffled pile of card copies for one owner and hands cards out from its front. Each
 * late update it also picks an animator state and the counter text from the number of cards left.
 * The list is built lazily: any read through the Cards property while it is null runs Build, so
 * TotalCards, Draw and NextCard all work before an explicit build. Build instantiates copies of
 * every configured card, shuffles them and labels the deck with its owner. Draw and NextCard then
 * remove cards starting at index 0.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;


public class Deck : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Who owns this deck")]
    private Owner owner;

    [Header("UI")]
    [SerializeField] private TMP_Text deckOwnerText;

    [SerializeField] private TMP_Text cardCounterText;

    [Header("Unique Cards")]
    [SerializeField]
    [Tooltip("Unique color/value card to build the deck with")]
    private CardScriptableObject[] cards;

    [Tooltip("How many of each to add to the deck")]
    [SerializeField]
    private int totalOfEachCard = 7; // 52 if all colors were to be added using the unique cards

    [Tooltip("How many times to shuffle when deck is built")]
    [SerializeField]
    private int totalShuffles = 5;

    /// <summary>
    /// These four thresholds are compared from the largest down in LateUpdate, so they only pick
    /// the right image when full &gt; big &gt; medium &gt; small.
    /// </summary>
    [Tooltip("How many cards minimum need to be in the deck for this image to be shown")]
    [SerializeField] private int fullDeckTotalCards = 26;

    [Tooltip("How many cards minimum need to be in the deck for this image to be shown")]
    [SerializeField] private int bigDeckTotalCards = 15;

    [Tooltip("How many cards minimum need to be in the deck for this image to be shown")]
    [SerializeField] private int mediumDeckTotalCards = 10;

    [Tooltip("How many cards minimum need to be in the deck for this image to be shown")]
    [SerializeField] private int smallDeckTotalCards = 5;

    [Header("<<Debugger>>")]
    [SerializeField]
    [Tooltip("Current cards in the deck and order they will appear in")]
    private List<CardScriptableObject> deck;

    [SerializeField] private bool autoRebuildDeck; // during testing can auto-rebuild the deck when depleted

    private Animator animator;

    public Owner Owner => owner;

    private TMP_Text DeckOwnerText
    {
        get
        {
            if (deckOwnerText == null)
            {
                deckOwnerText = GetComponentsInChildren<TMP_Text>()
                    .Where(t => t.name == "DeckOwnerText")
                    .FirstOrDefault();
            }

            return deckOwnerText;
        }
    }

    private TMP_Text CardCounterText
    {
        get
        {
            if (cardCounterText == null)
            {
                cardCounterText = GetComponentsInChildren<TMP_Text>()
                    .Where(t => t.name == "CardCounterText")
                    .FirstOrDefault();
            }

            return cardCounterText;
        }
    }

    /// <summary>
    /// Reading this while the list is null runs Build, which creates, fills and shuffles it, so
    /// callers never get a null list back.
    /// </summary>
    private List<CardScriptableObject> Cards
    {
        get
        {
            if (deck == null)
            {
                Build(); // no need to shuffle immediately, no harm either
            }

            return deck;
        }
    }

    public int TotalCards => Cards.Count;

    private Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            return animator;
        }
    }

    private void Start()
    {
        DeckOwnerText.text = "";
    }

    private void LateUpdate()
    {
        // The first threshold met wins: with the defaults, 12 cards fail 26 and 15, pass 10, and
        // play MediumDeck. A single card plays OneCardDeck.
        if (TotalCards >= fullDeckTotalCards)
        {
            Animator.Play("FullDeck");
        }
        else if (TotalCards >= bigDeckTotalCards)
        {
            Animator.Play("BigDeck");
        }
        else if (TotalCards >= mediumDeckTotalCards)
        {
            Animator.Play("MediumDeck");
        }
        else if (TotalCards >= smallDeckTotalCards)
        {
            Animator.Play("SmallDeck");
        }
        else if (TotalCards == 1)
        {
            Animator.Play("OneCardDeck");
        }
        else
        {
            Animator.Play("EmptyDeck");
        }

        // An empty deck shows no number rather than 0.
        if (TotalCards > 0)
        {
            CardCounterText.text = $"{TotalCards}";
        }
        else
        {
            CardCounterText.text = "";
        }
    }

    public void Build()
    {
        if (deck != null)
        {
            Clear();
        }

        deck = new List<CardScriptableObject>();
        // Each unique card is copied totalOfEachCard times, so 4 unique cards with the default 7
        // give 28 cards, which are then shuffled totalShuffles times.
        foreach (CardScriptableObject card in cards)
        {
            for (int c = 0; c < totalOfEachCard; c++)
            {
                deck.Add(Instantiate(card)); // dont want to edit the original card object
            }
        }

        for (int c = 0; c < totalShuffles; c++)
        {
            Shuffle();
        }

        DeckOwnerText.text = $"{Owner}";
    }

    public void Clear()
    {
        Cards.Clear();
    }

    public void Shuffle()
    {
        // Rebuilds the list from the shuffled array, so deck refers to a new list after every
        // shuffle.
        deck = Utility.ShuffleArray(Cards.ToArray()).ToList();
    }

    public List<CardScriptableObject> Draw(int totalCards)
    {
        // Clamping keeps GetRange and RemoveRange in bounds: asking for 10 with 6 left returns all
        // 6, and a negative request returns an empty list.
        int lastCard = Mathf.Clamp(totalCards, 0, Cards.Count);
        List<CardScriptableObject> drawn = Cards.GetRange(0, lastCard);
        Cards.RemoveRange(0, lastCard);

        return drawn;
    }

    public CardScriptableObject NextCard()
    {
        // Without auto-rebuild, an empty deck makes this method return null, so callers must
        // handle a null card.
        if (autoRebuildDeck && Cards.Count < 1) // during testing, if deck is empty, auto rebuild it
        {
            Build();
            Shuffle();
        }

        // Cards come off the front, the same end Draw takes from.
        CardScriptableObject next = Cards.FirstOrDefault();
        if (next != null)
        {
            Cards.Remove(next);
        }

        return next;
    }
}
