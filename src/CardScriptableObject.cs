/*
 * Holds one card's data, exposed read-only: a value and a color, front and back sprites, and the
 * clips for being thrown, tying and winning. GameScene fills the private fields by reflection,
 * since there is no setter.
 */
using UnityEngine;

public class CardScriptableObject : ScriptableObject
{
    [SerializeField] [Tooltip("Rock, paper or scissor")] private Value value;
    [SerializeField] [Tooltip("Cards of the same color can combo")] private CardColor color;

    [Header("Art")]
    [SerializeField] [Tooltip("Front of the card")] private Sprite front;
    [SerializeField] [Tooltip("Back of the card")] private Sprite back;

    [Header("Sounds")]
    [SerializeField] [Tooltip("Played when the card is thrown")] private AudioClip selectedSfx;
    [SerializeField] [Tooltip("Played when the card ties")] private AudioClip drawSfx;
    [SerializeField] [Tooltip("Played when the card wins")] private AudioClip wonSfx;

    public Value Value => value;
    public CardColor Color => color;
    public Sprite Front => front;
    public Sprite Back => back;
    public AudioClip SelectedSfx => selectedSfx;
    public AudioClip DrawSfx => drawSfx;
    public AudioClip WonSfx => wonSfx;
}
