/*
 * Reuses card objects. Get takes the first released card, or makes one with a renderer, an
 * animator and a collider, then resets it for its new definition and owner. Release puts a card
 * back on the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardPool : MonoBehaviour
{
    [Header("<<Debugger>>")]
    [SerializeField] [Tooltip("Released cards waiting to be used again")] private List<PlayingCard> pool;

    private List<PlayingCard> Pool => pool ?? (pool = new List<PlayingCard>());

    public PlayingCard Get(CardScriptableObject cardSO, Hand hand)
    {
        var card = Pool.FirstOrDefault();
        if (card != null)
            Pool.Remove(card);
        else
            card = new GameObject("PlayingCard", typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D)).AddComponent<PlayingCard>();

        card.Card = cardSO;
        card.Owner = hand.Owner;

        // a reused card comes back clean
        card.WasBlocked = false;
        card.IsDefeated = false;
        // SetHover redraws, so the defeated tint cleared just above actually goes away.
        card.SetHover(false);
        card.EnableCollider = true;
        // Keeps the card's world position while detaching it.
        card.transform.SetParent(null);
        card.transform.localRotation = Quaternion.identity;
        card.gameObject.SetActive(true);

        return card;
    }

    public void Release(PlayingCard card, bool setActive)
    {
        if (setActive)
            card.gameObject.SetActive(false);

        Pool.Add(card);
    }
}
