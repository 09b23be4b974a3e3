/*
 * Audio asset built from a name and url, passed directly or read from a JSON node's fields.
 */
using SimpleJSON;
using UnityEngine;

internal class WebAudioAsset : WebAsset
{
  public WebAudioAsset(JSONNode jsonAsset)
    : this((string)jsonAsset["name"], (string)jsonAsset["url"])
  {
  }

  public WebAudioAsset(string name, string url)
    : base(name, url)
  {
  }

  override public object GetAsset()
  {
    if (www.error != null)
    {
      Debug.Log("ERROR Setting Clip in WebAudioAsset: " + www.error + " (" + www.url + ")");
      return null;
    }
    // Requests a 2D clip that streams.
    return www.GetAudioClip(false, true);
  }
}
