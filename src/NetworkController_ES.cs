using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using DG.Tweening;
using System.Linq;
using SolbeRio;

/// <summary>
/// Drives the server side of an event: it creates or hosts the match, downloads the cue list, draws
/// the operator GUI and sends syncpoints and projected image coordinates to clients.
/// </summary>
public class NetworkController_ES : NetworkBehaviour {

    
    // Server Player Entity returned by PlayerNetworkEntity on the Server
    // maintains only one Entity which is broadcast to all connected clients
    public PlayerNetworkEntity serverPlayerEntity;

    // String to use to identify the JSON object - stored on the file server
    public string srvrConfigFile = "fileserver.example/laitconn/serverConfigs/laitday.json";

    // list of all the chosen players
    public List<string> chosenPlayers;

    /// <summary>
    /// Maps a client id to a device UUID string. Start creates it empty.
    /// </summary>
    public Dictionary<int,string> playerUUIDs;

    // hold all downloaded text for creating the system
    JSONNode N;
    /// <summary>
    /// Raw config text from the most recent download. StartServer and StartServerFromEditor both
    /// overwrite it.
    /// </summary>
    private string allFileText;

    // boolean to lock the script until Q List is finished: i.e. no OnGUI access
    public bool weHaveBuiltQList;

    //Used to log the maximum simultaneous players that have been seen
    private int maxPlayers;

    // Q List holding all syncpoints
    public QList qlist;

    // Create a content_list that will hold the names of the Syncpoints for the GUI CreateList button calls
    public GUIContent[] content_list;

    // GUI styles for displaying syncpoints
    public GUIStyle listStyle;
    private GUIStyle metricLabelStyle;
    private GUIStyle metricLabelStyleSmall;

    // string version of the Outgoing OSC IP Address
    string outgoingOSCIP = string.Empty;
    // string version of the Outgoing OSC IP Port
    string outgoingOSCPort = string.Empty;

    // control for adding an OSC destination
    bool amAddingOSCDestination = false;

    // time to wait for PulseMessages from clients to arrive and be registered
    float RECOGNITION_LATENCY_FACTOR = 5.0f;

    // time to wait for calculations to be done per number of clients
    float PROJECTION_PLANE_CALC_FACTOR = 2.0f;

    // list of clients to notify about data being available
    protected List<int> p2pTargets;

    /// <summary>
    /// When true, a P2P syncpoint's target count is treated as a percentage of AudienceSize, not as
    /// a number of clients.
    /// </summary>
    private bool scaleP2PTargetNumberToAudienceSize;
    private int audienceSize;

    // holds the values being provided by the client prior to Server doing work on data
    public Dictionary<int, Dictionary<string, string>> clientValues;

    // initial vectors holder
    private Dictionary<int, Vector3> initialVectors = new Dictionary<int, Vector3>();

    // if we are appending indices to PulseMessages, the index to be searched
    public int RECOGNITION_CALLBACK_INDEX = -99;

    // hold the state of the server while the Image Projection Plane is being calculated
    public bool CALCULATING_IMAGE_PROJECTION;

    // variables for network debugging while scene is running normally
    string MasterServerMessage = "No event from Masterserver (yet...)"; 
    public string FileServerMessage = "No msg from Fileserver (yet...)";
    public string FileNameMessage = "Nothing loaded (yet...)";

    // URL where Q List is available
    public string qListUrl;
 
    /// <summary>
    /// Getter/Setter for P2PTargets
    /// </summary>
    /// <value>The P2PTargets.</value>
    public List<int> P2PTargets
    {
        get { return p2pTargets; }
        set { p2pTargets = value;}
    }

    /// <summary>
    /// Getter/Setter for Audience Size
    /// </summary>
    /// <value>The audience size.</value>
    public int AudienceSize
    {
        get { return audienceSize;}
        set { audienceSize = value;}
    }

    /// <summary>
    /// Starts the LAN server or the matchmaker depending on the scene name, then builds the GUI
    /// styles and the client dictionaries.
    /// </summary>
    void Start () 
    {
        // Create guid if it doesn't exist yet
        if ( !PlayerPrefs.HasKey( "unityUserID" ) ) 
        {
            // The ID is created only once and stays in PlayerPrefs, so it is the same on every
            // later run.
            string tempID = System.Guid.NewGuid().ToString();
            PlayerPrefs.SetString("unityUserID", tempID);
        }

        DOTween.Init();

        
        // turn on the DebugConsole
        DebugConsole.instance.visible = true;


        // Any other scene, including "EventServer", goes through the internet matchmaker and reads
        // the match name from the desktop config file.
        if (SceneManager.GetActiveScene ().name == "LANServer") 
        {
            StartCoroutine (StartLANServer ());

        } 
        else 
        {
             // CreateMatch below needs the matchmaker, so it must be started first.
             NetworkManager.singleton.StartMatchMaker ();

            // we're in 'real time' mode, so read what the service is and which qlist to use
            string matchName = ReadConfig(0);

            // find which q list to load up
             if(matchName != string.Empty)
            {
                DebugConsole.Log("Name: " + matchName);
                NetworkManager.singleton.matchMaker.CreateMatch
                (
                    matchName,
                    100,
                    true,
                    "","","",0,0,
                    OnInternetMatchCreate
                );
            }

        }

        // Field 1 of the config line is the cue list URL. It is loaded only in the EventServer
        // scene.
        if(SceneManager.GetActiveScene().name == "EventServer" && ReadConfig(1) != string.Empty)
        {
            StartCoroutine(getQList(ReadConfig(1)));

        }

        // create a list to track chosen Players
        chosenPlayers = new List<string>();

        // lock the script until the Q List is available
        weHaveBuiltQList = false;

        // create the list style and set its text color to white
        listStyle = new UnityEngine.GUIStyle();

        // create a list for the metric label style and set its text color to white
        metricLabelStyle = new UnityEngine.GUIStyle();
        metricLabelStyle.fontSize = 24;
        metricLabelStyle.normal.textColor = Color.white;

        metricLabelStyleSmall = new UnityEngine.GUIStyle();
        metricLabelStyleSmall.fontSize = 12;
        metricLabelStyleSmall.normal.textColor = Color.white;

        listStyle.normal.textColor = Color.white;

        // create a background image for mouseOver
        Texture2D backgroundImage = new Texture2D(2, 2);
        // Fills a 2x2 white texture that serves as the hover background for the list and metric
        // styles.
        Color[] pix = new Color[2 * 2];
        for (int i = 0; i < pix.Length; i++)
            pix[i] = Color.white;
        backgroundImage.SetPixels(pix);
        backgroundImage.Apply();

        // attach the mouseOver background image to the GUI style and set the padding
        metricLabelStyle.hover.background = backgroundImage;
        listStyle.hover.background = backgroundImage;
        listStyle.onHover.background = backgroundImage;
        listStyle.padding.left =
           listStyle.padding.right =
           listStyle.padding.top =
           listStyle.padding.bottom = 4;

        //set the font size of the list 
        listStyle.fontSize = 14;

        // create the dictionary to hold client values
        clientValues = new Dictionary<int, Dictionary<string, string>>();
        // Both dictionaries exist only after Start, so pulse or vector handling that runs earlier
        // would find them null.
        playerUUIDs = new Dictionary<int, string>();

    }

    /// <summary>
    /// Raises the internet match create event. Listen on the specified port so that it
    /// can be accessed via P2P requests
    /// </summary>
    /// <param name="success">If set to <c>true</c> successful match creation.</param>
    /// <param name="extendedInfo">Extended info.</param>
    /// <param name="matchInfo">Match info.</param>
    void OnInternetMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        if (success)
        {
            Debug.Log("Create match succeeded");

            // Listens on port 25000 for the created match before StartHost runs on the same match
            // info.
            NetworkServer.Listen(matchInfo, 25000);

            NetworkManager.singleton.StartHost(matchInfo);
        }
        else
        {
            Debug.LogError("Create match failed " + extendedInfo);
        }
    }

    string ReadConfig(int indx)
    {
        try
        {
            
            StreamReader reader = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/es_config.txt", Encoding.Default);
            string line = reader.ReadLine();

            reader.Close();
            if (line == null) { return string.Empty; }

            string[] seps = new string[1] { "|||" };

            return line.Split(seps, StringSplitOptions.None)[indx];
        }
        catch (Exception ee)
        {
            Debug.Log(ee.Message);
            return string.Empty;
        }
       
    }

    /// <summary>
    /// Show the syncpoints in a GUI list
    /// </summary>
    void OnGUI()
    {
        GUI.skin.label.fontSize = 24;
        // if we're in the Editor, don't display GUI because the Editor GUI takes care of it
        if (SceneManager.GetActiveScene().name != "SyncPointCreator")
        {
            // show the fields for adding a new OSC target
            if(amAddingOSCDestination)
            {
                // Clears the file server message while the OSC fields are shown.
                GameObject.Find("NetworkManager").GetComponent<NetworkController_ES>().FileServerMessage = string.Empty;

                GUI.Label(new Rect(Screen.width / 4 + 5, 55, Screen.width/4-100, 20), "Enter OSC Target IP (nnn.nnn.nnn.nnn):");
                outgoingOSCIP = GUI.TextField(new Rect(Screen.width / 4 + 5, 75, 200, 20), outgoingOSCIP);

                GUI.Label(new Rect(Screen.width / 4 + 5, 100, 200, 20), "Enter OSC Target Port:");
                outgoingOSCPort = GUI.TextField(new Rect(Screen.width / 4 + 5, 125, 200, 20), outgoingOSCPort);

                if(GUI.Button(new Rect(Screen.width/4+5, 150, 50, 20),"Cancel", GUI.skin.GetStyle("button")))
                {
                    amAddingOSCDestination = false;
                }

                if(GUI.Button(new Rect(Screen.width / 4 + Screen.width / 8 - 100, 150, Screen.width / 8 - 10, 20), "Create OSC Target", GUI.skin.GetStyle("button")))
                {
                    amAddingOSCDestination = false;
                }
            }

            // nothing more to show until the Q List exists
            if(qlist == null){ return; }

            // Set up the large list button style
            GUI.skin.button.fontSize = 12;

            //only show this if we're in the LAIT Event server or not in the Syncpoint Editor
            if(SceneManager.GetActiveScene().name != "SyncPointCreator")
            {
              // Tells every client to reset through the shared server player entity.
              if (GUI.Button(new Rect(Screen.width / 4- Screen.width / 8, 5, Screen.width / 8 - 10, 20), "Reload"))
              {
                    // send an RPC to all clients
                    serverPlayerEntity.RpcReset();
              }
            }
            // show the button to enable adding a new OSC target
            if(GUI.Button(new Rect(Screen.width / 4 + 5, 5, Screen.width / 8 - 10, 20), "Create OSC Target", GUI.skin.GetStyle("button")))
            {
                 amAddingOSCDestination = true;   
            }

            // show the button to un-chosen the random player
            if(GUI.Button(new Rect(Screen.width / 4 + Screen.width / 8, 5, Screen.width / 8 - 10, 20), "Clear Virus", GUI.skin.GetStyle("button")))
            {
                  // Forgets every client that was already sent a P2P syncpoint, so any client can
                  // be picked again.
                  chosenPlayers.Clear();
                  qlist.RelinkGoToQViruses();
            }

            // you need the class to show the dropdown
            Popup p = Popup.Instance;

            // Stays -1 unless the popup reports a selected row. The row index is used directly as
            // the syncpoint index.
            int show_syncpoint_index = -1;

            // in the syncpoints server, show the list normally
            if(SceneManager.GetActiveScene().name != "SyncPointCreator")
            {
                // set the font size of the syncpoints list button
                GUI.skin.button.fontSize = 14;
            
                // create the list with content_list being the array of GUIContents, in listStyle
                show_syncpoint_index = p.List(new Rect(Screen.width / 2, 5, Screen.width / 2 - 20, 14), content_list, listStyle);

            }
            else
            {
            // set the font size of the 'small' syncpoints list button
                GUI.skin.button.fontSize = 10;

            // if we're in the syncpoints server, move the display to the middle of the screen
                show_syncpoint_index = p.List(new Rect(Screen.width / 2 - 100, 30, 400, 13), content_list, listStyle);
            }
            


            
            // if the popup index number is > -1 then we have selected an item
            if(show_syncpoint_index > -1)
                {
                       // if virus, choose a person and have them show
                       if(qlist.syncpoints[show_syncpoint_index].IsP2P)
                       {
                            // A P2P syncpoint goes only to randomly chosen clients. Every other
                            // syncpoint is broadcast by RPC.
                            SendAViralSyncpoint(show_syncpoint_index);
                       }    
                       else
                       {
                            serverPlayerEntity.RpcCueSyncpoint(show_syncpoint_index);
                       }
                }

            // display the metrics in the window
            ShowMetrics();
        }
       
    }

    /// <summary>
    /// Show server metrics
    /// </summary>
    void ShowMetrics()
    {
        //only show metrics ifo we're in the LAIT Event server
        if(SceneManager.GetActiveScene().name != "SyncPointCreator")
        {
            // Keeps the highest player count seen since startup. The box shows current players,
            // that maximum and the raw connection count.
            if (NetworkManager.singleton.numPlayers > maxPlayers) maxPlayers = NetworkManager.singleton.numPlayers;
            GUI.Box(new Rect(10, 5, 100, 30), string.Format("{0} conn(s) / {1} / {2}", NetworkManager.singleton.numPlayers, maxPlayers, NetworkServer.connections.Count), metricLabelStyle);
        }
        else 
        {
            // messages from the file server that may not be found
            GUI.Label(new Rect(5, 5, 500, 30), FileServerMessage, metricLabelStyleSmall);
            GUI.Label(new Rect(Screen.width/2-100, 5, 500, 30), FileNameMessage, metricLabelStyleSmall);

            // message about the master server
            GUI.Label(new Rect(5, Screen.height-50, 500, 30), MasterServerMessage, metricLabelStyleSmall);

            // display the number of connections
            GUI.Box(new Rect(5, Screen.height-50+15, 500, 30), string.Format("Total : {0} connection(s)", Network.connections.Length), metricLabelStyleSmall);

        }
    }


    /// <summary>
    /// Forces a user to show a Syncpoint; called directly rather than sending as a Message
    /// since the message already contains the ID being sent here.
    /// </summary>
    /// <param name="which">The identifier for this Syncpoint.</param>
    /// <param name="nid">The network identifier of the client.</param>
    public void CueSyncpointOnSpecificClient(int which, int nid)
    {
        // Sends to one connection id. It is not recorded in chosenPlayers.
        SyncPointMessage cueMessage = new SyncPointMessage();
        cueMessage.syncpoint = which;
         
        // send the message with the ID associated with the syncpoint
		NetworkServer.SendToClient(nid, MyMsgType.SyncpointReceive, cueMessage);
    }


    /// <summary>
    /// Sends the a message to P2P p2p clients a viral syncpoint message.
    /// </summary>
    /// <param name="qNum">Qlist tuple of time|Sync ID for Syncpoint being sent</param>
    /// <param name="numToSend">number of clients to randomly send to.</param>
    public void SendAViralSyncpoint(int qNum, int numToSend = -1, int vecID = -99)
    {
                // Sends syncpoint qNum to randomly chosen connections. numToSend overrides the
                // target count. vecID, when given, records qNum|vecID as already chosen.
                DebugConsole.Log("in SAVS");
                // if vecID != then we are called by PulseReceive, which also has the vectorID and wants us to store it in code
                if(vecID != -99)
                {
                    chosenPlayers.Add(qNum + "|" + vecID.ToString());
                }

    	        SyncPointMessage message = new SyncPointMessage();
    	        message.syncpoint = qNum;
                int currP2PTargetCount = 0;

                if(numToSend != -1)
                {
                    currP2PTargetCount = numToSend;
                }
                else if(scaleP2PTargetNumberToAudienceSize)
                {
                    // The target count is a percentage of the audience, rounded up. Example: a
                    // target count of 10 with AudienceSize 250 gives ceil(10 * 2.5) = 25.
                    currP2PTargetCount = (int)(Math.Ceiling(qlist.syncpoints[qNum].P2PTargetCount * (audienceSize/100.0f)));
                }
                else
                {
                    currP2PTargetCount = qlist.syncpoints[qNum].P2PTargetCount;
                }

                DebugConsole.Log("currP2PTargetCount " + currP2PTargetCount);                

                // counter for breaking the loop if we get into a stall
                int breakLoopCounter = 0;
                                
                // Each client is recorded as "qNum|connectionId", so a client gets a given P2P
                // syncpoint at most once until "Clear Virus" is pressed.
                for (int i = 0; i < currP2PTargetCount; i++)
                {
                    Debug.Log("count " + (NetworkServer.connections.Count-i-1));

                    // if we have more connections than targets for the Viral Syncpoint
                    if (NetworkServer.connections.Count-i > 0)
                    {
                        //send the P2P message to a "random" connection

                        //if the person chosen hasn't been chosen (meaning they've been sent a virus) yet
                        //be sure that we don't pick the same person twice
                          int randomPerson = UnityEngine.Random.Range(1, NetworkServer.connections.Count);
                        // Random.Range with int arguments excludes the upper bound, so ids run
                        // from 1 to Count-1 and connection 0 is never picked.
                        if(!chosenPlayers.Contains(qNum + "|" + randomPerson))
                              {
                                      DebugConsole.Log(qNum + "|" + randomPerson);
                                      chosenPlayers.Add(qNum + "|" + randomPerson);
                                      DebugConsole.Log("Sending a Virus to " + randomPerson + ", " + qlist.syncpoints[qNum].P2PTargetCount + " out of " + NetworkServer.connections.Count);
                                      NetworkServer.SendToClient(randomPerson, MyMsgType.SyncpointReceive, message);
                              }
                             else
                            {
                                // A repeated pick does not count toward the target. After more
                                // than 10 repeats the loop gives up and sends fewer than
                                // requested.
                                breakLoopCounter++;
                                if(breakLoopCounter>10)
                                { 
                                    break;
                                }

                                i--;
                                continue;
                                // loop again
                            }
                 
                     }
                }
    }

    /// <summary>
    /// Calculates the projected points of the intersection of the plane of the image
    /// and the vectors pointed from each camera. For IPC this does not use Vuforia's warping matrix
    /// </summary>
    /// <returns>The image projection plane.</returns>
    public IEnumerator calculateImageProjectionPlane(string datastoreKey)
    {
        // datastoreKey must contain "_". The text after the first "_" is the index used in the
        // "rawRecoVector_" and "normalizedVector_" keys.
        DebugConsole.Log("Server is calculating " + datastoreKey);

        string indx = datastoreKey.Split('_')[1];

        // clear this before beginning an update
        initialVectors.Clear();

        // lock the server
        CALCULATING_IMAGE_PROJECTION = true;
        
        // wait to be sure that the clients have sent the vectors (wait due to server in China / clients in US, etc
        yield return new WaitForSeconds(RECOGNITION_LATENCY_FACTOR);
       
        // Clients without datastoreKey and zero vectors "{0,0,0}" are left out.
        foreach(int k in clientValues.Keys)
        {
            if(clientValues[k].ContainsKey("rawRecoVector_"+indx) && clientValues[k][datastoreKey] != "{0,0,0}")
            {
                DebugConsole.Log("A) Server's clientValues " + k + ":" + clientValues[k][datastoreKey]);    
                initialVectors[k] = (Vector3)DataUtilities.Parse(string.Empty, JSONNode.Parse(clientValues[k][datastoreKey]));
            }
        }
        
        // The coordinates come back in the same order as initialVectors.Values, and the send loop
        // below depends on that matching order.
        List<Vector2> projectedCoordinates = ImageProjectionUtilities.getImageCoords(initialVectors.Values);

        // wait for the plane calculation to be done before sending a anything (could wait on fewer clients)
        yield return new WaitForSeconds(PROJECTION_PLANE_CALC_FACTOR);
        
        // index into the projectedCoordinates List<> for what is being sent to the corresponding client (dictionary order)
        int i = 0;

        // send datastore values with the appropriate label (rawRecoVector_<indx>) and value to the client
        // vecToProcess is the raw value and will be calculated here, coords are the final normalized image coordinates
        foreach(int client in initialVectors.Keys)
        {
            DataStorePutMessage messageX = new DataStorePutMessage();
            messageX.dsKey = "normalizedVectorInt_x";
            // Sends each coordinate multiplied by 100 and rounded. For example, 0.437 becomes
            // "44".
            messageX.dsValue = Convert.ToString( Mathf.Round(projectedCoordinates[i].x * 100.0f ));
            NetworkServer.SendToClient(client, MyMsgType.DataStorePut, messageX );

            DataStorePutMessage messageY = new DataStorePutMessage();
            messageY.dsKey = "normalizedVectorInt_y";
            messageY.dsValue =  Convert.ToString( Mathf.Round(projectedCoordinates[i].y * 100.0f ));
            NetworkServer.SendToClient(client, MyMsgType.DataStorePut, messageY );

            clientValues[client]["normalizedVector_" + indx] = DataUtilities.Serialize(projectedCoordinates[i]).ToString();
            Debug.Log("Server's projected coords " + client + ":" + clientValues[client]["normalizedVector_" + indx]);
           
            i++;
        }
             
        // send the normalize vector with the value calculated
        foreach(int client in clientValues.Keys)
        {
            // Only clients that got a projection this round, or in an earlier round with the same
            // index, receive a NormVector.
            if(clientValues[client].ContainsKey("normalizedVector_" + indx))
            {
                NormVectorMessage message = new NormVectorMessage();
                message.normVector = clientValues[client]["normalizedVector_" + indx];
                NetworkServer.SendToClient(client, MyMsgType.NormVector, message );
            }
        }
        
        // unlock server
        CALCULATING_IMAGE_PROJECTION = false;
       
    }
  
    /// <summary>
    /// Calls the QList class reset
    /// </summary>
    public void ResetQList()
    {
        if(qlist != null){
            qlist.reset();
        }
    
        // Destroys every GameObject not tagged "Persistent", including the QList object.
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
        {
            if (go != null && go.tag != "Persistent")
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }


    public void clearQList()
    {
        qlist.disableSyncpoints();

    }

    public void reset( string fname )
    {
        ResetQList();
        StartCoroutine( StartServerFromEditor( fname ) );


    }

    public QList returnQList()
    {
        return qlist;
    }

    /// <summary>
    /// Gets the Q List.
    /// </summary>
    /// <returns>The Q List.</returns>
    public IEnumerator getQList(string qListUrl)
    {
        Debug.Log("qListUrl " + qListUrl);
        this.qListUrl = qListUrl;

        // Builds the cue list from whatever text comes back. A failed download is logged and leaves
        // weHaveBuiltQList unset.
        WWW www = new WWW(qListUrl);

        yield return www;

        if (www.error != null) { Debug.LogError("Cue list download failed: " + www.error); }

        createQlist( www.text );
        weHaveBuiltQList = www.error == null;
        www.Dispose();
        yield return null;

    }

    public IEnumerator getQListByName( string fname )
    {

        WWWForm wwwf = new WWWForm();
        wwwf.AddField("fname", fname);

        // Posts the file name and builds the cue list from the response, then broadcasts the
        // syncpoint last executed in it.
        WWW www = new WWW("http://fileserver.example/laitconn/downloadLAITianFiles.php",  wwwf);

        yield return www ;
        if (www.error != null) { Debug.LogError("Cue list download failed: " + www.error); }

        createQlist( www.text );

        // shout it out to everyone to show the first syncpoint
        serverPlayerEntity.RpcCueSyncpoint(qlist.lastExecutedSyncpoint);
        weHaveBuiltQList = www.error == null;
        www.Dispose();
        
        yield return null;

    }

    /// <summary>
    /// Creates the Q List from the downloaded text file
    /// </summary>
    /// <param name="json_string">String identifying the Q List - Usually from a Web URL</param>
    private void createQlist( string json_string )
    {
        // create a new game object and attach a QList
        GameObject qobj = new GameObject();
        qobj.name = QList.NAME;
        qlist =  qobj.AddComponent<QList>();

          // initialize everything in the file
        qlist.Initialize( json_string );
        StartCoroutine( BuildSyncpointList() );
        
    }
    
    /// <summary>
    /// 
    /// Build a list of syncpoint names for the syncpoint list button
    /// This utilizes the 'chunks' array to add a space in between each
    /// group 
    /// 
    /// </summary>
    public IEnumerator BuildSyncpointList()
    {
        // Polls until the cue list has syncpoints. It waits forever if the list stays empty.
        while( qlist.GetSyncpoints().Count == 0 )
        {
            yield return new WaitForSeconds( 0.1f );
        }

        // index value of the content_list name main index
        int indx = 0;

        // count the current number of chunks so far
        int chunk_count = 0;
        
        // count the number of content in the Q list
        int chunk_being_viewed = qlist.chunkSizes.Count - 1;
        
        // set the length of the content_list
        content_list = new GUIContent[ qlist.GetSyncpoints().Count ];
        
        foreach( Syncpoint s in qlist.GetSyncpoints() )
        {
             Debug.Log(qlist.chunkSizes[ chunk_being_viewed ]);
             // if we have seen all the chunk_count values in this chunk, reset the chunk
             // and move to the next chunk
             if( chunk_count >= qlist.chunkSizes[ chunk_being_viewed ])
             {
                chunk_count=0;
                chunk_being_viewed--;
             }
             // set the next array in content_list
             content_list[ indx ] = new GUIContent( indx + " " + s.label );
             indx++;
             chunk_count++;
        }
        
        Debug.Log("Total Syncpoints: " + content_list.Length );

        while( qlist.GetSyncpoints().Count < content_list.Length )
        {
            yield return new WaitForSeconds( 0.1f );
        }

        yield return null;
    
    }

    
    /// <summary>
    /// Starts the server. This downloads the data from file. The location of this file, given in srvrConfigFile,
    /// can either be decorated with http:// to specify a download from an actual server, or can be a resource within the ES application
    /// </summary>
    /// <returns>Sets allFileText to the JSON that is read in</returns>
    IEnumerator StartServer()
    {
       
       // srvrConfigFile is handed to WWW as it stands, so it needs a scheme WWW accepts.
       WWW www = new WWW (srvrConfigFile);
 
       yield return www;
 
       allFileText = www.text;
 
       // parse the JSON for reading by QList
       N = JSON.Parse (allFileText);

       www.Dispose();
       // The config JSON must have a "qListUrl" string. The cue list download only starts after
       // the config has loaded.
       StartCoroutine( getQList(N["qListUrl"]) );

     }


    /// <summary>
    /// Starts the LAN server.
    /// At the LAIT Event we prefer a local IP address
    /// </summary>
    /// <returns>The LAN server.</returns>
    IEnumerator StartLANServer()
    {
        DebugConsole.Log("Starting LAN Server=" + Constants.LAN_IP);
        qListUrl = "http://" + Constants.LAN_IP + "/LAIT_FILE.json";

         StartCoroutine( getQList("http://" + Constants.LAN_IP + "/LAIT_FILE.json") );
         // The LAN host uses the same port, 25000, as the internet listener.
         NetworkManager.singleton.networkPort = Constants.LAN_PORT;
         NetworkManager.singleton.StartHost();
         yield return null;

    }


    /// <summary>
    /// Loads the named config to get qListUrl, then fetches the cue list through the POST-by-name
    /// endpoint.
    /// </summary>
    IEnumerator StartServerFromEditor( string fname )
    {

        WWW www = new WWW("http://fileserver.example/laitconn/serverConfigs/" + fname  );
 
       yield return www;
 
       allFileText = www.text;
       www.Dispose();
 
       N = JSON.Parse (allFileText);

       qListUrl = N["qListUrl"];

       StartCoroutine( getQListByName( fname ) );

     }

   void OnServerInitialized ()
       {
        MasterServerMessage = "Server Initialized";
       }
 
   void OnMasterServerEvent ( MasterServerEvent mse )
       {
           if ( mse == MasterServerEvent.RegistrationSucceeded )
           {
               MasterServerMessage = "Server Registered!";
           }
           if ( mse == MasterServerEvent.RegistrationFailedNoServer )
           {
                MasterServerMessage = "Registration failed because no server is running.";
           }
           if ( mse == MasterServerEvent.RegistrationFailedGameType )
           {
                MasterServerMessage = "Registration an empty game type was given.";
           }
           if ( mse == MasterServerEvent.RegistrationFailedGameName ) 
           {
                MasterServerMessage = "Registration failed because an empty game name was given.";
           }
    }
}
