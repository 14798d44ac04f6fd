using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Holds the English strings, read from Resources/Localization/en (a flat JSON object of key to
/// text), and the font the UI writes them in.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    public Font font;

    private Dictionary<string, string> localizedText = new Dictionary<string, string>();

    void Awake()
    {
        // The first one lives on across scene loads; a later copy removes itself.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadLocalizedText("Localization/en");
    }

    void LoadLocalizedText(string path)
    {
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset == null)
        {
            Debug.LogError("Localization file not found: " + path);
            return;
        }
        localizedText = JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text);
    }

    // An unknown key comes back as itself, so a missing string shows its key instead of failing.
    public string GetLocalizedValue(string key)
    {
        string value;
        if (key != null && localizedText.TryGetValue(key, out value))
        {
            return value;
        }
        return key;
    }

    public Font GetCurrentFont()
    {
        return font;
    }
}
