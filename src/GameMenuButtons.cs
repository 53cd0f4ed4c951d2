/*
 * Button handlers that either load the title scene directly, without the fade, or quit the
 * application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameMenuButtons : MonoBehaviour
{
    public void OnClickReturnToTitle()
    {
        SceneManager.LoadScene("_1Title");
    }

    public void OnClickQuitGame()
    {
        Application.Quit();
    }
}
