/*
 * Both Log overloads have empty bodies, so every call, such as those in FileScript, does nothing.
 */
using UnityEngine;

public class CDebug
{
    public CDebug()
    {
    }

    public static void Log(string text)
    {
    }
    public static void Log(object obj)
    {
    }
}
