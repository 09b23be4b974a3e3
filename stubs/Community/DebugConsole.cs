// Stand-in for the community script DebugConsole: its lines go to the log and, while it is
// visible, to the screen as a label each.
using System.Collections.Generic;
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
    private static DebugConsole console;
    private static readonly List<string> lines = new List<string>();

    public bool visible;
    public Vector3 defaultGuiScale = new Vector3(1, 1, 1);

    public static DebugConsole instance
    {
        get
        {
            if (console == null) console = new GameObject("DebugConsole").AddComponent<DebugConsole>();
            return console;
        }
    }

    public static void Log(string message)
    {
        lines.Add(message);
        if (lines.Count > 10) lines.RemoveAt(0);
        Debug.Log("[console] " + message);
    }

    private void OnGUI()
    {
        if (!visible) return;
        for (int i = 0; i < lines.Count; i++)
        {
            GUI.Label(new Rect(5, Screen.height - 20 * (lines.Count - i), Screen.width - 10, 20), lines[i]);
        }
    }
}
