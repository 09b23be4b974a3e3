/*
 * Lets the user type a tweet on the touch-screen keyboard, then opens the Twitter tweet intent
 * with that text and the module's URL. Initialize reads the URL from the module's params and hides
 * the module, and Execute opens the keyboard and raises the visible flag. Update then polls the
 * keyboard each frame: it caps the text at 140 characters, shares on done, and hides on done or
 * cancel. While the flag is set, OnGUI reactivates the keyboard if it was closed.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class Tweet : Module
{
    private bool shouldBeVisible = false;
	private string _url = null;
	public string URL {
		get {
			return _url;
		}
		set {
			_url = value;
		}
	}
	protected override void Initialize(JSONNode module)
	{
		URL = module["params"]["URL"].Value;
    	SetInvisible();
    }

    public override void SetVisible()
    {
        shouldBeVisible = true;
    }

    public override JSONClass SerializeParams()
    {
		return new JSONClass ();
    }

    public override void SetInvisible()
    {
        shouldBeVisible = false;
        // Resetting alreadyShared here lets the next Execute share again, so Share opens the link
        // at most once between hides.
        alreadyShared = false;
        if (keyboard != null) {
            keyboard.active = false;
            keyboard.text = string.Empty;
        }
    }

    private string stringToEdit = string.Empty;
    private TouchScreenKeyboard keyboard;
    public override IEnumerator Execute()
    {
        stringToEdit = string.Empty;
        keyboard = TouchScreenKeyboard.Open(string.Empty,TouchScreenKeyboardType.Default,
                false /* autocorrection */,
                true  /* multiline */,
                false /* secureTextEntry */,
                false /* alert */,
                "Enter Tweet");
        keyboard.active = true;
        SetVisible();
        yield return null;
     }
    private void OnGUI() {
        if (shouldBeVisible) {
            if (keyboard != null && !keyboard.active) {
                keyboard.active = true;
            }
        }
    }
    void Update() {
        if (keyboard != null && shouldBeVisible && keyboard.active) {
            // Trimming runs every frame, so a pasted 150-character text becomes its first 140
            // characters.
            if (keyboard.text.Length > 140) {
                keyboard.text = keyboard.text.Substring (0, 140);
            }
            if (keyboard.done || keyboard.wasCanceled) {
                if (keyboard.done) {
                    stringToEdit = keyboard.text;
                    Share (stringToEdit, URL, string.Empty, "en");
                }
                SetInvisible ();
            }

        }
    }

    const string Address = "http://twitter.com/intent/tweet";
    private bool alreadyShared = false;
    public void Share(string text, string url, string related, string lang = "en")
    {
        if (!alreadyShared) {
            // Each value is URL-escaped, so spaces or ampersands in the text cannot break the
            // query string.
            Application.OpenURL (Address +
                "?text=" + WWW.EscapeURL (text) +
                "&url=" + WWW.EscapeURL (url) +
                "&related=" + WWW.EscapeURL (related) +
                "&lang=" + WWW.EscapeURL (lang));
            alreadyShared = true;
        }
    }
}
