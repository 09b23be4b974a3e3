/*
 * Video asset constructed from a name and url or a JSON node; GetAsset yields null.
 */
using SimpleJSON;
using UnityEngine;

public class WebVideoAsset : WebAsset
{
  public WebVideoAsset(JSONNode jsonAsset)
    : this((string)jsonAsset["name"], (string)jsonAsset["url"])
  {
  }

  public WebVideoAsset(string name, string url)
    : base(name, url)
  {
  }

  override public object GetAsset()
  {
    return null;
  }
}
