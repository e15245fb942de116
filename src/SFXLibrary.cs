/*
 * Holds every sound in public fields, which the scene builder assigns directly. SFXGroup wraps an
 * array of clips that callers pick from by index, and AudioManager.Play clamps that index into
 * range. Others reach the library through its singleton instance.
 */
using System;
using UnityEngine;

[Serializable]
public class SFXGroup
{
    public AudioClip[] clips;
}

public class SFXLibrary : Singleton<SFXLibrary>
{
    [Header("Cards")]
    public AudioClip cardHover;
    public AudioClip cardDeal;
    public AudioClip danger;

    [Header("Combos")]
    public AudioClip comboDropped;
    public AudioClip lockedOut;
    [Tooltip("One clip for each hit of a combo")] public SFXGroup combos;
    [Tooltip("One clip for each combo result, by total hits")] public SFXGroup comboResults;

    [Header("Announcer")]
    [Tooltip("One clip for each round of a match")] public SFXGroup rounds;
    public AudioClip fight;
    public AudioClip death;
    public AudioClip perfect;
    public AudioClip noContest;
    public AudioClip youLose;
    public AudioClip winner;
    public AudioClip playAgain;
    public AudioClip continueSfx;
}
