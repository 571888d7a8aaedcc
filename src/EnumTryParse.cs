/*
 * Wraps Enum.Parse so that a failed parse gives null or default(T) instead of an exception.
 */
using System;
using UnityEngine;

public class EnumTryParse
{
    public EnumTryParse()
    {
    }

    public static object TryParse(System.Type type,String parsingString)
    {
        object enumValue = null;

        try
        {
            // Enum.Parse matches names case-sensitively and also accepts numeric strings.
            enumValue = Enum.Parse(type,parsingString);
        }
        catch (SystemException)
        {
        }

        return enumValue;
    }

	public static T TryParse<T>(System.Type type,String parsingString)
	{
		try
		{
			// A bad name, a null string, a non-enum type or a cast to the wrong T all throw
			// SystemException subclasses and end up here. For an enum T, default(T) is the value
			// 0, so a failure looks the same as the member with that value.
			return (T)Enum.Parse(type,parsingString);
		}
		catch (SystemException)
		{
		}
		
		return default(T);
	}
}
