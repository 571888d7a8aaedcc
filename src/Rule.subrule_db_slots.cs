/*
 * Holds a single slot capacity record, and its four integers are serialized as a flat JSON object.
 */
using System;
using UnityEngine;

//
// "db_slots" key를 가진 subrule.
//
public class subrule_db_slots : SubRuleBase
{
	[Serializable]
	public class SlotCapacityData
	{
		public int base_slot_count;
		public int max_slot_count;
		public int expanding_diamond_pay;
		public int expanding_slot_count;

		public SlotCapacityData()
		{
		}

		public JSONObject ToJsonObject()
		{
			JSONObject jsonObject = new JSONObject();

			jsonObject.AddField("base_slot_count", base_slot_count);
			jsonObject.AddField("max_slot_count", max_slot_count);
			jsonObject.AddField("expanding_diamond_pay", expanding_diamond_pay);
			jsonObject.AddField("expanding_slot_count", expanding_slot_count);

			return jsonObject;
		}
	}

	public SlotCapacityData SlotCapacity = new SlotCapacityData();

	public subrule_db_slots()
	{
	}
	
	// 서버에 보낼 SubRule을 만들어 리턴
	public override JSONObject MakeServerRule()
	{
		// The record's own object is returned as the whole sub-rule, so its four fields appear
		// with no extra wrapper key.
		JSONObject jsonObject = SlotCapacity.ToJsonObject();

	    return jsonObject;
	}
}
