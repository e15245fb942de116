using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    [SerializeField] [Tooltip("The game board's background")] private Sprite background;

    private Dealer dealer;

    private Dealer Dealer => (dealer == null) ? dealer = FindObjectOfType<Dealer>() : dealer;

    public Sprite Background => background;

    // Every (re)load of the scene starts a new match
    private void Start()
    {
        Dealer.StartGame();
    }
}
