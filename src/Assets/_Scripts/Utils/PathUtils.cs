/*
 * Builds paths in the folder above Application.dataPath by string concatenation, with a trailing
 * separator.
 */
using UnityEngine;

public class PathUtils
{

    public PathUtils()
    {

    }

    public static string GetPath(string path)
    {
        return Application.dataPath + "/../" + path;
    }

    public static string GetRootPath()
    {
        return Application.dataPath + "/../";
    }
}
