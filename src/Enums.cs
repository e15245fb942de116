public enum Owner
{
    Player,
    NPC
}

public enum GameState
{
    Loading,
    Dealing,
    Waiting,
    Battle,
    Combo,
    NPCCombo
}

public enum Results
{
    Tie,
    PlayerWins,
    NPCWins
}

public enum Value
{
    Rock,
    Paper,
    Scissor
}

public enum CardColor
{
    Red,
    Green,
    Blue
}

// Names of the sorting layers cards are drawn in
public enum SortingLayers
{
    Card,
    ActiveCard,
    WinningCard,
    LosingCard
}
