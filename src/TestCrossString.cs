/*
 * Splits a string into two strings of the same length by interleaving its characters with random
 * filler. Even positions go to the first output and odd positions to the second. At each position,
 * the other output gets a random character from a 64-character alphabet. SplitString never reads
 * the SourceString field.
 */
using UnityEngine;
using System;

public class TestCrossString : MonoBehaviour
{
    public string SourceString = string.Empty;

    public void SplitString(string sourceString, out string splited1, out string splited2)
    {
        string randomString = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        splited1 = string.Empty;
        splited2 = string.Empty;

        // Reseeds Unity's shared random generator from the clock on every call, which also changes
        // the sequence seen by other users of UnityEngine.Random.
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

        for (int i = 0; i < sourceString.Length; ++i)
        {
            // generate random number
            int r = UnityEngine.Random.Range(0, randomString.Length);

            // Example: "abc" yields "a?c" and "?b?", where ? is filler; an empty input gives two
            // empty strings.
            if (i % 2 == 0)
            {
                // splited1 will contain the original data
                splited1 += sourceString[i];
                splited2 += randomString[r];
            }
            else
            {
                // splited2 will contain the original data
                splited1 += randomString[r];
                splited2 += sourceString[i];
            }
        }
    }
}
