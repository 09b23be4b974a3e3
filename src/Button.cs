/*
 * Draws a set of clickable buttons from module JSON, each either an image fetched from a web asset
 * or a text label. Initialize reads the parameters and starts one coroutine per web image; each
 * coroutine fills btn_textures when its download finishes, and until then that button draws as a
 * label. OnGUI handles at most one click per pass. The clicked button's value goes into the
 * datastore under datastoreKey, may be relayed through the local player entity, and may trigger a
 * syncpoint in the QList. SetVisible and SetInvisible gate all drawing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

class Button : Module
{
    private JSONArray buttons;
    private string datastoreKey;
    private DatastoreService datastore;
    private bool shouldReflect;
    private string callback;

    private bool shouldBeVisible;

    public GUISkin regularBtnSkin;

    protected Texture[] btn_textures;

    protected override void Initialize(JSONNode module)
    {

        datastore = GetQList().ServiceManager.Datastore;
        datastoreKey = module["params"]["datastoreKey"].Value;
        shouldReflect = module["params"]["shouldReflect"].AsBool;
        callback = module["params"]["callbackSP"].Value;


        if (datastoreKey.Length == 0)
        {
            Debug.Log("No datastoreKey given for Button - " + parentObject.name);
        }

        regularBtnSkin = Resources.Load(string.Format("GUISkins/{0}", "RegularBtnSkin")) as GUISkin;

        buttons = module["params"]["buttons"].AsArray;
        // One texture slot per button, indexed like the buttons array; slots stay null until
        // SetButtonImage fills them.
        btn_textures = new Texture2D[buttons.Count];

        webAssets = new List<WebAsset>();
        foreach (JSONNode img in module["webAssets"].AsArray)
        {
            webAssets.Add(new WebImageAsset(img));
            // The asset's "name" is an integer index into both webAssets and btn_textures, and a
            // coroutine's first step runs inside StartCoroutine, so names must be 0, 1, 2 and so
            // on, in the order the assets are listed.
            StartCoroutine(SetButtonImage(img["name"].AsInt));
        }

        GUI.backgroundColor = new Color(0f, 0f, 0f, 0f);
    }

    public override void SetVisible()
    {
        shouldBeVisible = true;
    }

    public override JSONClass SerializeParams()
    {
        JSONClass output = new JSONClass();
        output.Add("buttons", buttons);
        output.Add("datastoreKey", datastoreKey);
        return output;
    }

    public override void SetInvisible()
    {
        shouldBeVisible = false;
    }

    void OnGUI()
    {
        GUI.backgroundColor = new Color(0f, 0f, 0f, 0f);

        bool clicked = false;

        if (shouldBeVisible)
        {
            int buttonIndex = 0;
            foreach (JSONNode buttonObject in buttons)
            {
                // After a click, the remaining buttons are skipped for this pass, so each click
                // event writes only one value.
                if (!clicked)
                {
                    JSONArray buttonPositions = buttonObject["positions"].AsArray;
                    Rect box = new Rect();
                    var screenWidth = Screen.width;
                    var screenHeight = Screen.height;

                    if (buttonPositions.Count == 0)
                    {
                        // Each automatic slot is 60% of screen width starting 20% from the left,
                        // and 10% of screen height plus a 2% gap. For example, on a 1000x800
                        // screen, index 2 gives y = 160 + 32 = 192 and a 600 by 80 box. Only
                        // indexes 0 to 6 get a slot; later ones keep the zero-size Rect.
                        if (buttonIndex < 7)
                        {
                            box = new Rect(screenWidth * 0.2f, screenHeight * 0.1f * buttonIndex + screenHeight * 0.02f * buttonIndex,
                                                  screenWidth * 0.6f, screenHeight * 0.1f);
                        }
                    }
                    else
                    {
                        // Explicit positions are screen fractions in the order x, y, width,
                        // height.
                        box = new Rect(screenWidth * buttonPositions[0].AsFloat, screenHeight * buttonPositions[1].AsFloat,
                                                  screenWidth * buttonPositions[2].AsFloat, screenHeight * buttonPositions[3].AsFloat);
                    }

                    if (btn_textures[buttonIndex] != null)
                    {
                        if (GUI.Button(box, btn_textures[buttonIndex], regularBtnSkin.GetStyle("Button")))
                        {
                            GUI.backgroundColor = new Color(0f, 0f, 0f, 1f);
                            clicked = true;
                        }
                    }
                    else
                    {
                        // The font size is written into the shared GUI skin, so each label button
                        // sets its own size before drawing.
                        GUI.skin.button.fontSize = buttonObject["fontSize"].AsInt;

                        if (GUI.Button(box, buttonObject["label"].Value))
                        {
                            clicked = true;
                        }
                    }

                    if (clicked)
                    {
                        datastore.Put(datastoreKey, buttonObject["value"]);
                        if (shouldReflect)
                        {
                            // Needs a scene object named PlayerEntity that has a
                            // PlayerNetworkEntity component.
                            PlayerNetworkEntity localplayer = GameObject.Find("PlayerEntity").GetComponent<PlayerNetworkEntity>();
                            localplayer.CmdDatastoreRelayTransaction(datastoreKey, buttonObject["value"].Value);
                        }
                        if (callback != string.Empty && callback != null)
                        {
                            string _callback = string.Empty;
                            // The label "vX" means the button's own value names the syncpoint to
                            // run.
                            if (callback == "vX")
                            {
                                _callback = buttonObject["value"].Value;
                            }
                            else
                            {
                                _callback = callback;
                            }
                            // An index of -1 means no syncpoint has that label; that case is only
                            // logged.
                            int syncIndex = GetQList().GetSyncpointIndexByLabel(_callback);
                            if (syncIndex > -1)
                            {
                                GetQList().Execute(syncIndex);
                            }
                            else
                            {
                                Debug.Log(string.Format("No syncpoint with label {0}", _callback));
                            }
                        }
                    }
                    ++buttonIndex;
                }
            }
        }
    }

    /// <summary>
    /// Waits for the asset's download request, then stores the result at the same index, which
    /// makes OnGUI switch that button from label to image.
    /// </summary>
    protected IEnumerator SetButtonImage(int imageIndex)
    {
        WebAsset w = webAssets[imageIndex];
        yield return w.www;
        btn_textures[imageIndex] = (Texture2D)w.GetAsset();
    }

}
