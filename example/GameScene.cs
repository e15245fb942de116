/*
 * Builds the whole scene in code on each load: managers, a board with named child positions, nine
 * card definitions shared by both decks, a deck and a hand for each owner, and the dealer. Set
 * fills private serialized fields by reflection and returns its target so that calls chain. Child
 * places each part as an offset from its parent.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The host's part: builds the one scene as Unity would load it from the scene file,
// setting the serialized fields as the scene holds them. Art is blank, sounds are silent.
public static class GameScene
{
    public static void Build()
    {
        // AddComponent has already run Awake by the time Set runs, so a component's Awake still
        // sees its own fields at their defaults; from Start on they hold the values given here.
        new GameObject("GameManager").AddComponent<GameManager>().Set("background", new Sprite { name = "Background" });
        new GameObject("AudioManager").AddComponent<AudioManager>();
        BuildSFXLibrary();
        new GameObject("AnnouncerText", typeof(TMP_Text)).AddComponent<AnnouncerText>();
        new GameObject("CardPool").AddComponent<CardPool>();

        var board = new GameObject("GameBoard").AddComponent<GameBoard>();
        board.Set("bgRenderer", Child(board, "Background", 0f, 0f, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>())
            .Set("discardXForm", Child(board, "DiscardPile", 6f, 0f))
            .Set("playerStartXForm", Child(board, "PlayerStart", 0f, -1.2f))
            .Set("playerFightXForm", Child(board, "PlayerFight", 0f, -0.4f))
            .Set("npcStartXForm", Child(board, "NPCStart", 0f, 1.2f))
            .Set("npcFightXForm", Child(board, "NPCFight", 0f, 0.4f))
            .Set("rotationRange", new MinMaxFloat { min = -30f, max = 30f });
        Child(board, "ComboTimer", 0f, 2.5f, typeof(Slider));

        var back = new Sprite { name = "CardBack" };
        // Value is the outer loop and color the inner, giving Rock Red, Rock Green, Rock Blue,
        // Paper Red and so on; every definition shares the one back sprite.
        var cards = (from value in new[] { Value.Rock, Value.Paper, Value.Scissor }
                     from color in new[] { CardColor.Red, CardColor.Green, CardColor.Blue }
                     select ScriptableObject.CreateInstance<CardScriptableObject>()
                         .Set("value", value).Set("color", color)
                         .Set("front", new Sprite { name = $"{color} {value}" }).Set("back", back)
                         .Set("selectedSfx", Clip($"{value} Selected", 0.6f))
                         .Set("drawSfx", Clip("Draw", 0.6f))
                         .Set("wonSfx", Clip($"{value} Won", 0.8f))).ToArray();

        foreach (var owner in new[] { Owner.Player, Owner.NPC })
        {
            var y = (owner == Owner.Player) ? -3.5f : 3.5f;

            // Both decks' cards fields hold the same array, so a change made in place through one
            // deck shows in the other.
            var deck = new GameObject($"{owner}Deck", typeof(Animator)).AddComponent<Deck>().Set("owner", owner).Set("cards", cards);
            deck.transform.position = new Vector3(7f, y, 0f);
            Child(deck, "DeckOwnerText", 0f, -1f, typeof(TMP_Text));
            Child(deck, "CardCounterText", 0f, 1f, typeof(TMP_Text));

            var hand = new GameObject($"{owner}Hand").AddComponent<Hand>().Set("owner", owner);
            hand.transform.position = new Vector3(0f, y, 0f);
            hand.Set("dealXForm", Child(hand, "DealPosition", 0f, 0f));
        }

        // The dealer is made last, yet GameManager still finds it, because GameManager looks it up
        // lazily in Start, which runs only after this whole method has returned.
        new GameObject("Dealer").AddComponent<Dealer>()
            .Set("music", Clip("Music", 120f))
            .Set("npcComboDelay", new MinMaxFloat { min = 0.2f, max = 0.5f });
    }

    private static void BuildSFXLibrary()
    {
        var sfx = new GameObject("SFXLibrary").AddComponent<SFXLibrary>();
        sfx.cardHover = Clip("Card Hover", 0.1f);
        sfx.cardDeal = Clip("Card Deal", 0.2f);
        sfx.danger = Clip("Danger", 0.9f);
        sfx.comboDropped = Clip("Combo Dropped", 1f);
        sfx.lockedOut = Clip("Locked Out", 0.5f);
        sfx.combos = Group(0.3f, "Hit 1", "Hit 2", "Hit 3", "Hit 4", "Hit 5");
        // AnnouncerText picks by hits minus one, so 1 hit reads Nice and 5 or more read
        // Unstoppable.
        sfx.comboResults = Group(1f, "Nice", "Great", "Awesome", "Amazing", "Unstoppable");
        sfx.rounds = Group(1f, "Round 1", "Round 2", "Final Round");
        sfx.fight = Clip("Fight", 0.9f);
        sfx.death = Clip("Death", 1f);
        sfx.perfect = Clip("Perfect", 1f);
        sfx.noContest = Clip("No Contest", 1.2f);
        sfx.youLose = Clip("You Lose", 1.2f);
        sfx.winner = Clip("Winner", 1.2f);
        sfx.playAgain = Clip("Play Again", 1f);
        sfx.continueSfx = Clip("Continue", 1f);
    }

    /// <summary>
    /// At 44100 samples a second the clip's length comes back as the seconds asked for: 0.6 gives
    /// 26460 samples and 0.6 s.
    /// </summary>
    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    private static SFXGroup Group(float seconds, params string[] names) => new SFXGroup { clips = names.Select(n => Clip(n, seconds)).ToArray() };

    /// <summary>
    /// SetParent keeps the world position, so setting localPosition after it makes the offset
    /// relative to the parent; in the other order the offset would act as a world position.
    /// </summary>
    private static Transform Child(Component parent, string name, float x, float y, params System.Type[] components)
    {
        var child = new GameObject(name, components).transform;
        child.SetParent(parent.transform);
        child.localPosition = new Vector3(x, y, 0f);
        return child;
    }

    // What the scene file does: sets a serialized field
    public static T Set<T>(this T target, string field, object value) where T : Object
    {
        // A misspelled name or a private field of a base class gives null here, and the line
        // throws; a value of the wrong type also throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        return target;
    }
}
