/*
 * Starts a WWW download of a named URL as soon as it is built, taking the name and url from a JSON
 * node or from two strings. Setting Url disposes the current request and starts another, and
 * GetAsset returns the text and disposes the request.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;


public class WebAsset
{
    protected string name;
    private string url;
    private object asset;
    public WWW www;

    public WebAsset(JSONNode jsonAsset) : this(jsonAsset["name"], jsonAsset["url"])
    {

    }

    public WebAsset(string name, string url)
    {
        this.name = name;
        this.url = url;
        this.www = new WWW(this.url);
    }

    public string getName()
    {
        return this.name;
    }
    public virtual string Url
    {
        get { return url; }
        set
        {
            url = value;
            www.Dispose();
            www = new WWW(value);
        }
    }

    public virtual object GetAsset()
    {
        var asset = www.text;
        www.Dispose();
        return asset;
    }

}
