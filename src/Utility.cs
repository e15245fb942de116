/// <summary>
/// Shuffles in place, swapping each slot from the last down with a random slot at or before it.
/// </summary>
public static class Utility
{
    // Fisher-Yates shuffle, in place
    public static T[] ShuffleArray<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (array[i], array[j]) = (array[j], array[i]);
        }

        return array;
    }
}
