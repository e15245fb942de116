using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host: registers the scene, starts it and runs the frame loop, printing each new announcer line
// with its simulated time, until the next match has started after the reload.
SceneManager.AddScene(0, GameScene.Build);
PlayerLoop.Start(0);

var shown = "";
var matches = 0;
while (Application.isPlaying && Time.time < 600f)
{
    PlayerLoop.Frame();

    var text = Object.FindObjectOfType<AnnouncerText>().GetComponent<TMP_Text>().text;
    if (text == shown)
        continue;

    shown = text;
    if (!string.IsNullOrEmpty(text))
        System.Console.WriteLine($"{Time.time,7:0.00}s  {text}");

    if (text == "ROUND 1" && ++matches == 2)
        Application.Quit();
}
