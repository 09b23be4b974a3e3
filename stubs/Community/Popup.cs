// Stand-in for the community script Popup: a drop-down list drawn with the GUI. A tap on its
// button opens it; a tap on a row closes it and returns that row's index, else -1.
using UnityEngine;

public class Popup
{
    internal static Popup popup;
    private bool open;

    public static Popup Instance
    {
        get { return popup ?? (popup = new Popup()); }
    }

    public int List(Rect position, GUIContent[] listContent, GUIStyle listStyle)
    {
        if (listContent == null || listContent.Length == 0) return -1;
        if (GUI.Button(position, open ? "close list" : "open list", listStyle)) open = !open;
        if (!open) return -1;
        int picked = -1;
        for (int i = 0; i < listContent.Length; i++)
        {
            Rect row = new Rect(position.x, position.y + (i + 1) * (position.height + 8), position.width, position.height + 8);
            if (listContent[i] != null && GUI.Button(row, listContent[i].text, listStyle)) picked = i;
        }
        if (picked > -1) open = false;
        return picked;
    }
}
