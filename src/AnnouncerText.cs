using TMPro;
using UnityEngine;

public class AnnouncerText : MonoBehaviour
{
    [SerializeField] [Tooltip("Where the announcer's words are shown")] private TMP_Text text;

    private TMP_Text Text => (text == null) ? text = GetComponent<TMP_Text>() : text;

    public void FadeText(string words)
    {
        Text.text = words;
    }

    public void Clear()
    {
        Text.text = "";
    }

    // Running hit count of a combo
    public void ShowCombo(int hits)
    {
        FadeText($"Combo x{hits}");
    }

    // Returns how long the call lasts
    public float PlayFight()
    {
        var source = AudioManager.instance.Play(SFXLibrary.instance.fight);
        FadeText("Fight");
        return source.clip.length;
    }

    // Returns how long to show the results, nothing to show without a combo
    public float PlayComboResults(int hits)
    {
        if (hits < 1)
            return 0f;

        var source = AudioManager.instance.Play(SFXLibrary.instance.comboResults, hits - 1);
        FadeText($"{hits} Hit Combo! {source.clip.name}");
        return source.clip.length;
    }
}
