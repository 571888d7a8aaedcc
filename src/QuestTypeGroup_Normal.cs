/*
 * Quest group for types whose steps carry only the common step fields, stored as
 * QuestCategory.QuestNormal. Its text fills in just the target count. Two empty subclasses reuse
 * all of this behaviour and differ only by class.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quests whose steps hold only the common fields (target count and reward); the groups that
/// derive from it count their progress in QuestManager.
/// </summary>
public class QuestTypeGroup_Normal : QuestTypeGroup
{
	/// <summary>
	/// Typed storage behind GetQuestBaseList, GetQuest, AppendNewQuest and ClearQuestList; JSON
	/// import rebuilds it through AppendNewQuest.
	/// </summary>
	public List<QuestCategory.QuestNormal> QuestList = new List<QuestCategory.QuestNormal>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		// The format gets {0} as the target count.
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount);
		return textFormat;
	}
	
	//--------------------------------------------------------------
	public override void ClearQuestList()
	{
		QuestList.Clear();
	}
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase AppendNewQuest()
	{
		QuestCategory.QuestNormal newQuestBase = new QuestCategory.QuestNormal();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		List<QuestCategory.QuestBase> questBaseList = new List<QuestCategory.QuestBase>();
		for(int i = 0; i < QuestList.Count; ++i)
		{
			questBaseList.Add(QuestList[i]);
		}
		return questBaseList;
	}
	
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase GetQuest(int index)
	{
		// Only the upper bound is checked; an index at or past Count gives null.
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
}

/// <summary>
/// Adds no members, so import, export and text building are all inherited unchanged.
/// </summary>
public class QuestTypeGroup_CompletedDaily : QuestTypeGroup_Normal
{
	
}

public class QuestTypeGroup_CharacterOwned : QuestTypeGroup_Normal
{
	
}
