/*
 * Shows game-over text with a smaller retry line through the player fader.
 */
using UnityEngine;
using Syritro;
using App = DollyApp;

public class YouDied : MonoBehaviour
{

    public void ShowYouDied()
    {
        App.Instance.Player.PlayerFader.SetText($"Game Over\n<size=16>Try Again</size>");
    }
}
