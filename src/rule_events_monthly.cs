/*
 * Exports the monthly attendance rewards as an array in list order, one object per reward. It also
 * adds the text of a MultiMessage component on the same game object when one is present.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_events_monthly : SubRuleBase
{
	[System.Serializable]
	public class AttendanceReward
	{
		public int Day;
		public bool IsProduct;			// 일반템인지? 보석 같은 거인지?
		public string RewardItem;			// 지급 받을 아이템.		
		public int ItemCount;			// 수량.
		
		public JSONObject ExportToServerRule()
		{
			JSONObject object_rule = new JSONObject();
			object_rule.AddField("Day", Day);
			object_rule.AddField("IsProduct", IsProduct);
			object_rule.AddField("RewardItem", RewardItem);
			object_rule.AddField("ItemCount", ItemCount);
			return object_rule;
		}
	}
	
	public List<AttendanceReward> AttendanceRewardList = new List<AttendanceReward>();	// 보상들이름.
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		JSONObject Array = new JSONObject(JSONObject.Type.ARRAY);
		rule.AddField("AttendanceRewardList", Array);
		foreach (AttendanceReward reward in AttendanceRewardList)
		{
			Array.Add(reward.ExportToServerRule());
		}
		// Without a MultiMessage component, the MailMessage field is left out of the rule.
		MultiMessage message = gameObject.GetComponent<MultiMessage>();
		if (message != null)
		{
			rule.AddField("MailMessage", message.ToJsonMessageString()); 
			
		}
		return rule;
	}
}
