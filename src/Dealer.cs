/*
 * Runs a rock-paper-scissors card match between the player and an NPC. StartGame deals both hands
 * and announces the first round. Each clicked card then drives BattleRoutine: it compares both
 * cards, animates them and gives the winning side a timed combo. During that combo the other side
 * may block. After that come the game-over check, refilling both hands from their decks and the
 * next round announcement. The `state` field gates which clicks are accepted. During combos, the
 * combo routines, ComboCardMoveRoutine and PlayerBlockRoutine coordinate through two pieces of
 * shared state: the `CardsQueued` list and each card's `WasBlocked` flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Needs one Deck and one Hand per Owner, plus a CardPool, GameBoard and AnnouncerText, in the
/// scene; the lazy properties below find them on first use and cache them.
/// </summary>
public class Dealer : MonoBehaviour
{
    /// <summary>
    /// Also the capacity that FillHand tops each hand back up to, and the retry bound when the NPC
    /// avoids matching the player's value.
    /// </summary>
    [SerializeField] [Tooltip("Total cards to deal at the start of a round. This is the maximum a hand will have")] private int totalCardsToDeal = 11;

    [Header("<<Debugging>>")]
    [SerializeField] private GameState state = GameState.Loading;
    /// <summary>
    /// When true, a random player card is clicked at the start of each round and the player's combo
    /// comes from PlayerHand.MediumCombo, and hand colliders are not re-enabled after a round.
    /// </summary>
    [SerializeField] private bool autoplay = true;

    [SerializeField] [Tooltip("Game Music")] private AudioClip music;

    [Header("Timers")]
    [SerializeField] [Tooltip("How long to wait before dealing the next card")] private float dealDelay = 0.25f;
    [SerializeField] [Tooltip("How long it takes the card to go from the dealer to the hand")] private float timeToHand = 0.3f;
    [SerializeField] [Tooltip("How long to wait before showing the NPC's card")] private float revealDelay = 0.2f;
    [SerializeField] [Tooltip("How long the spining out of the game board takes on a 'draw'")] private float drawSequenceTime = 0.3f;
    /// <summary>
    /// Length of the player's combo window; the same value also drives the board's combo timer
    /// display.
    /// </summary>
    [SerializeField] [Tooltip("How many seconds the player has during their combo state")] private float maxComboTime = 3.0f;
    /// <summary>
    /// Used both as the lockout wait and as the length of the timer shown during it.
    /// </summary>
    [SerializeField] [Tooltip("How long, in seconds, a player is locked out from blocking again")] private float lockedOutTime = 1.5f;
    /// <summary>
    /// Besides the random NPC launch gap, `min` also paces autoplay combos and the pause before NPC
    /// combo results.
    /// </summary>
    [SerializeField] [Tooltip("NPC's range delay before throwing the next card during a combo")] private MinMaxFloat npcComboDelay;
    [SerializeField] [Tooltip("How long the NPC's card takes to get to the gameboard during a combo")] private float timeToBoardDuringCombo = 0.1f;
    [SerializeField] [Tooltip("How long the NPC's card takes to get to the discarded pile during a combo")] private float timeToPileDuringCombo = 0.25f;

    /// <summary>
    /// Chooses NPCHand.BasicCombo over MediumCombo when building the NPC's combo.
    /// </summary>
    [SerializeField] private bool basicNPC;

    /// <summary>
    /// Reset to zero at the start of each combo and raised once for every combo card that reaches
    /// the discard pile, whichever side threw it.
    /// </summary>
    [SerializeField] [Tooltip("Total combos currently executed")] private int combos;
    /// <summary>
    /// Post-incremented by RoundAnnounceRoutine, so before the increment it is the index of the
    /// round clip to play.
    /// </summary>
    [SerializeField] [Tooltip("Current Round")] private int round;

    /// <summary>
    /// Number of round clips, cached in `finalRound` after the first read; IsGameOver reads that
    /// field directly, and the field is filled by the first RoundAnnounceRoutine.
    /// </summary>
    private int FinalRound => (finalRound == 0) ? finalRound = SFXLibrary.instance.rounds.clips.Length : finalRound;
    /// <summary>
    /// Cached after the first lookup; First() throws if no Deck with that owner exists.
    /// </summary>
    private Deck PlayerDeck => (playerDeck == null) ? playerDeck = FindObjectsOfType<Deck>().Where(d => d.Owner == Owner.Player).First() : playerDeck;
    private Deck NPCDeck => (npcDeck == null) ? npcDeck = FindObjectsOfType<Deck>().Where(d => d.Owner == Owner.NPC).First() : npcDeck;
    private CardPool Pool => (pool == null) ? pool = FindObjectOfType<CardPool>() : pool;
    private GameBoard GameBoard => (gameBoard == null) ? gameBoard = FindObjectOfType<GameBoard>() : gameBoard;
    private AnnouncerText AnnouncerText => (announcerText == null) ? announcerText = FindObjectOfType<AnnouncerText>() : announcerText;
    /// <summary>
    /// Combo cards currently in flight; ComboCardMoveRoutine removes each one when it finishes or
    /// is blocked, and both combo routines wait until this is empty.
    /// </summary>
    private List<PlayingCard> CardsQueued => cardsQueued ?? (cardsQueued = new List<PlayingCard>());
    /// <summary>
    /// Filled by OnCardClicked while in Combo; drained by PlayerComboRoutine on the player's combo
    /// or by PlayerBlockRoutine on the NPC's.
    /// </summary>
    private Queue<PlayingCard> PlayerComboCards => playerComboCards ?? (playerComboCards = new Queue<PlayingCard>());
    private Hand PlayerHand => (playerHand == null) ? playerHand = FindObjectsOfType<Hand>().Where(d => d.Owner == Owner.Player).First() : playerHand;
    private Hand NPCHand => (npcHand == null) ? npcHand = FindObjectsOfType<Hand>().Where(d => d.Owner == Owner.NPC).First() : npcHand;

    private GameState State => state;

    private int finalRound = 0;
    private Deck playerDeck;
    private Deck npcDeck;
    private CardPool pool;
    private GameBoard gameBoard;
    private AnnouncerText announcerText;

    private List<PlayingCard> cardsQueued;
    private Queue<PlayingCard> playerComboCards;

    private Hand playerHand;
    private Hand npcHand;

    /// <summary>
    /// Cards still held in hand plus deck; reaching zero ends the match, and the side with fewer
    /// wins.
    /// </summary>
    private int TotalPlayerCards => PlayerHand.TotalCards + PlayerDeck.TotalCards;
    private int TotalNPCCards => NPCHand.TotalCards + NPCDeck.TotalCards;

    /// <summary>
    /// Public entry point for a match.
    /// </summary>
    public void StartGame() => StartCoroutine(StartGameRoutine());
    private IEnumerator StartGameRoutine()
    {
        state = GameState.Loading;
        AudioManager.instance.PlayMusic(music);
        yield return new WaitForSeconds(1.0f);

        state = GameState.Dealing;
        // Both hands deal at once, but only the NPC deal is awaited before the round is announced.
        StartCoroutine(DealRoutine(PlayerHand, PlayerDeck));
        yield return StartCoroutine(DealRoutine(NPCHand, NPCDeck));
            
        yield return StartCoroutine(RoundAnnounceRoutine());
        
        state = GameState.Waiting;
        // RandomCard may be null for an empty hand; OnCardClicked ignores null.
        if (autoplay)
            OnCardClicked(PlayerHand.RandomCard);
    }

    /// <summary>
    /// Clears the hand and draws up to totalCardsToDeal cards, launching each flight dealDelay
    /// apart without waiting for it. Only the last flight is awaited, so with 11 cards and a 0.25 s
    /// delay the routine ends about 2.5 s plus timeToHand after it starts. If the deck runs out
    /// first, the loop breaks without awaiting the cards still in flight.
    /// </summary>
    public IEnumerator DealRoutine(Hand hand, Deck deck)
    {
        hand.Clear();

        for (int i = 0; i < totalCardsToDeal; ++i)
        {
            var cardSO = deck.NextCard();

            if (cardSO == null)
                break;

            var card = Pool.Get(cardSO, hand);

            AudioManager.instance.Play(SFXLibrary.instance.cardHover);
                
            // True only for the final index, whose flight is awaited.
            if (i >= totalCardsToDeal - 1) 
                yield return StartCoroutine(MoveCardToHandRoutine(card, hand, deck.transform));
            else
            {
                StartCoroutine(MoveCardToHandRoutine(card, hand, deck.transform));
                yield return new WaitForSeconds(dealDelay);
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// The card starts face down at the deck's position and joins the hand only once it has arrived
    /// at DealXForm.
    /// </summary>
    private IEnumerator MoveCardToHandRoutine(PlayingCard card, Hand hand, Transform xForm)
    {
        card.FaceDown();
        card.transform.position = xForm.position;
        yield return StartCoroutine(MoveCardWithSpinRoutine(card, hand.DealXForm.position, timeToHand));
        hand.AddCard(card);
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator MoveCardWithSpinRoutine(PlayingCard card, Vector3 destination, float time)
    {
        card.Spin();
        yield return StartCoroutine(MoveCardRoutine(card, destination, time));
        card.Idled();
    }

    /// <summary>
    /// Speed comes from the starting distance, so each trip lasts about `time` seconds whatever the
    /// distance. For example, 6 units in 0.3 s gives 20 units per second.
    /// </summary>
    private IEnumerator MoveCardRoutine(PlayingCard card, Vector3 destination, float time)
    {
        var dist = Vector3.Distance(card.transform.position, destination);
        var speed = dist / time;

        while (Vector3.Distance(card.transform.position, destination) > 0.01f)
        {
            card.transform.position = Vector3.MoveTowards(card.transform.position, destination, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();


            // A block stops the move where it is, without snapping to the destination, so another
            // routine can take the card over.
            if (card.WasBlocked)
                yield break;
        }

        // Snaps the last 0.01 units so the card ends exactly on the destination.
        card.transform.position = destination;
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Plays the clip for the current index, then advances. With three round clips, the first call
    /// plays clip 0 and shows "ROUND 1", and the third call plays clip 2 and shows "Final Round"
    /// because round then equals FinalRound. Passing FinalRound resets the counter to zero.
    /// </summary>
    private IEnumerator RoundAnnounceRoutine()
    {
        var source = AudioManager.instance.Play(SFXLibrary.instance.rounds, round++);

        if (round > FinalRound)
            round = 0;

        var text = (round == FinalRound) ? "Final Round" : $"ROUND {round}";
        AnnouncerText.FadeText(text);

        // The banner stays up for the length of the round clip.
        yield return new WaitForSeconds(source.clip.length);
            
        AnnouncerText.Clear();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Ignores null and NPC cards. In Waiting a click starts a battle; in Combo it queues the card
    /// for the combo or block routine. Any other state ignores it. The card's collider is turned
    /// off so it cannot be queued twice.
    /// </summary>
    public void OnCardClicked(PlayingCard card)
    {
        if (card == null || card.Owner != Owner.Player)
            return;

        switch (State)
        {
            case GameState.Waiting:
                card.EnableCollider = false;
                StartBattle(card);
                break;

            case GameState.Combo:
                card.EnableCollider = false;
                PlayerComboCards.Enqueue(card);
                AudioManager.instance.Play(card.SelectedSfx);
                break;
        }
    }

    /// <summary>
    /// Hover highlight and sound only apply to player cards while waiting for a pick.
    /// </summary>
    public void OnCardEntered(PlayingCard card)
    {
        if (card.Owner != Owner.Player)
            return;

        if (State != GameState.Waiting)
            return;

        card.SetHover(true);
        AudioManager.instance.Play(SFXLibrary.instance.cardHover);
    }

    /// <summary>
    /// Clears the highlight under the same conditions that set it.
    /// </summary>
    public void OnCardExit(PlayingCard card)
    {
        if (card.Owner != Owner.Player)
            return;

        if (State != GameState.Waiting)
            return;

        card.SetHover(false);
    }

    // Main Sequencer!!!!
    #region MainSequencer
    private void StartBattle(PlayingCard playerCard)
    {
        // Guards against a second pick in the same frame before BattleRoutine changes the state.
        if (state != GameState.Waiting)
            return;

        // The redraw on the next line is bounded by totalCardsToDeal tries, so a hand holding only
        // the player's value still ends in a tie.
        var npcCard = NPCHand.RandomCard;

        // Ensure that the npc doesn't pick the same card as the player
        for (int total = totalCardsToDeal, i = 0; npcCard.Value == playerCard.Value && i < total; ++i, npcCard = NPCHand.RandomCard) ;

        if (npcCard == null)
            return;

        StartCoroutine(BattleRoutine(playerCard, npcCard));
    }

    /// <summary>
    /// Runs one round: lock input, pull both cards from their hands, work out the result up front
    /// so sorting layers are right during the animations, fly the cards to the board, reveal the
    /// NPC card, play the fight, and resolve the result. After that it either ends the match or
    /// refills both hands, announces the next round and returns to Waiting.
    /// </summary>
    private IEnumerator BattleRoutine(PlayingCard playerCard, PlayingCard npcCard)
    {
        state = GameState.Battle;

        PlayerHand.EnableColliders = false;

        PlayerHand.RemoveCard(playerCard, true);
        NPCHand.RemoveCard(npcCard, true);

        yield return new WaitForEndOfFrame();

        var results = CalculateWinner(playerCard, npcCard);
        UpdateCardsSorting(results, playerCard, npcCard);

        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(MoveToGameBoardRoutine(playerCard, npcCard));

        yield return StartCoroutine(RevealCardRoutine(npcCard));

        yield return StartCoroutine(FightRoutine(playerCard, npcCard));

        switch (results)
        {
            case Results.Tie:
                yield return StartCoroutine(TieRoutine(playerCard, npcCard));
                break;

            case Results.NPCWins:
                yield return StartCoroutine(BattleEndSequence(npcCard, playerCard));
                // NPCCombo lasts only until NPCComboRoutine sets Combo on its first line, which
                // routes player clicks to the block queue.
                state = GameState.NPCCombo;
                yield return StartCoroutine(NPCComboRoutine(npcCard));
                break;

            case Results.PlayerWins:
                yield return StartCoroutine(BattleEndSequence(playerCard, npcCard));
                // PlayerComboRoutine sets Combo and enables colliders itself.
                yield return StartCoroutine(PlayerComboRoutine(playerCard));
                break;
        }

        yield return new WaitForEndOfFrame();

        // The match ends before any refill, so the last round's card counts decide the result.
        if (IsGameOver())
        {
            StartCoroutine(MatchOverRoutine());
            yield break;
        }

        var total = PlayerHand.TotalCards;
        var totalNPC = NPCHand.TotalCards;
        state = GameState.Dealing;


        // The hand missing more cards gets the awaited fill. For example, with capacity 11, player
        // 7 and NPC 9, the player's 4-card fill is awaited while the NPC's 2-card fill runs
        // alongside.
        if (total < totalNPC)
        {
            StartCoroutine(FillHand(NPCHand, NPCDeck));
            yield return StartCoroutine(FillHand(PlayerHand, PlayerDeck));
        }
        else
        {
            StartCoroutine(FillHand(PlayerHand, PlayerDeck));
            yield return StartCoroutine(FillHand(NPCHand, NPCDeck));
        }

        // A warning sting when either deck is empty; only a third of it is waited out.
        if (PlayerDeck.TotalCards == 0 || NPCDeck.TotalCards == 0)
        {
            var source = AudioManager.instance.Play(SFXLibrary.instance.danger);
            yield return new WaitForSeconds(source.clip.length / 3.0f);
        }

        // A second pass deals only capacity minus the current hand count, so a hand that is
        // already full gets nothing.
        StartCoroutine(FillHand(PlayerHand, PlayerDeck));
        yield return StartCoroutine(FillHand(NPCHand, NPCDeck));

        yield return StartCoroutine(RoundAnnounceRoutine());

        // Under autoplay the colliders stay off because cards are picked by code.
        if (!autoplay)
            PlayerHand.EnableColliders = true;
        state = GameState.Waiting;

        yield return new WaitForEndOfFrame();
        if (autoplay)
            OnCardClicked(PlayerHand.RandomCard);
    }

    /// <summary>
    /// Like DealRoutine but keeps the hand and deals only the shortfall; a hand of 8 with capacity
    /// 11 gets 3 cards, and a full or overfull hand gets none.
    /// </summary>
    public IEnumerator FillHand(Hand hand, Deck deck)
    {
        var total = totalCardsToDeal - hand.TotalCards;

        for (int i = 0; i < total; ++i)
        {
            var cardSO = deck.NextCard();

            if (cardSO == null)
                break;

            var card = Pool.Get(cardSO, hand);

            AudioManager.instance.Play(SFXLibrary.instance.cardHover);

            if (i >= total - 1)
                yield return StartCoroutine(MoveCardToHandRoutine(card, hand, deck.transform));
            else
            {
                StartCoroutine(MoveCardToHandRoutine(card, hand, deck.transform));
                yield return new WaitForSeconds(dealDelay);
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Both cards fly to the board over a third of the player card's select sound. The routine
    /// waits that same delay instead of awaiting the flights.
    /// </summary>
    private IEnumerator MoveToGameBoardRoutine(PlayingCard playerCard, PlayingCard npcCard)
    {
        npcCard.TopSideUp();

        yield return new WaitForEndOfFrame();

        var source = AudioManager.instance.Play(playerCard.SelectedSfx);
        var delay = source.clip.length / 3.0f;

        StartCoroutine(MoveCardWithSpinRoutine(playerCard, GameBoard.PlayerStartXForm.localPosition, delay));
        StartCoroutine(MoveCardWithSpinRoutine(npcCard, GameBoard.NPCStartXForm.localPosition, delay));

        yield return new WaitForSeconds(delay);
    }

    /// <summary>
    /// Bails out at each pause if the card was blocked meanwhile. Otherwise it spins for a quarter
    /// of the sound, then turns face up and holds for half. With a 0.8 s clip that is 0.2 s, then
    /// 0.4 s, after revealDelay.
    /// </summary>
    private IEnumerator RevealCardRoutine(PlayingCard card)
    {
        yield return new WaitForSeconds(revealDelay);

        if (card.WasBlocked)
            yield break;

        var source = AudioManager.instance.Play(card.SelectedSfx);

        card.Spin();

        float delay = source.clip.length / 4.0f;
        yield return new WaitForSeconds(delay);

        if (card.WasBlocked)
            yield break;

        card.TopSideUp();

        card.FaceUp();
        yield return new WaitForSeconds(delay * 2.0f);
    }

    /// <summary>
    /// PlayFight returns the fight cue's length. The cards wait a third of it and then descend over
    /// half of it; a 1.2 s cue gives a 0.4 s wait and a 0.6 s descent.
    /// </summary>
    private IEnumerator FightRoutine(PlayingCard playerCard, PlayingCard npcCard)
    {
        var fightTime = AnnouncerText.PlayFight();
        var delay = fightTime / 3.0f;
        var descendTime = fightTime / 2.0f;

        yield return new WaitForSeconds(delay);

        StartCoroutine(MoveCardRoutine(playerCard, GameBoard.PlayerFightXForm.localPosition, descendTime));
        yield return StartCoroutine(MoveCardRoutine(npcCard, GameBoard.NPCFightXForm.localPosition, descendTime));
    }

    /// <summary>
    /// Rock beats Scissor, Paper beats Rock and Scissor beats Paper. Equal values tie, and every
    /// other pairing, including any value not listed, counts as an NPC win. Also used to decide
    /// whether a player card blocks an NPC combo card.
    /// </summary>
    public Results CalculateWinner(PlayingCard playerCard, PlayingCard npcCard)
    {
        if (playerCard.Value == npcCard.Value)
            return Results.Tie;

        var playerWins = false;
        switch (playerCard.Value)
        {
            case Value.Rock: playerWins = npcCard.Value == Value.Scissor; break;
            case Value.Paper: playerWins = npcCard.Value == Value.Rock; break;
            case Value.Scissor: playerWins = npcCard.Value == Value.Paper; break;
        }

        if (!playerWins)
            return Results.NPCWins;

        return Results.PlayerWins;
    }

    /// <summary>
    /// The winner is drawn on the winning layer above the loser; a tie puts both on the active
    /// layer.
    /// </summary>
    private void UpdateCardsSorting(Results results, PlayingCard playerCard, PlayingCard npcCard)
    {
        switch (results)
        {
            case Results.NPCWins:
                playerCard.SortingLayer = $"{SortingLayers.LosingCard}";
                npcCard.SortingLayer = $"{SortingLayers.WinningCard}";

                break;

            case Results.PlayerWins:
                playerCard.SortingLayer = $"{SortingLayers.WinningCard}";
                npcCard.SortingLayer = $"{SortingLayers.LosingCard}";
                break;

            default:
                playerCard.SortingLayer = $"{SortingLayers.ActiveCard}";
                npcCard.SortingLayer = $"{SortingLayers.ActiveCard}";
                break;
        }
    }

    /// <summary>
    /// The cards spin in opposite directions and fly off to x = -12 and x = 12, keeping their
    /// height and depth. They are released only after drawSequenceTime, once the flights should be
    /// over.
    /// </summary>
    private IEnumerator TieRoutine(PlayingCard playerCard, PlayingCard npcCard)
    {
        AudioManager.instance.Play(playerCard.DrawSfx);
        playerCard.SlowSpin(-1);
        npcCard.SlowSpin(1);

        Vector3 outOfFrame;


        outOfFrame = new Vector3(-12.0f, playerCard.transform.position.y, playerCard.transform.position.z);
        StartCoroutine(MoveCardRoutine(playerCard, outOfFrame, drawSequenceTime));

        outOfFrame = new Vector3(12.0f, npcCard.transform.position.y, npcCard.transform.position.z);
        StartCoroutine(MoveCardRoutine(npcCard, outOfFrame, drawSequenceTime));

        yield return new WaitForSeconds(drawSequenceTime);

        GameBoard.ReleaseCard(playerCard, true);
        yield return new WaitForEndOfFrame();
        GameBoard.ReleaseCard(npcCard, true);
    }

    /// <summary>
    /// Timings come from the winner's sound. A 1.2 s clip raises the winner at 0.3 s, moves both
    /// cards to the discard pile over 0.4 s and drops the hover at 0.6 s. Discarding waits until
    /// the winner is within 0.01 of the pile.
    /// </summary>
    private IEnumerator BattleEndSequence(PlayingCard winningCard, PlayingCard losingCard)
    {
        var source = AudioManager.instance.Play(winningCard.WonSfx);
        var delay = source.clip.length / 4.0f;
        var moveTime = source.clip.length / 3.0f;

        losingCard.Defeated(true);

        yield return new WaitForSeconds(delay);
        winningCard.SetHover(true);

        AudioManager.instance.Play(SFXLibrary.instance.cardDeal);

        var destination = GameBoard.DiscardXForm.position;
        StartCoroutine(MoveCardRoutine(winningCard, destination, moveTime));
        StartCoroutine(MoveCardRoutine(losingCard, destination, moveTime));
        yield return new WaitForSeconds(delay);
        winningCard.SetHover(false);

        while (Vector3.Distance(winningCard.transform.position, destination) > 0.01f)
            yield return new WaitForEndOfFrame();

        GameBoard.DiscardCard(losingCard);
        GameBoard.DiscardCard(winningCard);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Opens a combo window of maxComboTime seconds. Each queued card must share a value or a color
    /// with the previous card, starting from the winning card. The first mismatch plays the drop
    /// sequence and closes the window. Accepted cards fly to the discard pile in parallel, and the
    /// routine waits for all of them before showing the combo count.
    /// </summary>
    private IEnumerator PlayerComboRoutine(PlayingCard winningCard)
    {
        PlayerComboCards.Clear();

        // Under autoplay the whole combo is queued at once, which replaces the queue object.
        if (autoplay)
            playerComboCards = new Queue<PlayingCard>(PlayerHand.MediumCombo(winningCard));

        state = GameState.Combo;
        PlayerHand.EnableColliders = true;

        yield return new WaitForEndOfFrame();

        var timerRoutine = GameBoard.ComboTimerRoutine(maxComboTime);
        StartCoroutine(timerRoutine);

        combos = 0;
        PlayingCard prevCard = winningCard;
        // An absolute deadline in game time; the loop polls every frame until it passes.
        var maxTime = maxComboTime + Time.time;
        while (Time.time < maxTime)
        {
            if (PlayerComboCards.Count < 1)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            var playerCard = PlayerComboCards.Dequeue();

            // For example, a red rock after a blue rock holds (same value), a blue paper after a
            // blue rock holds (same color), and a red paper after a blue rock breaks the combo.
            if ((playerCard.Value != prevCard.Value) && (playerCard.Color != prevCard.Color))
            {
                yield return ComboDroppedRoutine(playerCard);
                break;
            }

            prevCard = playerCard;
            CardsQueued.Add(playerCard);
            StartCoroutine(ComboCardMoveRoutine(playerCard));

            // Under autoplay cards are spaced out by the minimum NPC delay; manual play checks for
            // the next click every frame.
            if (autoplay)
                yield return new WaitForSeconds(npcComboDelay.min);
            else
                yield return new WaitForEndOfFrame();
        }

        StopCoroutine(timerRoutine);
        yield return new WaitForEndOfFrame();
        GameBoard.HideComboTimer();

        // Cards leave CardsQueued only when their move routine ends, so the results wait for every
        // thrown card.
        while (CardsQueued.Count > 0)
            yield return new WaitForEndOfFrame();

        state = GameState.Battle;
        PlayerHand.EnableColliders = false;

        yield return new WaitForEndOfFrame();

        // PlayComboResults returns how long to hold its text.
        var words = AnnouncerText.PlayComboResults(combos);
        yield return new WaitForSeconds(words);
        AnnouncerText.Clear();

        PlayerComboCards.Clear();
        PlayerHand.OnHandChanged();
        GameBoard.HideComboTimer();

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// The breaking card stays in the hand and is marked defeated only while the drop sound plays;
    /// the sound's clip name doubles as the banner text.
    /// </summary>
    private IEnumerator ComboDroppedRoutine(PlayingCard card)
    {
        PlayerHand.EnableColliders = false;
        card.Defeated(true);
        yield return new WaitForEndOfFrame();

        var source = AudioManager.instance.Play(SFXLibrary.instance.comboDropped);
        AnnouncerText.FadeText(source.clip.name);

        yield return new WaitForSeconds(source.clip.length);
        AnnouncerText.Clear();

        card.Defeated(false);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// During the NPC's combo, each clicked player card is checked against the oldest NPC card
    /// still in flight. A card that does not beat it causes a lockout. A winning card sets
    /// WasBlocked, which makes that NPC card's move routines stop, then discards the player's card
    /// through AttackBlocked. It runs until the state leaves Combo or NPCComboRoutine stops it.
    /// </summary>
    private IEnumerator PlayerBlockRoutine()
    {
        PlayerComboCards.Clear();
        PlayerHand.EnableColliders = true;

        while (State == GameState.Combo)
        {
            if (PlayerComboCards.Count < 1)
            {
                yield return null;
                continue;
            }

            var playerCard = playerComboCards.Dequeue();
            var npcCard = CardsQueued.FirstOrDefault();
            // With no NPC card in flight, the click is used up with no effect.
            if (npcCard == null)
                continue;

            // Did the player throw a card that wins
            if (CalculateWinner(playerCard, npcCard) != Results.PlayerWins)
            {
                PlayerHand.EnableColliders = false;
                playerCard.Defeated(true);

                AudioManager.instance.Play(playerCard.DrawSfx);
                yield return StartCoroutine(LockoutRoutine());

                playerCard.Defeated(false);
                PlayerHand.EnableColliders = true;
            }
            else   // BLOCKED!!!!!
            {
                npcCard.WasBlocked = true;
                playerHand.RemoveCard(playerCard, true);
                StartCoroutine(AttackBlocked(npcCard, playerCard, npcHand));
                yield return new WaitForEndOfFrame();
                continue;
            }
        }
    }

    /// <summary>
    /// Only the player is locked out in this code; the wait lasts lockedOutTime either way.
    /// </summary>
    private IEnumerator LockoutRoutine(bool isPlayerLockedOut = true)
    {
        AudioManager.instance.Play(SFXLibrary.instance.lockedOut);

        if (isPlayerLockedOut)
        {
            AnnouncerText.FadeText("Lockout!");
            StartCoroutine(GameBoard.ComboTimerRoutine(lockedOutTime));
        }

        yield return new WaitForSeconds(lockedOutTime);
    }

    /// <summary>
    /// Both cards go to the discard pile over half the winner's sound. Only the player's blocking
    /// card is discarded; the blocked NPC card has its flag cleared and is put back into the NPC's
    /// hand.
    /// </summary>
    private IEnumerator AttackBlocked(PlayingCard losingCard, PlayingCard winningCard, Hand losingHand)
    {
        losingCard.SortingLayer = $"{SortingLayers.LosingCard}";
        winningCard.SortingLayer = $"{SortingLayers.WinningCard}";

        var source = AudioManager.instance.Play(winningCard.WonSfx);
        StartCoroutine(MoveCardRoutine(losingCard, GameBoard.DiscardXForm.position, source.clip.length / 2.0f));
        yield return StartCoroutine(MoveCardRoutine(winningCard, GameBoard.DiscardXForm.position, source.clip.length / 2.0f));
        GameBoard.DiscardCard(winningCard);

        losingCard.WasBlocked = false;
        losingHand.AddCard(losingCard);

        yield return null;
    }

    /// <summary>
    /// Switches to Combo so player clicks become blocks, then throws the NPC's combo cards with a
    /// random gap between launches and awaits the last one. It waits until no card is left in
    /// flight before it stops blocking and announces the count.
    /// </summary>
    private IEnumerator NPCComboRoutine(PlayingCard winningCard)
    {
        state = GameState.Combo;

        yield return new WaitForEndOfFrame();

        var blockRoutine = PlayerBlockRoutine();
        StartCoroutine(blockRoutine);

        var cards = basicNPC ? NPCHand.BasicCombo(winningCard) : NPCHand.MediumCombo(winningCard);

        combos = 0;
        for (int i = 0; i < cards.Count; ++i)
        {
            var card = cards[i];

            // A rising sorting order draws each later combo card above the earlier ones.
            card.SortingOrder = i;
            card.SortingLayer = $"{SortingLayers.ActiveCard}";
            CardsQueued.Add(card);
            if (i == cards.Count - 1)
                yield return StartCoroutine(ComboCardMoveRoutine(card));
            else
            {
                StartCoroutine(ComboCardMoveRoutine(card));
                var delay = UnityEngine.Random.Range(npcComboDelay.min, npcComboDelay.max);
                yield return new WaitForSeconds(delay);
            }
        }

        while (CardsQueued.Count > 0)
            yield return new WaitForEndOfFrame();

        StopCoroutine(blockRoutine);

        yield return new WaitForSeconds(npcComboDelay.min);
        var words = AnnouncerText.PlayComboResults(combos);
        yield return new WaitForSeconds(words);
        AnnouncerText.Clear();
    }

    /// <summary>
    /// Shared by both sides. It checks WasBlocked after each step, and a blocked card only leaves
    /// CardsQueued, because AttackBlocked owns it from then on. NPC cards are revealed before
    /// flying, and player cards are already face up. A card that reaches the pile is discarded and
    /// adds one to the combo count.
    /// </summary>
    private IEnumerator ComboCardMoveRoutine(PlayingCard card)
    {
        // Player Cards are already faceup
        var isPlayer = card.Owner == Owner.Player;

        // Remove card from hand
        if (isPlayer)
            PlayerHand.RemoveCard(card, true);
        else
            NPCHand.RemoveCard(card, true);

        // Player Cards are already faced up
        yield return new WaitForEndOfFrame();
        if (card.WasBlocked)
        {
            CardsQueued.Remove(card);
            yield break;
        }

        if (isPlayer)
            card.Spin();
        else
        {
            yield return StartCoroutine(RevealCardRoutine(card));
            card.Spin();
        }

        // Did the player block me?
        if (card.WasBlocked)
        {
            CardsQueued.Remove(card);
            yield break;
        }

        var destination = (isPlayer) ? GameBoard.PlayerStartXForm.position : GameBoard.NPCStartXForm.position;
        yield return StartCoroutine(MoveCardRoutine(card, destination, timeToBoardDuringCombo));
        card.SortingLayer = $"{SortingLayers.ActiveCard}";

        yield return new WaitForEndOfFrame();

        if (card.WasBlocked)
        {
            CardsQueued.Remove(card);
            yield break;
        }

        yield return StartCoroutine(MoveCardRoutine(card, GameBoard.DiscardXForm.position, timeToPileDuringCombo));

        if (card.WasBlocked)
        {
            CardsQueued.Remove(card);
            yield break;
        }

        if (CardsQueued.Contains(card))
            CardsQueued.Remove(card);


        GameBoard.DiscardCard(card, true);

        yield return new WaitForEndOfFrame();

        // The post-increment picks the clip for the count before this card, so the first card
        // plays clip 0 and shows 1.
        var audioSource = AudioManager.instance.Play(SFXLibrary.instance.combos, combos++);
        AnnouncerText.ShowCombo(combos);
        yield return new WaitForSeconds(audioSource.clip.length / 3.0f);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// True after the final round's battle, or when either side has no cards left in hand or deck.
    /// </summary>
    private bool IsGameOver()
    {
        if (round == finalRound)
            return true;

        return (TotalPlayerCards == 0 || TotalNPCCards == 0);
    }

    /// <summary>
    /// Unless the result is a tie, the death sound plays first. "Perfect!" is added when a side
    /// emptied out completely. The result and prompt each hold for their clip's length, then the
    /// active scene reloads by build index to restart.
    /// </summary>
    private IEnumerator MatchOverRoutine()
    {
        var results = GetMatchResults();
        string text = "";
        AudioSource src = null;

        if (results != Results.Tie)
        {
            src = AudioManager.instance.Play(SFXLibrary.instance.death);
            yield return new WaitForSeconds(src.clip.length);
        }

        if (TotalPlayerCards == 0 || TotalNPCCards == 0)
        {
            text = "Perfect!";
            src = AudioManager.instance.Play(SFXLibrary.instance.perfect);
            AnnouncerText.FadeText(text);
            yield return new WaitForSeconds(src.clip.length);
        }

        switch (results)
        {
            case Results.Tie:
                text = "No Contest";
                src = AudioManager.instance.Play(SFXLibrary.instance.noContest);
                break;

            case Results.NPCWins:
                text = "You Lose";
                src = AudioManager.instance.Play(SFXLibrary.instance.youLose);
                break;

            case Results.PlayerWins:
                text = "Winner!";
                src = AudioManager.instance.Play(SFXLibrary.instance.winner);
                break;
        }

        AnnouncerText.FadeText(text);
        yield return new WaitForSeconds(src.clip.length);

        text = (results == Results.PlayerWins) ? "Play Again?" : "Continue?";
        src = (results == Results.PlayerWins) ? 
            AudioManager.instance.Play(SFXLibrary.instance.playAgain) 
            : AudioManager.instance.Play(SFXLibrary.instance.continueSfx);

        AnnouncerText.FadeText(text);
        yield return new WaitForSeconds(src.clip.length);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// The side holding fewer cards wins. Player 3 against NPC 7 gives PlayerWins, and equal counts
    /// stay a Tie.
    /// </summary>
    private Results GetMatchResults()
    {
        var results = Results.Tie;

        if (TotalNPCCards < TotalPlayerCards)
            results = Results.NPCWins;

        if (TotalPlayerCards < TotalNPCCards)
            results = Results.PlayerWins;

        return results;
    }
    #endregion
}
