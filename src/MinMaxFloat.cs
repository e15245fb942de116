/*
 * A range given by its low and high ends.
 */
using System;

[Serializable]
public struct MinMaxFloat
{
    public float min;
    public float max;
}
