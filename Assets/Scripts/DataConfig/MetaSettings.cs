/*
 * ScriptableObject asset holding version, build date and service URL strings.
 */
using UnityEngine;

public class MetaSettings : ScriptableObject
{
    public string GameVersion;
    public string LastBuildDate;
    public string WebServiceURLCheck;

    public MetaSettings()
    {

    }

}
