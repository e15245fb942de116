/*
 * One card on the table: its definition and owner, its look and its mouse input. OnCardModified
 * rebuilds the sprite and tint from the definition, the face-up flag, the defeated flag and hover.
 * The Card setter, FaceUp, FaceDown, SetHover and Defeated each call it after changing state.
 * Components and the dealer are looked up on first use and cached, and mouse events go straight to
 * the dealer.
 */
using UnityEngine;

public class PlayingCard : MonoBehaviour
{
    [SerializeField] [Tooltip("Value, color, art and sounds of this card")] private CardScriptableObject card;
    [SerializeField] [Tooltip("Who holds this card")] private Owner owner;

    [Header("Look")]
    [SerializeField] [Tooltip("Tint while the mouse is over the card")] private Color hoverColor = new Color(1f, 1f, 0.6f);
    [SerializeField] [Tooltip("Tint of a card that lost")] private Color defeatedColor = UnityEngine.Color.gray;

    [Header("<<Debugger>>")]
    [SerializeField] private bool isFaceUp;
    [SerializeField] private bool isHovered;

    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private Collider2D cardCollider;
    private Dealer dealer;

    private SpriteRenderer SpriteRenderer => (spriteRenderer == null) ? spriteRenderer = GetComponent<SpriteRenderer>() : spriteRenderer;
    private Animator Animator => (animator == null) ? animator = GetComponent<Animator>() : animator;
    private Collider2D Collider => (cardCollider == null) ? cardCollider = GetComponent<Collider2D>() : cardCollider;
    /// <summary>
    /// FindObjectOfType sees only active objects, so while the dealer's object is inactive this
    /// finds nothing and tries again on the next use.
    /// </summary>
    private Dealer Dealer => (dealer == null) ? dealer = FindObjectOfType<Dealer>() : dealer;

    public CardScriptableObject Card
    {
        get => card;
        set
        {
            card = value;
            OnCardModified();
        }
    }

    public Owner Owner { get => owner; set => owner = value; }
    public Value Value => card.Value;
    public CardColor Color => card.Color;
    public AudioClip SelectedSfx => card.SelectedSfx;
    public AudioClip DrawSfx => card.DrawSfx;
    public AudioClip WonSfx => card.WonSfx;

    public bool EnableCollider { get => Collider.enabled; set => Collider.enabled = value; }
    public bool WasBlocked { get; set; }
    /// <summary>
    /// Setting this directly does not redraw; Defeated sets it and redraws.
    /// </summary>
    public bool IsDefeated { get; set; }
    public bool IsDiscarded { get; set; }

    public string SortingLayer { get => SpriteRenderer.sortingLayerName; set => SpriteRenderer.sortingLayerName = value; }
    public int SortingOrder { get => SpriteRenderer.sortingOrder; set => SpriteRenderer.sortingOrder = value; }

    public void FaceUp()
    {
        isFaceUp = true;
        OnCardModified();
    }

    public void FaceDown()
    {
        isFaceUp = false;
        OnCardModified();
    }

    public void TopSideUp() => SpriteRenderer.flipY = false;
    public void TopSideDown() => SpriteRenderer.flipY = true;

    public void Spin() => Animator.Play("Spin");
    /// <summary>
    /// A negative direction spins left; zero or positive spins right.
    /// </summary>
    public void SlowSpin(int direction) => Animator.Play(direction < 0 ? "SlowSpinLeft" : "SlowSpinRight");
    public void Idled() => Animator.Play("Idle");

    public void SetHover(bool hover)
    {
        isHovered = hover;
        OnCardModified();
    }

    public void Defeated(bool defeated)
    {
        IsDefeated = defeated;
        OnCardModified();
    }

    public void OnCardModified()
    {
        // Card must be set before any redraw, or reading its sprites throws; CardPool.Get sets it
        // first.
        SpriteRenderer.sprite = isFaceUp ? card.Front : card.Back;
        // Defeated wins over hover: a hovered defeated card is gray.
        SpriteRenderer.color = IsDefeated ? defeatedColor : isHovered ? hoverColor : UnityEngine.Color.white;
    }

    private void OnMouseDown() => Dealer.OnCardClicked(this);
    private void OnMouseEnter() => Dealer.OnCardEntered(this);
    private void OnMouseExit() => Dealer.OnCardExit(this);
}
