/*
 * Image asset built from a name and url, passed directly or read from a JSON node; GetAsset hands
 * back the downloaded texture.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WebImageAsset : WebAsset
{
  private Texture2D texture;

  public WebImageAsset(JSONNode jsonAsset)
    : this((string)jsonAsset["name"], (string)jsonAsset["url"])
  {
  }

  public WebImageAsset(string name, string url)
    : base(name, url)
  {
  }

  override public object GetAsset()
  {
    // On a download error, the error is logged and null is returned.
    if (www.error != null)
    {
      Debug.Log("ERROR Setting Clip in WebImageAsset: " + www.error + " (" + www.url + ")");
      return null;
    }
    return www.texture;
  }
}
