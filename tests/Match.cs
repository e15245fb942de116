/*
 * Drives the game's scene for the tests. The constructor seeds the random generator, registers a
 * scene builder that also applies the test's setup, starts scene 0 and steps one frame. Run then
 * steps frames until a condition holds, checking the announcer and the audio sources on each step.
 * The static lookups search the scene on every call, so they find the new objects after a reload.
 * Get reads private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Loads the game's scene through the host's builder, as the example does, and plays it frame by frame,
// recording each new announcer line and each clip heard.
public class Match
{
    public readonly List<string> Said = new List<string>();
    public readonly HashSet<AudioClip> Heard = new HashSet<AudioClip>();

    public Match(bool autoplay = false, Action arrange = null, int seed = 1)
    {
        // The same seed repeats everything drawn from UnityEngine.Random, such as the deck
        // shuffles, from run to run.
        Random.InitState(seed);
        SceneManager.AddScene(0, () =>
        {
            GameScene.Build();
            // Autoplay and arrange are applied right after Build, inside the builder, so deck
            // changes are already in place before the match deals.
            CurrentDealer.Set("autoplay", autoplay);
            arrange?.Invoke();
        });
        PlayerLoop.Start(0);
        PlayerLoop.Frame();
    }

    /// <summary>
    /// These find the object on each call instead of caching it, so a reference taken earlier can
    /// go stale while these stay current.
    /// </summary>
    public static Dealer CurrentDealer => Object.FindObjectOfType<Dealer>();
    public static Deck Deck(Owner owner) => Object.FindObjectsOfType<Deck>().Single(d => d.Owner == owner);
    public static Hand Hand(Owner owner) => Object.FindObjectsOfType<Hand>().Single(h => h.Owner == owner);
    public static GameBoard Board => Object.FindObjectOfType<GameBoard>();
    public static GameState State => Get<GameState>(CurrentDealer, "state");
    public static string Text => Object.FindObjectOfType<AnnouncerText>().GetComponent<TMP_Text>().text;

    // The scene's unique cards of these values
    public static CardScriptableObject[] Cards(params Value[] values) =>
        Get<CardScriptableObject[]>(Deck(Owner.Player), "cards").Where(c => values.Contains(c.Value)).ToArray();

    public static PlayingCard NewCard(Value value, CardColor color, Owner owner) =>
        Object.FindObjectOfType<CardPool>().Get(Cards(value).First(c => c.Color == color), Hand(owner));

    /// <summary>
    /// Only non-public instance fields are found, so a wrong or public field name makes GetField
    /// return null and the call throws.
    /// </summary>
    public static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    public bool Run(Func<bool> until, float seconds = 60f) => PlayerLoop.RunUntil(() =>
    {
        // A line is added only when it is not empty and differs from the last line recorded, so
        // text held over many frames is recorded once.
        if (Said.LastOrDefault() != Text && !string.IsNullOrEmpty(Text))
            Said.Add(Text);
        // Heard is a set, so a clip counts once however often it plays; only sources playing at
        // the moment of a check are seen.
        Heard.UnionWith(Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip));
        return until();
    }, seconds);

    // As Unity's input does: only a card whose collider is on gets the mouse
    public static void Send(PlayingCard card, string message)
    {
        if (card.EnableCollider)
            card.gameObject.SendMessage(message);
    }
}
