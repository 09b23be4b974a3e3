/*
 * Drives the client's event picker. On GUI frames it fetches a text list of events once, turns
 * each line into an EventServer, loads its image, and then draws those images as buttons scaled to
 * the screen. Clicking one asks the matchmaker for matches filtered by the event's name, joins the
 * least full one and starts the client; then the text at the event's qListUrl is fetched into a
 * new QList and run. weAreConnectedToMS gates the list download across repeated OnGUI calls. Each
 * event's serverFound flag carries a failed match search back to the drawing code.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using SimpleJSON;
using UnityEngine.Networking.Match;

public class NetworkController_Client : NetworkBehaviour {
    public PlayerNetworkEntity serverPlayerEntity;
    public NetworkConnection myNetConn;

    GameObject ChooseEvt_Txt;

    public EventServer selectedEventServer;

    /// <summary>
    /// Set true as soon as getEventList starts, so OnGUI, which runs several times per frame,
    /// launches one download at a time.
    /// </summary>
    bool weAreConnectedToMS;

    public bool weHaveBuiltQList;
    public QList qlist;

    public Texture connectButton;
    public GUIStyle eventButtonStyle;
    /// <summary>
    /// Keyed by event name, which getEventList also stores as the guid.
    /// </summary>
    Dictionary<string, GameObject> eventPrefab;
    Dictionary<string, GameObject> eventDetailPrefab;

    JSONNode SN;
    public Dictionary<string, EventServer> events;
    Dictionary<string, string> unresponsiveServers;

    /// <summary>
    /// Holds one listed event's fields, read from a JSON node with an "event" object and a
    /// top-level "qListUrl".
    /// </summary>
    public class EventServer {
        public float percentageFull;
        public string guid;
        public string name;
        public string qListUrl;
        public string locationString;
        public string time;
        public string introduction;
        public string price;
        /// <summary>
        /// Three slots exist, but LoadImages fills only slot 0, and displayResults reads only slot
        /// 0.
        /// </summary>
        public Texture2D[] images;
        /// <summary>
        /// Lets displayResults resize the texture once. Without it, every OnGUI pass would shrink
        /// the already scaled image again.
        /// </summary>
        public bool isCalculated;
        /// <summary>
        /// Starts true. OnInternetMatchList clears it when a search finds no match, and
        /// OnJoinInternetMatch sets it back on every event.
        /// </summary>
        public bool serverFound;
        JSONNode jn;

        public EventServer(float pf, string myGUID, JSONNode node) {
            jn = node;
            percentageFull = pf;
            guid = myGUID;
            isCalculated = false;
            serverFound = true;
            name = node["event"]["name"].Value;
            time = node["event"]["time"].Value;
            locationString = node["event"]["locationString"].Value;
            qListUrl = node["qListUrl"].Value;
            images = new Texture2D[3];
            introduction = node["event"]["introduction"].Value;
            price = node["event"]["price"].Value;

        }

        /// <summary>
        /// Runs as a coroutine. It skips the request when there is no image address, and on a
        /// failed download it logs and leaves images[0] null, so the event gets no button.
        /// </summary>
        public IEnumerator LoadImages() {
            if (jn["event"]["imageURL"].Value != String.Empty) {
                WWW www = new WWW(jn["event"]["imageURL"].Value);
                yield return www;

                if (www.error == null) {
                    images[0] = www.texture;
                }
                else {
                    Debug.Log("ERROR Setting event Image in NC_Client: " + jn["event"]["imageURL"].Value);
                }
                www.Dispose();
            }
            yield return null;
        }

    }

	void Start () {
        ChooseEvt_Txt = GameObject.Find("ChooseEvt_Txt");

        // Generates the ID only on first run, so the same value persists across launches.
        if (!PlayerPrefs.HasKey("unityUserID"))
        {
            PlayerPrefs.SetString("unityUserID", System.Guid.NewGuid().ToString());
        }
        
        DG.Tweening.DOTween.Init();

        DebugConsole.instance.visible = true;
        DebugConsole.instance.defaultGuiScale = new Vector3(.6f, .6f, 1f);
        events = new Dictionary<string, EventServer>();
        unresponsiveServers = new Dictionary<string, string>();
        NetworkManager.singleton.StartMatchMaker();
        weAreConnectedToMS = false;
        weHaveBuiltQList = false;
        // Start has just created this dictionary, so the Clear has nothing to remove.
        unresponsiveServers.Clear();
	}
	
	void OnGUI () {
        GUI.skin.button.fontSize = 24;
        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.skin.button.font = GUI.skin.font = Resources.Load("Fonts/Roboto-Regular") as Font;
        GUI.backgroundColor = new Color(0, 0, 0, .2f);

        // Outside a client session, the first pass downloads the list and later passes draw it.
        if (!Network.isClient) {
            if (!weAreConnectedToMS) {
                StartCoroutine(getEventList());
            }      
            else {
                displayResults();
          
            }
        }
    }

    public IEnumerator getEventList() {
        // Set before the first yield, so OnGUI calls that happen while the request is pending do
        // not start more downloads.
        weAreConnectedToMS = true;
        WWW www = new WWW("http://events.example/events.txt");
        yield return www;
        // A failed request clears the flag, so the next OnGUI asks for the list again.
        if (www.error != null) {
            weAreConnectedToMS = false;
            yield break;
        }
        // Splitting on both line endings accepts files saved with either convention.
        string[] lines = www.text.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
        foreach (string line in lines) {
            // Each usable line reads name|||qListUrl, optionally followed by |||imageURL. Lines
            // without the separator, such as blank ones, are skipped.
            if (line.Contains("|||")) {
                string[] items = line.Split(new string[] { "|||" }, StringSplitOptions.None);
                JSONClass n = new JSONClass();
                JSONNode e = new JSONClass();
                

                // Placeholder values, because only the name, list address and image come from the
                // file.
                e.Add("time", new JSONData("xx"));
                e.Add("locationString", new JSONData("xx"));
                e.Add("introduction", new JSONData("xx"));
                e.Add("price", new JSONData("xx"));

                if (items.Length == 3) {
                    e.Add("imageURL", new JSONData(items[2]));   //test image, should preferably be a 16:9 jpeg or png optimized for mobile; start loading this here
                }
                e.Add("name", new JSONData(items[0]));

                n.Add("qListUrl", new JSONData(items[1]));
                n.Add("event", e);

                EventServer eS = new EventServer(100.0f, items[0], n);
             

                // Dictionary.Add throws on a repeated name, which ends this coroutine and drops
                // the remaining lines.
                events.Add(items[0], eS);
               
                StartCoroutine(eS.LoadImages());
                
            }
        }

        yield return null;
    }

    /// <summary>
    /// Called on every OnGUI pass, so it draws one frame's buttons and must not build anything
    /// twice, as the isCalculated and Find checks ensure.
    /// </summary>
    void displayResults() {
        if (!NetworkManager.singleton.IsClientConnected()) {
            Screen.orientation = ScreenOrientation.Portrait;
            ChooseEvt_Txt.SetActive(true);
            int width = Screen.width; 
            // Only the top 90% of the screen is used for buttons; the layout adds a 10% offset
            // further down.
            int height = (int)(Screen.height * 0.9f); 
            bool clickedOne = false;
            // Counts every event, including those without an image, so each event keeps its own
            // slot position.
            int y = 0;
            foreach (EventServer eventServer in events.Values) {

                GUI.color = new Color(1,1,1,1);
                Rect r = new Rect();

                if (eventServer.images[0] != null) {
                    int h = eventServer.images[0].height;
                    int w = eventServer.images[0].width;

                    double scale = 1.0;

                    // Picks a scale from screen orientation and image shape. In portrait at
                    // 1080x1920, height is 1728. With 2 events and a 1280x720 image, 1080 < 1280
                    // gives scale = (1728/2)/720 = 1.2. That becomes 1228x691 after the 0.8 factor
                    // in the resize.
                    if (height > width) { //map to defaults
                        if (h >= w) {
                            if (height >= h) {
                                scale = (height / (h * events.Count * 1.0f)); 
                            }
                            else {
                                scale = (height / (h * events.Count * 1.0f));      
                            }
                        }
                        else {
                            if (width >= w) {
                                scale = width / (w * 1.0f);
                            }
                            else {
                                // height / events.Count is integer division before the conversion
                                // to double.
                                scale = (height / events.Count) / (h * 1.0f);  
                            }
                           
                        }
                    }
                    else { //landscape
                        if (h >= w) {
                            if (height >= h) {
                                scale = (height / (h * 1.0f));
                            }
                            else {
                                scale = w / ((width / events.Count) * 1.0f);     
                           }      
                        }
                        else {
                            if (width >= w) {
                                scale = (width / events.Count) / (w * 1.0f);
                            }
                            else {
                                    scale = ((width / events.Count) * 1.0f) / w;
                            }
                        }
                     



                    }
                    // A single event is shrunk a further 20% and centred.
                    if (events.Count == 1) {
                        scale = scale * 0.8f;
                    }

                    if (!eventServer.isCalculated) {
                        // Bilinear resizes the texture itself, so the Rect below takes its size
                        // from the new width and height.
                        TextureScale.Bilinear(eventServer.images[0], (int)(w * scale * 0.8f), (int)(h * scale * 0.8f));
                        eventServer.isCalculated = true;
                    }

                    if (events.Count == 1) {
                        r = new Rect(width / 2 - eventServer.images[0].width / 2, height / 2 - eventServer.images[0].height / 2, eventServer.images[0].width, eventServer.images[0].height);
                    }
                    else {
                        if (height > width) {
                            // Portrait layout stacks buttons in bands of height/Count, each
                            // centred in its band and pushed down by 10% of the screen height.
                            r = new Rect(width / 2 - eventServer.images[0].width / 2, height / (events.Count * 2) - eventServer.images[0].height / 2 + y * (height / events.Count) + (height) * 0.1f, eventServer.images[0].width, eventServer.images[0].height);
                        }
                        else {
                            // Landscape layout places buttons side by side in columns of
                            // width/Count, vertically centred.
                            r = new Rect((width / (events.Count * 2) - eventServer.images[0].width / 2 + y * (width / events.Count)), height / 2 - eventServer.images[0].height / 2, eventServer.images[0].width, eventServer.images[0].height);
                        }
                    }

                    if (!eventServer.serverFound) {
                        // The name-based lookup ensures the red notice is created once per event,
                        // not on every GUI pass.
                        if (GameObject.Find(eventServer.name + "_serverNotFound") == null) {

                            GameObject notFound = new GameObject(eventServer.name + "_serverNotFound");
                            Text text = notFound.AddComponent<Text>();
                            notFound.transform.SetParent(GameObject.Find("Canvas").transform);

                            Vector2 position;
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(text.GetComponent<RectTransform>(), new Vector2(r.x, r.y), null, out position);
                            text.GetComponent<RectTransform>().transform.position = new Vector3(Screen.width / 2, (Screen.height * 0.9f) - r.y, 0);

                            text.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                            text.color = new Color(1,0,0);
                            text.font = Resources.Load("Fonts/Roboto-Regular") as Font;
                            text.fontSize = 36;
                            text.alignment = TextAnchor.MiddleCenter;

                            text.text = "NO SERVER AVAILABLE";
                        }

                        // Dims this event's button to 10% opacity, but it stays clickable.
                        GUI.color = new Color(1, 1, 1, 0.1f);

                    }

                    if (GUI.Button(r, eventServer.images[0])) {
                        clickedOne = true; //it's sometimes easier to do it this way instead of comparing event servers
                    }
                }

                // The flag is reset here, so only the button just pressed in this pass selects its
                // event.
                if (clickedOne) {
                    clickedOne = false;
                    selectedEventServer = eventServer;
                    Debug.Log(eventServer.name);

                    // Requests the first page of up to 10 matches whose name contains the event
                    // name; the result arrives in OnInternetMatchList.
                    NetworkManager.singleton.matchMaker.ListMatches(0, 10, eventServer.name, true, 0, 0, OnInternetMatchList);
                }
                ++y;
            }
        }
        else {
            ChooseEvt_Txt.SetActive(false);
        }
    }

    void OnInternetMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matches) {
        if (success) {

            if (matches.Count != 0) {
                MatchInfoSnapshot bestM = null;
                // Starts above any ratio a normal match can give, so the first match is always
                // taken.
                float lowest = 199;
                float c;
                foreach (var m in matches) {
                    // Fill ratio counting players beyond the first. A match with 3 of 5 gives 2/4
                    // = 0.5 and loses to one with 1 of 5, which gives 0.
                    c = (((m.currentSize - 1) * 1.0f) / (m.maxSize - 1) * 1.0f);
                    if (c < lowest) {
                        bestM = m;
                        lowest = c;
                    }
                }
                if (bestM != null) {
                    NetworkManager.singleton.matchMaker.JoinMatch(bestM.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnJoinInternetMatch);
                }
                
                    
            }
            else {
                Debug.Log("No matches in requested room!");
                // Marks the event chosen in displayResults, so its button is drawn dimmed with the
                // notice.
                selectedEventServer.serverFound = false;
            }
        }
        else {
            Debug.LogError("Couldn't connect to match maker");
        }
    }

    void OnJoinInternetMatch(bool success, string extendedInfo, MatchInfo matchInfo) {
        if (success) {
            // Joining any match clears every event's notice and flag, not just the selected one.
            foreach (EventServer eventServer in events.Values) {
                if (GameObject.Find(eventServer.name + "_serverNotFound") != null) {
                    DestroyImmediate(GameObject.Find(eventServer.name + "_serverNotFound"));
                }
                eventServer.serverFound = true;
            }



            NetworkManager.singleton.StartClient(matchInfo);
            Screen.orientation = ScreenOrientation.AutoRotation;
            // selectedEventServer was set when the button was clicked, before the match search
            // began.
            StartCoroutine(getQList(selectedEventServer.qListUrl));
        }
        else {
            Debug.LogError("Join match failed");
        }
    }

    public IEnumerator getQList(string qListUrl) {
        WWW www = new WWW(qListUrl);
        yield return www;
        GameObject t = new GameObject();
        t.name = QList.NAME;
        qlist = t.AddComponent<QList>();
        // The QList is given the raw downloaded text even if the request failed.
        qlist.Initialize(www.text);
        weHaveBuiltQList = true;
        www.Dispose();
        // Waits a frame at a time until the QList reports it has loaded, then runs it from index
        // 0.
        while (!qlist.IsLoaded) {
            yield return null;
        }
        Debug.Log("loaded QList");

        if (weHaveBuiltQList) {
            qlist.Execute(0);
        }

    }

    /// <summary>
    /// Connects directly to a fixed LAN address and port, without the matchmaker.
    /// </summary>
    void ConnectToLANServer() {

        //test-based, hard-coded server connection; use live input field on the phone for real use
       
          NetworkManager.singleton.networkAddress = SolbeRio.Constants.LAN_IP;
          NetworkManager.singleton.networkPort = SolbeRio.Constants.LAN_PORT;
          NetworkManager.singleton.StartClient();
    }

    void OnConnectedToServer() {
        Debug.Log("Connected to server");
        JSONClass n = new JSONClass();
        JSONNode e = new JSONClass();
        e.Add("name", new JSONData("xx"));
        e.Add("time", new JSONData("xx"));
        e.Add("locationString", new JSONData("xx"));
        e.Add("introduction", new JSONData("xx"));
        e.Add("price", new JSONData("xx"));
        
        n.Add("qListUrl", new JSONData("http://events.example/qLists/CM2.json"));
        n.Add("event", e);
        // Builds a placeholder event whose only real value is a fixed list address, so the LAN
        // path can reuse getQList.
        EventServer eS = new EventServer(100.0f, "IAMASTATICUNIQUELAITSERVER", n);
        selectedEventServer = eS;
        StartCoroutine(getQList(selectedEventServer.qListUrl));

    }

    void OnDisconnectedFromServer(NetworkDisconnection info) {
        Debug.Log("Disconnected from server: " + info);

        // Without a QList there is no session content to tear down, so cleanup stops here.
        if (qlist != null)
            qlist.reset();
        else
            return;

        GameObject[] slateObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        foreach (GameObject o in slateObjects) {
            // An object is kept only if it is tagged "Persistent" and active.
            if (o != null && (o.tag != "Persistent" || !o.activeSelf)) {
                DestroyImmediate(o);
            }
        }
        MasterServer.ClearHostList();
        // Clearing the events leaves nothing for displayResults to draw until the list is fetched
        // again.
        events.Clear();
    }

    void OnApplicationQuit() {
        // Stops the client only if a connection is still open.
        if (NetworkManager.singleton.IsClientConnected()) {
            NetworkManager.singleton.StopClient();
        }
        Debug.Log("Exiting gracefully?");
    }

}
