/*
 * Holds one persistent set of game-wide values. The voice and sound-effect volumes live only in
 * memory and SettingUI fills them in; the cleared flag is stored in PlayerPrefs.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public float voiceVolume = 0.7f;
    public float seVolume = 0.7f;

    private const string KEY_GAME_CLEARED = "IsGameCleared";

    private bool _isGameCleared;
    public bool isGameCleared
    {
        get => _isGameCleared;
        set
        {
            _isGameCleared = value;
            // Stored as 1 or 0 and saved at once. Awake reads the value back, and a missing key
            // counts as not cleared.
            PlayerPrefs.SetInt(KEY_GAME_CLEARED, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static GameManager Instance;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        _isGameCleared = PlayerPrefs.GetInt(KEY_GAME_CLEARED, 0) == 1;
    }
}
