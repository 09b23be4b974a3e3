/*
 * Static helpers that convert between JSON module parameters and Unity values. Parse picks a
 * reader by attribute name and produces colors, strings, ints, floats or Vector3s; the Serialize
 * overloads go the other way. Colors use a five-element form with a leading random flag, which
 * GetColor reads back. Float and color entries may hold "DS::key|operand" strings, resolved at
 * read time against the datastore of the scene object named QList.
 */
using UnityEngine;
using SimpleJSON; // JSON library
using System.Collections.Generic;
using System;

public class DataUtilities
{
    // declare backup values for values(for robustness w.r.t JSON parsing errorz)
    private static readonly Dictionary<string, ValueType> ValueTable;

    /// <summary>
    /// Runs once before first use; only the four keys set here exist.
    /// </summary>
    static DataUtilities()
    {
        ValueTable = new Dictionary<string, ValueType>();
        ValueTable["color"] = new Color(1, 1, 1, 1);
        ValueTable["position"] = new Vector3(0, 1, 0);
        ValueTable["rotation"] = new Vector3(0, 0, 0); //same data type as position
        ValueTable["localScale"] = new Vector3(0.125f, 0.125f, 0.125f);
    }

    /// <summary>
    /// Unknown keys throw KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public static ValueType GetDefaultValue(string key)
    {
        return ValueTable[key];
    }

    public static JSONNode GetDefault(string key)
    {
        // Rotation is stored as a Vector3, so its default serializes to three numbers, not a
        // quaternion's four.
        return Serialize(ValueTable[key]);
    }

    /// <summary>
    /// Writes x, y, z, w in that order.
    /// </summary>
    private static JSONArray Serialize(Quaternion obj)
    {
        JSONArray output = new JSONArray();
        output.Add(new JSONData(obj.x));
        output.Add(new JSONData(obj.y));
        output.Add(new JSONData(obj.z));
        output.Add(new JSONData(obj.w));
        return output;
    }

    public static JSONNode Serialize(ValueType obj)
    {
        // Vector2 is not dispatched here, so a boxed Vector2 throws ArgumentException; bool yields
        // null; an int gives its number.
        if (obj is Color)
        {
            return Serialize((Color)obj);
        }
        else if (obj is Vector3)
        {
            return Serialize((Vector3)obj);
        }
        else if (obj is Quaternion)
        {
            return Serialize((Quaternion)obj);
        }
        else if (obj is Vector4)
        {
            return Serialize((Vector4)obj);
        }
        else if (obj is bool)
        {
            return null;
        }
        else if (obj is int)
        {
            return new JSONData((int)obj);
        }
        else
        {
            throw new ArgumentException(obj.GetType().ToString());
        }
    }

    public static JSONArray GetDefaultColorJSON()
    {
        // The color default serializes to [false, 1, 1, 1, 1].
        return Serialize(ValueTable["color"]).AsArray;
    }

    public static JSONArray GetDefaultPosition()
    {
        return Serialize(ValueTable["position"]).AsArray;
    }

    public static JSONArray GetRandomPosition()
    {
        // GetRandomVector's static type is Vector3, so this binds to the Vector3 overload and
        // returns three values each between 0 and 1.
        return Serialize(GetRandomVector());
    }

    public static Vector3 GetRandomVector()
    {
        return new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
    }


    public static JSONArray GetDefaultRotation()
    {
        return Serialize(ValueTable["rotation"]).AsArray;
    }

    // assets
    public static Font GetFont(JSONNode parameter)
    {
        // A null parameter returns null without loading anything.
        return (parameter != null) ? Resources.Load(string.Format("Fonts/{0}", parameter.Value)) as Font : null;
    }

    public static Material GetFontMaterial(JSONNode parameter)
    {
        return (parameter != null) ? Resources.Load(string.Format("Fonts/{0}/Font Material", parameter.Value)) as Material : null;
    }

    public static JSONArray GetDefaultScale()
    {
        return Serialize(ValueTable["localScale"]).AsArray;
    }

    /// <summary>
    /// Name matching is exact and case-sensitive; "Stage" reads an int, and the audio and speed
    /// names read floats that may reference the datastore.
    /// </summary>
    public static System.Object Parse(string name, JSONNode parameters)
    {
        if (name.Equals("color"))
        {
            return GetColor(parameters.AsArray);
        }
        else if (name.Equals("text"))
        {
            return parameters.Value;
        }
        else if (name.Equals("Volume"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("HPFCutoff"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("HPFResonance"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("LPFCutoff"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("LPFResonance"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("Stage"))
        {
            return parameters.AsInt;
        }
        else if (name.Equals("Speed"))
        {
            return GetFloatWithDSCheck(parameters);
        }
        else if (name.Equals("ParticleColor"))
        {
            return GetColor(parameters.AsArray);
        }
        else
        {
            // Every name not listed above, including position, rotation and localScale, is read as
            // a Vector3, from an array [x,y,z] or a keyless object {x,y,z}.
            return GetVector3Float(parameters.AsArray ?? (JSONNode)parameters.AsObject);
        }
    }

    /// <summary>
    /// True when any array element, or the single value, contains "DS::" anywhere.
    /// </summary>
    public static bool CheckForDatastoreValue(JSONNode parameters)
    {
        if (parameters.AsArray != null)
        {
            for (int i = 0; i < parameters.AsArray.Count; i++)
            {
                string param = parameters[i];
                if (param.Contains("DS::"))
                {
                    return true;
                }
            }
        }
        else
        {
            string param = parameters;
            if (param.Contains("DS::"))
            {
                return true;
            }
        }
        return false;
    }

    public static Vector3 GetPosition(JSONArray parameters)
    {
        return new Vector3(parameters[0].AsFloat, parameters[1].AsFloat, parameters[2].AsFloat);
    }

    /// <summary>
    /// "DS::speed|2" multiplies the stored "speed" by 2, and "DS::speed|+2" adds 2; with speed 3
    /// these give 6 and 5, since float.Parse accepts the leading plus sign.
    /// </summary>
    public static float GetFloatWithDSCheck(JSONNode parameters)
    {
        string val = parameters;

        if (val.Contains("DS::"))
        {
            // The four prefix characters are dropped and the rest is split at '|' into key and
            // operand, so the operand part is required.
            string[] dsInfo = val.Substring(4).Split('|');
            if (GameObject.Find("QList"))
            {
                QList qList = GameObject.Find("QList").GetComponent<QList>();
                if (qList.ServiceManager.Datastore.Get(dsInfo[0]) != null)
                {
                    if (dsInfo[1].Contains("+"))
                    {
                        return qList.ServiceManager.Datastore.Get(dsInfo[0]).AsFloat + float.Parse(dsInfo[1]);
                    }
                    else
                    {
                        return qList.ServiceManager.Datastore.Get(dsInfo[0]).AsFloat * float.Parse(dsInfo[1]);
                    }
                }
                // A missing datastore key yields 0; without a QList object the string falls
                // through to AsFloat below.
                return 0;
            }
        }
        return parameters.AsFloat;
    }

    public static AudioClip GetAudioClip(JSONNode parameter)
    {
        return (parameter != null) ? Resources.Load(string.Format("Audio/{0}", parameter.Value)) as AudioClip : null;
    }

    /// <summary>
    /// Only the lowercase and PascalCase spellings listed match; null and anything else give
    /// MiddleCenter.
    /// </summary>
    public static TextAnchor GetAlignment(string parameter)
    {
        if (parameter == null)
        {
            return TextAnchor.MiddleCenter;
        }
        else if (parameter.Equals("left") || parameter.Equals("Left"))
        {
            return TextAnchor.MiddleLeft;
        }
        else if (parameter.Equals("right") || parameter.Equals("Right"))
        {
            return TextAnchor.MiddleRight;
        }
        else if (parameter.Equals("upperleft") || parameter.Equals("UpperLeft"))
        {
            return TextAnchor.UpperLeft;
        }
        else if (parameter.Equals("upperright") || parameter.Equals("UpperRight"))
        {
            return TextAnchor.UpperRight;
        }
        else if (parameter.Equals("uppercenter") || parameter.Equals("UpperCenter"))
        {
            return TextAnchor.UpperCenter;
        }
        else if (parameter.Equals("lowerleft") || parameter.Equals("LowerLeft"))
        {
            return TextAnchor.LowerLeft;
        }
        else if (parameter.Equals("lowerright") || parameter.Equals("LowerRight"))
        {
            return TextAnchor.LowerRight;
        }
        else if (parameter.Equals("lowercenter") || parameter.Equals("LowerCenter"))
        {
            return TextAnchor.LowerCenter;
        }
        else
        {
            return TextAnchor.MiddleCenter;
        }
    }

    /// <summary>
    /// Index 0 is the random flag written by Serialize(Color), so components come from indexes 1 to
    /// 4 and the array needs at least five entries. Datastore references resolve as in
    /// GetFloatWithDSCheck; if no QList object exists, such a component stays 0.
    /// </summary>
    public static Color GetColorFromArray(JSONArray parameter)
    {
        float[] rgba = new float[parameter.Count];

        for (int i = 0; i < parameter.Count; ++i)
        {
            string param = parameter[i];


            if (param.Contains("DS::"))
            {
                string[] dsInfo = param.Substring(4).Split('|');
                if (GameObject.Find("QList"))
                {
                    QList qList = GameObject.Find("QList").GetComponent<QList>();
                    if (qList.ServiceManager.Datastore.Get(dsInfo[0]) != null)
                    {
                        if (dsInfo[1].Contains("+"))
                        {
                            rgba[i] = qList.ServiceManager.Datastore.Get(dsInfo[0]).AsFloat + float.Parse(dsInfo[1]);
                        }
                        else
                        {
                            rgba[i] = qList.ServiceManager.Datastore.Get(dsInfo[0]).AsFloat * float.Parse(dsInfo[1]);
                        }
                    }
                    else
                    {
                        rgba[i] = 0f;
                    }
                }
            }
            else
            {
                rgba[i] = parameter[i].AsFloat;
            }
        }

        return new Color(rgba[1], rgba[2], rgba[3], rgba[4]);
    }

    public static Color GetColor(JSONArray parameter)
    {
        // A true flag ignores the rest and returns random r, g, b and alpha.
        if (parameter[0].AsBool)
        {
            return GetRandomColor();
        }
        return GetColorFromArray(parameter);
    }

    public static Color GetRandomColor()
    {
        return new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
    }

    public static JSONArray Serialize(Color color)
    {
        JSONArray output = new JSONArray();
        // The leading false is the "not random" flag that GetColor checks.
        output.Add(new JSONData(false));
        output.Add(new JSONData(color.r));
        output.Add(new JSONData(color.g));
        output.Add(new JSONData(color.b));
        output.Add(new JSONData(color.a));
        return output;
    }

    public static JSONArray Serialize(Vector3 vector)
    {
        JSONArray output = new JSONArray();

        // Vector3's indexer maps 0, 1, 2 to x, y, z.
        for (int i = 0; i <= 2; ++i)
        {
            output.Add(new JSONData(vector[i]));
        }
        return output;
    }

    public static JSONArray Serialize(Vector2 vector)
    {
        JSONArray output = new JSONArray();

        for (int i = 0; i <= 1; ++i)
        {
            output.Add(new JSONData(vector[i]));
        }
        return output;
    }

    public static JSONArray Serialize(Vector4 vector)
    {
        JSONArray output = new JSONArray();
        for (int i = 0; i <= 3; ++i)
        {
            output.Add(new JSONData(vector[i]));
        }
        return output;
    }

    public static JSONNode Serialize(object data)
    {
        if (data is ValueType)
        {
            // The static type ValueType selects the dispatching overload above.
            return Serialize(data as ValueType);
        }
        else if (data is string)
        {
            return new JSONData(data as string);
        }
        // Reference types other than string throw here.
        throw new Exception("Cannot serialize data of type" + data.GetType().ToString());
    }

    public static Vector3 GetVector3Float(JSONNode parameter)
    {
        // A null node gives Vector3.zero after a log message instead of throwing.
        if (parameter == null)
        {
            Debug.Log("null vector3");
            return Vector3.zero;
        }
        return new Vector3(parameter[0].AsFloat, parameter[1].AsFloat, parameter[2].AsFloat);
    }

    public static List<string> GetAttributeKeys(JSONNode parameters, string key)
    {
        // Returns the member names of the child node under key.
        return System.Linq.Enumerable.ToList(parameters[key].Keys);
    }
}
