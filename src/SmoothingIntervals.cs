using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SmoothingIntervals
{
	// cutting point를 지날 때만 cutting interval을 변화시키는 구간.
	public List<float> CutPoints = new List<float>();

	// cutting point 사이에 sliding zone 설정해서 partial coloring에 사용되는 값.
	public List<float> SlidingSize = new List<float>();

	/// <summary>
	/// CutPoints and SlidingSize are parallel lists and must stay the same length; CutPoints is
	/// assumed ascending.
	/// </summary>
	public void AddCutPoint(float cutPoint, float slidingSize)
	{
		CutPoints.Add(cutPoint);
		SlidingSize.Add(slidingSize);
	}
	
	// point 값을 받아서 적용되는 interval을 리턴하는 함수
	public int ComputeCutInterval(float point) 
	{
		for(int i=0; i<CutPoints.Count; ++i)
		{
			if(point < CutPoints[i])
			{
				return i;
			}
		}

		// A point past every cut point falls in the last interval, equal to the number of cut
		// points.
		return CutPoints.Count;
	}
	
	int ComputeSlidingSizeIndex(float point) 
	{
		for(int i=0; i<CutPoints.Count; ++i)
		{
			float sizeHalf = SlidingSize[i] * 0.5f;
			// The zone is centred on the cut point, e.g. cut 10 with size 4 covers 8 to 12
			// exclusive.
			if(Mathf.Abs(CutPoints[i] - point) < sizeHalf)
			{
				return i;
			}
		}

		return -1;
	}
	
	public int ComputeSlidingInterval(float point, int oldCutInterval)
	{
		int slidingIndex = ComputeSlidingSizeIndex(point);
		// Inside a zone the old interval is kept if it borders that cut point, which stops flicker
		// when the point hovers around the cut.
		if(slidingIndex >= 0 && (oldCutInterval == slidingIndex || oldCutInterval == slidingIndex + 1))
		{
			return oldCutInterval;
		}
		else
		{
			return ComputeCutInterval(point);
		}
	}
}
