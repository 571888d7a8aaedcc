/*
 * Static comparers that return -1, 0 or 1 in the form List.Sort expects. CompareVector3 and
 * CompareGameObjectDepth reduce their arguments to floats and reuse CompareFloat.
 */
using UnityEngine;

public class BasicCompare
{
	public BasicCompare()
	{
	}

	public static int CompareFloat(float a,float b)
	{
		int result = 0;;

		// If either value is NaN, both tests fail and the result is 0.
		if(a-b < 0f)
			result = -1;
		else if(a-b > 0f)
			result = 1;
		
		return result;
	}

	public static int CompareVector3(Vector3 a,Vector3 b)
	{
		// Only squared length counts, so (3,4,0) and (0,0,5) both give 25 and compare equal.
		return CompareFloat(a.sqrMagnitude,b.sqrMagnitude);
	}

	public static int CompareLong(long a,long b)
	{
		int result = 0;;
		
		if(a-b < 0)
			result = -1;
		else if(a-b > 0)
			result = 1;
		
		return result;
	}
	
	public static int CompareGameObjectDepth(GameObject a,GameObject b)
	{
		// Unity overloads == so that destroyed objects also count as null here; null objects sort
		// before live ones, which sort by z ascending.
		if( a == null && b == null )
		{
			return 0;
		}
		else if( a == null )
		{
			return -1;
		}
		else if( b == null )
		{
			return 1;
		}
		else
		{
			return CompareFloat(a.transform.position.z,b.transform.position.z);
		}
	}
}
