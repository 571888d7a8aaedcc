/*
 * Weighted list of items, each with a count, exported as a JSON random table keyed by the
 * GameObject name. The export works on a copy sorted by ascending probability. Each weight is
 * divided by the total and cut to four decimals. The list itself can also be sorted in place or
 * printed as percentages.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomItemList : MonoBehaviour
{
	[System.Serializable]
	public class RandomFactoryItem
	{
		public GameObject		ItemObject;
		public int              Count = 0;
		public float            Probability = 1f; // ratio, 0.5
	}

	public List<RandomFactoryItem> RandomItems = new List<RandomFactoryItem>();	// ex. 10%, 20%, 70%
	
	List<RandomFactoryItem> SortedNewRandomListAsProbability(List<RandomFactoryItem> randomItems)
	{
		List<RandomFactoryItem> sortedItems = new List<RandomFactoryItem>(randomItems);
		sortedItems.Sort((x, y) => BasicCompare.CompareFloat(x.Probability, y.Probability));		// 확률순 오름차순

		return sortedItems;
	}
	
	/// <summary>
	/// Weights need not add to one: weights 1 and 3 give 0.25 and 0.75. Because values are
	/// truncated, not rounded, the results can sum to slightly less than one.
	/// </summary>
	List<float>  NormalizeProbability(List<RandomFactoryItem> randomItems)
	{
		float sumProb = 0; 
		foreach (RandomFactoryItem randomItem in randomItems)
		{
			sumProb += randomItem.Probability;
		}

		List<float> normalizedPropList = new List<float>();	// normalized random item probability
		foreach (RandomFactoryItem randomItem in randomItems)
		{
			float fNormalizedProp = randomItem.Probability / sumProb;
			fNormalizedProp = (int)(fNormalizedProp * 10000) * 0.0001f;	// 소숫점 4자리까지만 사용
			normalizedPropList.Add(fNormalizedProp);
		}
		return normalizedPropList;
	}
	
	virtual public JSONObject ToProductDbRuleJsonData()
	{
		List<JSONObject> itemJsons = new List<JSONObject>();

		// write sorted random item list and normalized probability list.
		List<RandomFactoryItem> sortedItems = SortedNewRandomListAsProbability(RandomItems);
		List<float> normalizedProbList = NormalizeProbability(sortedItems);

		// Entries with no ItemObject are skipped only after normalizing, so their weight still
		// counts in the total. The shared index i keeps both lists aligned.
		for (int i = 0; i < sortedItems.Count; ++i)
		{
			RandomFactoryItem randomItem = sortedItems[i];
			if (randomItem.ItemObject == null)
			{
				continue;
			}
			
			JSONObject jsonItem = new JSONObject();
			jsonItem.AddField("item_name_id", randomItem.ItemObject.name);
			jsonItem.AddField("probability", normalizedProbList[i]);
			jsonItem.AddField("item_count", randomItem.Count);
			
			itemJsons.Add(jsonItem);
		}

		JSONObject jsonRandomItems = new JSONObject();
		jsonRandomItems.AddField("random_items_id", this.gameObject.name);
		jsonRandomItems.AddField("random_items", new JSONObject(itemJsons.ToArray()));
		return jsonRandomItems;
	}
	
	public void PrintRandomRatio()
	{
		float sumRatio = 0f;
		foreach (RandomFactoryItem randItem in RandomItems)
		{
			sumRatio += randItem.Probability;
		}

		if (0f >= sumRatio)
		{
			CDebug.Log("Zero or below probability");
			return;
		}
		
		CDebug.Log("---- " + gameObject.name + " ----");
		string debToString = string.Empty;
		foreach (RandomFactoryItem randItem in RandomItems)
		{
			float ratio = randItem.Probability / sumRatio;
			// Truncates to three decimals before scaling to percent, so 1 out of 3 becomes 0.333,
			// about 33.3 percent.
			ratio = ((int)(ratio * 1000)) / 1000f;
			debToString += randItem.ItemObject.name + ":" + ((ratio) * 100).ToString() + "percentage\n";
		}
		CDebug.Log(debToString);
	}	
	
	public void SortAsRatio()
	{
		RandomItems.Sort((x, y) => BasicCompare.CompareFloat(x.Probability, y.Probability));		// 확률순 오름차순
	}

	public void SortAsName()
	{
		// Compares ItemObject names, so every entry needs its object set.
		RandomItems.Sort((x, y) => string.Compare(x.ItemObject.name, y.ItemObject.name));		// 오름차순
	}
}
