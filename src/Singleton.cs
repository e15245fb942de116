/*
 * Exposes, as static instance, the T whose Awake ran last.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T instance { get; private set; }

    protected virtual void Awake()
    {
        instance = (T)this;
    }
}
