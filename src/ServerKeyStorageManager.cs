/*
 * Base component for data stored under one server key; subclasses override the virtual methods to
 * build the data to send, name the key, set a version and parse the server's copy.
 */
using UnityEngine;

public class ServerKeyStorageManager : MonoBehaviour
{
    /// <summary>
    /// Set only through SetParsingError in this class.
    /// </summary>
    protected bool ParsingError;

    public ServerKeyStorageManager()
    {
    }

    public virtual JSONObject MakeServerReportingSendData()
    {
        return null;
    }

    public virtual string GetStorageKeyName()
    {
        return "UnknownKey";
    }

    public virtual int GetKeyStorageVersion()
    {
        return 1;
    }

    public virtual void BuildKeyStorageFromServer(JSONObject jsonKeyStorage)
    {
    }

    public virtual void OnReportedToServer()
    {
    }

    public bool IsParsingError()
    {
        return this.ParsingError;
    }

    public void SetParsingError(bool parsingError)
    {
        this.ParsingError = parsingError;
    }
}
