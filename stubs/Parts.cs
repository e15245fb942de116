// Stand-in for Unity (UnityEngine, UnityEngine.UI, TMPro): the parts that have no device behind them here.
// Nothing is drawn or heard: each part keeps what the game sets on it.
using UnityEngine;

namespace UnityEngine
{
    // A blank placeholder for art.
    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public bool flipY { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        // Stand-in only: the state that was played last.
        public string CurrentState { get; private set; }

        public void Play(string stateName) => CurrentState = stateName;
    }

    // A silent placeholder with a name and a length.
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        private float playedAt = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying => clip != null && (loop ? playedAt <= Time.time : Time.time < playedAt + clip.length);

        public void Play() => playedAt = Time.time;
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
        public float maxValue { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
