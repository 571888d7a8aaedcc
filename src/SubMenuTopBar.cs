/*
 * Every frame, this top bar rewrites its currency counters, its new-mail badge and its ticket
 * regeneration countdown from the local user data and game singletons. One ticket item id, which
 * defaults to the meat ticket, drives three things: the item icon cloned into the sword slot, the
 * regen item whose count is shown, and the regen item whose timer is shown. The icon is cloned
 * only once. If SetTicketItemId is called after the first refresh, the count and timer follow the
 * new id but the old icon stays. Titles are set separately, as plain text or as a language-aware
 * text.
 */
using UnityEngine;
using System;


public class SubMenuTopBar : MonoBehaviour
{
	/// <summary>
	/// Default ticket id. It is the key for the item factory icon lookup and for both regen-item
	/// lookups (count and remaining time).
	/// </summary>
	string TicketItemId = "Item_Ticket_Meat";

	public void SetMenuTitle(string menuTitle)
	{
		TextMeshSetter.SetText(transform, "TitleText", menuTitle);
	}

	public void SetMenuTitle(MultiLanguage.ProperLangText properLangText)
	{
		TextMeshSetter.SetText(transform, "TitleText", properLangText);
	}

	/// <summary>
	/// Later calls change the count and countdown right away, but they do not replace an icon
	/// already cloned into TicketSlot.
	/// </summary>
	public void SetTicketItemId(string ticketItemId)
	{
		TicketItemId = ticketItemId;
	}

	/// <summary>
	/// All three refreshes run every frame. Only the regen text checks for a change before writing.
	/// </summary>
	void Update()
	{
		RefreshCharacterWealthInfo();
		RefreshMailIcon();
		RefreshRegenItemInfo();
	}

	public void RefreshCharacterWealthInfo()
	{
		UserData userData = GameInfo.GetMyUserData();

		Transform myTopClassPanel = transform;
		if (myTopClassPanel == null) {
			return;
		}

		Transform swordSlotTransform = myTopClassPanel.Find("Sword");
		if (swordSlotTransform != null) {
			// The icon is cloned lazily and at most once, because the renamed clone "TicketIcon"
			// is found on later frames. If the item or its SmallBoxIcon child is missing, nothing
			// is attached and the attempt repeats every frame.
			if (swordSlotTransform.Find("TicketSlot/TicketIcon") == null) {
				ItemFactory factory = ItemFactory.GetFactory();
				Item item = factory.FindItem(TicketItemId);
				if (item != null) {
					Transform ticketItemTransform = item.transform.Find("SmallBoxIcon");
					if (ticketItemTransform != null) {
						GameObject ticketIcon = UnityEngine.Object.Instantiate(ticketItemTransform.gameObject) as GameObject;
						if (ticketIcon != null) {
							ticketIcon.name = "TicketIcon";
							// The clone is moved onto the TopMenu sorting layer so it draws with
							// the bar and not on the layer the item prefab used.
							LayerUtil.SetDescendantSortingLayer(ticketIcon.transform, "TopMenu");
							LocalTransformData.AttachKeepingLocal(ticketIcon.transform, TransformUtil.GetTransform(swordSlotTransform, "TicketSlot"));
						}
					}
				}
			}

			Transform swordTextTransform = swordSlotTransform.Find("SwordText");
			if (swordTextTransform != null) {
				// If the user has no regen record for the ticket, the sword text is left unchanged
				// and keeps whatever it showed before.
				if (userData.DbRegenItems.FindRegenItem(TicketItemId) != null) {
					int swordNumber = userData.DbRegenItems.FindRegenItem(TicketItemId).item_count;
					string swordString = swordNumber.ToString("N0"); // "2,500".
					TextMeshSetter.SetText(swordTextTransform, swordString);
				}
			}
		}

		// Gold, diamond and honor follow the same pattern. Each slot is optional in the hierarchy,
		// and each count is read from the item info list by a fixed item id.
		Transform goldSlotTransform = myTopClassPanel.Find("Gold");
		if (goldSlotTransform != null) {
			Transform goldTextTransform = goldSlotTransform.Find("GoldText");
			if (goldTextTransform != null) {
				int goldNumber = userData.DbItemInfoList.GetItemCount("Item_Gold");
				string goldString = goldNumber.ToString("N0"); // "2,500"
				TextMeshSetter.SetText(goldTextTransform, goldString);
			}
		}

		Transform diamondSlotTransform = myTopClassPanel.Find("Diamond");
		if (diamondSlotTransform != null) {
			Transform diamondTextTransform = diamondSlotTransform.Find("DiamondText");
			if (diamondTextTransform != null) {
				int diamondNumber = userData.DbItemInfoList.GetItemCount("Item_Diamond");
				string diamondString = diamondNumber.ToString("N0"); // "2,500"
				TextMeshSetter.SetText(diamondTextTransform, diamondString);
			}
		}

		Transform honorSlotTransform = myTopClassPanel.Find("Honor");
		if (honorSlotTransform != null) {
			Transform honorTextTransform = honorSlotTransform.Find("HonorText");
			if (honorTextTransform != null) {
				int honorNumber = userData.DbItemInfoList.GetItemCount("Item_Honor");
				string honorString = honorNumber.ToString("N0"); // "2,500"
				TextMeshSetter.SetText(honorTextTransform, honorString);
			}
		}
	}

	void RefreshMailIcon()
	{
		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
		GameObjectActiveSetter.SetActive(transform, "MailButton/NewIcon", attackOnMail.HasNewMail());
	}

	/// <summary>
	/// If the text object, its copier component or the regen service is missing, the update is
	/// skipped silently.
	/// </summary>
	public void RefreshRegenItemInfo()
	{
		Transform textTransform = transform.Find("RegenTimeText");
		if (textTransform == null) {
			return;
		}

		TextMeshStringCopyer textMeshCopyer = textTransform.gameObject.GetComponent<TextMeshStringCopyer>();
		if (textMeshCopyer == null) {
			return;
		}

		AttackOnRegenItems attackOnRegenItems = AttackOnRegenItems.GetAttackOnRegenItems();
		if (attackOnRegenItems == null) {
			return;
		}

		// for sword ticket
		bool isRegeneratingTicket = false;
		// The out flag says whether the ticket is regenerating. When it is false the text is
		// cleared to empty instead of showing a time.
		int regenRemainedTime = attackOnRegenItems.GetSwordRegenRemainedTime(TicketItemId, out isRegeneratingTicket);
		string regenString = string.Empty;
		if (isRegeneratingTicket) {
			regenString = attackOnRegenItems.ConvertRegenTimeToString(regenRemainedTime);
		}

		// The text is written only when the formatted string differs from the current one, so an
		// unchanged countdown does not touch the text mesh every frame.
		if (textMeshCopyer.GetText() != regenString) {
			textMeshCopyer.SetText(regenString);
		}
	}
}
