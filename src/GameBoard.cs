/*
 * Runs the play table: the discard pile, each side's battle positions, the combo countdown slider
 * and the background sprite. Discarded cards are parented under the discard transform and kept in
 * a list whose order sets their sorting. Once the list passes its limit, the oldest card goes back
 * to the CardPool. The combo timer coroutine counts the slider down and then sets TimerIsDone for
 * callers to poll.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameBoard : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer bgRenderer;

    [Tooltip("Where cards go into after being played")]
    [SerializeField] private Transform discardXForm;


    [Header("Player Positions")]

    [Tooltip("Where to put the selected player card during the battle phase")]
    [SerializeField]
    private Transform playerStartXForm;

    [Tooltip("Where to move the player card when to fight")]
    [SerializeField]
    private Transform playerFightXForm;

    [Header("NPC Positions")]

    [Tooltip("Where to put the NPC selected card during the battle phase")]
    [SerializeField]
    private Transform npcStartXForm;

    [Tooltip("Where to move the player card when to fight")]
    [SerializeField]
    private Transform npcFightXForm;

    [Header("<<Debugger>>")]

    [Tooltip("Maximum cards allowed in discard pile before we start releasing them")]
    [SerializeField] private int maxDiscardedCards = 5; // to conserve memory

    [Tooltip("Minimum and maximum degrees to rotate the cards")]
    [SerializeField] private MinMaxFloat rotationRange;

    [SerializeField] private List<PlayingCard> discardCards;

    private CardPool pool;

    private Slider comboTimer;

    private float timerTarget;

    public Transform DiscardXForm => discardXForm;
    public Transform PlayerStartXForm => playerStartXForm;
    public Transform PlayerFightXForm => playerFightXForm;
    public Transform NPCStartXForm => npcStartXForm;
    public Transform NPCFightXForm => npcFightXForm;

    private List<PlayingCard> DiscardCards
    {
        get
        {
            if (discardCards == null)
            {
                discardCards = new List<PlayingCard>();
            }

            return discardCards;
        }
    }

    private CardPool Pool
    {
        get
        {
            if (pool == null)
            {
                pool = FindObjectOfType<CardPool>();
            }

            return pool;
        }
    }

    private Slider ComboTimer
    {
        get
        {
            if (comboTimer == null)
            {
                comboTimer = GetComponentInChildren<Slider>();
            }

            return comboTimer;
        }
    }

    private void Start()
    {
        HideComboTimer();
    }

    private void LateUpdate()
    {
        if (bgRenderer != null)
        {
            // Copied every frame, so a background change in GameManager shows up without any
            // event.
            bgRenderer.sprite = GameManager.instance.Background;
        }
    }

    public void DiscardCard(PlayingCard card)
    {
        DiscardCards.Add(card);
        card.transform.SetParent(discardXForm);

        // Must run after the add, so the new card is counted for trimming and gets the highest
        // sorting order.
        OnPileChanged();
    }

    public void DiscardCard(PlayingCard card, bool randomRotation)
    {
        DiscardCard(card);

        if (randomRotation == true)
        {
            // Rotation is around the z axis only and is set after the card is parented, so the
            // angle is local to the discard pile.
            Quaternion randomRotate = Quaternion.Euler(Vector3.forward * Random.Range(
                rotationRange.min,
                rotationRange.max));
            card.transform.localRotation = randomRotate;
        }
    }

    public void ReleaseCard(PlayingCard card, bool setActive = true)
    {
        Pool.Release(card, setActive);

        // The card goes back to the pool even if it is not in the pile; this check only guards the
        // list removal.
        if (DiscardCards.Contains(card))
        {
            DiscardCards.Remove(card);
        }
    }

    private void OnPileChanged()
    {
        // if too many cards in the discard pile, grab first one (which is on the bottom)
        // release it back into pool so next discard replaces it
        // this is done to conserve objects, shouldn't be called very much if at all
        if (DiscardCards.Count > maxDiscardedCards)
        {
            // Only one card is trimmed per call, so with the default limit of 5 the sixth discard
            // releases the oldest card and leaves 5.
            PlayingCard first = DiscardCards.First();
            Pool.Release(first, true);
            DiscardCards.Remove(first);
        }

        // go through all cards and fix sorting issues
        for (int c = 0; c < DiscardCards.Count; c++)
        {
            // Index order becomes sorting order, so the newest discard, at the end of the list,
            // renders on top.
            var card = DiscardCards[c];
            card.SortingOrder = c;
            card.SortingLayer = $"{SortingLayers.Card}";
        }
    }

    public bool TimerIsDone { get; protected set; }

    public IEnumerator ComboTimerRoutine(float time)
    {
        TimerIsDone = false;
        SetTimer(time);
        yield return new WaitForEndOfFrame();
        while (Time.time < timerTarget)
        {
            // The remaining seconds drive the slider directly: a 3 second timer started at time 10
            // shows 1.5 at time 11.5.
            float diff = timerTarget - Time.time;
            ComboTimer.value = diff;
            yield return new WaitForEndOfFrame();
        }

        TimerIsDone = true;
        ComboTimer.gameObject.SetActive(false);
    }

    public void SetTimer(float time)
    {
        timerTarget = Time.time + time;
        // Setting maxValue to the duration lets the slider start full and reach empty at the
        // target time.
        ComboTimer.maxValue = time;
        ComboTimer.value = time;
        ComboTimer.gameObject.SetActive(true);
    }

    public void HideComboTimer()
    {
        ComboTimer.value = 0f;
        ComboTimer.gameObject.SetActive(false);
    }

    public Vector3 GetStartingPosition(PlayingCard card)
    {
        // A null card falls back to the player's start position.
        return (card == null || card.Owner == Owner.Player) ? PlayerStartXForm.position : NPCStartXForm.position;
    }

    public void ClearDiscardedPile() // 'wipe' the table
    {
        // Iterates over a copy because ReleaseCard removes each card from DiscardCards during the
        // loop.
        foreach (PlayingCard card in new List<PlayingCard>(DiscardCards))
        {
            ReleaseCard(card, false); // no need to set inactive, we will be loading new cards
        }

        DiscardCards.Clear();
    }

    public void OnExitButtonClicked()
    {
        Application.Quit();
    }
}
