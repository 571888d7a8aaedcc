/*
 * Shows the player's quests in a tabbed, scrolling list and lets them claim rewards for finished
 * ones. Per-category quest data is built from the user's quest JSON matched against the quest
 * definitions, then sorted, then spawned as one row per quest under a single group object. Start
 * and Update fill QuestCategoryList before any rows are spawned, and Update rebuilds it whenever
 * the daily quest event id changes. Pressing a completed row's accept button posts a reward
 * request. The static result callback finds this menu through the packet's owner object, applies
 * the result, then rebuilds and respawns the rows while keeping the scroll position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestMenu : MainMenuBase
{
  /// <summary>
  /// Container whose children named "QuestGroup", "QuestCompleted", "QuestUncompleted" and
  /// "QuestRewarded" are found by name and cloned; when it is null SpawnQuestGroup leaves the list
  /// empty.
  /// </summary>
  public GameObject QuestMenuPrefabs;
  /// <summary>
  /// Vertical step between rows: row n is moved down by n times this value, and the scroll size is
  /// the row count times its absolute value, e.g. 5 rows at 1.2 give offsets 0 to 4.8 and a scroll
  /// size of 6.
  /// </summary>
  public float QuestLineInterval;

  public GameObject ItemPickResultDialogPrafab;

  /// <summary>
  /// Parent of the currently spawned rows; it is replaced on every SpawnQuestGroup call and
  /// destroyed with the menu.
  /// </summary>
  private GameObject QuestGroupObject;
  private TouchScroller TouchScrollerComponent;

  /// <summary>
  /// Category name of the selected tab; Update uses it to decide whether a rebuild must also
  /// respawn the visible rows.
  /// </summary>
  private string FocusingTab = string.Empty;
  /// <summary>
  /// Last daily event id seen; Update compares it every frame to notice that a new daily cycle
  /// started.
  /// </summary>
  private string DailyQuestEventId = string.Empty;

  /// <summary>
  /// The enum values do not set the list order; QuestStateToOrderState maps them to sort keys.
  /// </summary>
  private enum QUEST_STATE_TYPE
  {
    QUEST_STATE_UNCOMPLETED = 0,
    QUEST_STATE_COMPLETED, 
    QUEST_STATE_REWARDED,
  };

  /// <summary>
  /// Snapshot of one quest at its current step; CategoryName, TypeName and IndexId together
  /// identify it for the accept button and the reward request.
  /// </summary>
  private class QuestData
  {
    public string CategoryName;
    public string TypeName;
    public string RewardItem;
    public int RewardItemCount;
    public int IndexId;
    public int TargetCount;
    public int ClientProgressCount;
    public QUEST_STATE_TYPE QuestState;
    public string QuestProductText;
    public MultiLanguage.ProperLangText QuestTitleText;
    public MultiLanguage.ProperLangText QuestExplainText;
    public string QuestIconId;
  };

  private class QuestCategoryData
  {
    public string CategoryName;
    public List<QuestData> QuestList = new List<QuestData>();
  };

  /// <summary>
  /// One entry per category key in GameInfo.Quests that has a matching definition, rebuilt from
  /// scratch by MakeQuestCategoryList.
  /// </summary>
  private List<QuestCategoryData> QuestCategoryList = new List<QuestCategoryData>();

  public override void Start()
  {
    base.Start();

    // Local user data is refreshed before the quest JSON is read below.
    GameInfo.RefreshLocalUserDataOnEnter();
    

    TouchScrollerComponent = GetComponent<TouchScroller>();
    // Row buttons that scroll with the list report through OnTouchScrollerButton, not through
    // CheckUiInput.
    TouchScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
    GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, true);

    AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();
    // Storing the current id here keeps Update from rebuilding on the first frame.
    DailyQuestEventId = attackOnQuestManager.GetClientDailyQuestEventId();

    // Sorting must follow the build, because the build replaces every QuestList.
    MakeQuestCategoryList();
    MakeSortedQuests();

    SpawnSubMenuTopBar();

    // Needs a tab button whose UserExtendId is "Daily"; without one no rows are spawned.
    SetFocusCategory("Daily");

    RefreshNewIcons();
  }

  void LateUpdate()
  {
    LevelManager.SortAllRenderers();
  }

  void Update()
  {
    CheckUiInput();

    // Both branches rebuild the data, but only the Daily branch respawns rows, so another open tab
    // keeps its current rows until it is selected again.
    if( FocusingTab == "Daily" )
    {
      AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();
      if( attackOnQuestManager.GetClientDailyQuestEventId() != DailyQuestEventId )
      {
        DailyQuestEventId = attackOnQuestManager.GetClientDailyQuestEventId();

        RefreshNewIcons();
        MakeQuestCategoryList();
        MakeSortedQuests();
        SetFocusCategory("Daily");
      }
    }
    else
    {
      AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();
      if (attackOnQuestManager.GetClientDailyQuestEventId() != DailyQuestEventId)
      {
        DailyQuestEventId = attackOnQuestManager.GetClientDailyQuestEventId();

        RefreshNewIcons();
        MakeQuestCategoryList();
        MakeSortedQuests();
      }
    }

    // Runs every frame so the countdown text stays current.
    UpdateRegenDailyTime();
  }

  void UpdateRegenDailyTime()
  {
    AttackOnServerEventTimeChecker attackOnServerEventTimeChecker = AttackOnServerEventTimeChecker.GetAttackOnServerEventTimeChecker();
    if (attackOnServerEventTimeChecker.IsInitialized() == false)
    {
      // The countdown stays hidden until the time checker has been initialized.
      GameObjectActiveSetter.SetActive(transform, "GuideBar/DailyQuest/RegenTimeText", false);
    }
    else
    {
      GameObjectActiveSetter.SetActive(transform, "GuideBar/DailyQuest/RegenTimeText", true);

      // Rounding up keeps a partial second visible, e.g. 59.1 remaining seconds shows as 60 rather
      // than 59.
      int eventRestTime = Mathf.CeilToInt(attackOnServerEventTimeChecker.GetDayEventRestTime());

      string eventRestText = AttackOnServerEventTimeChecker.ConvertSecondsToHoursString(eventRestTime);
      TextMeshSetter.SetText(transform, "GuideBar/DailyQuest/RegenTimeText", eventRestText);
    }
  }

  bool CheckUiInput()
  {
    if (TouchScrollerComponent != null)
    {
      TouchScrollerComponent.CheckUiInput();
    }

    // The boolean result is not used by Update.
    if (GuiManager.CheckGuiInput("MenuButton", OnButton)) { return true; }

    return false;
  }

  public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
  {
    // Buttons act on release only.
    if( !buttonDown )
    {
      OnButtonUp(guiButton);
    }
  }

  public void OnButtonUp(GuiButton button)
  {
    string buttonId = button.ButtonId;
    // An id such as "TabButton.Daily" splits into two parts and counts as a tab; the category
    // itself is taken from the button's UserExtendId, not from the suffix.
    string[] elements = buttonId.Split('.');

    if( elements.Length == 2 )
    {
      if( elements[0] == "TabButton" )
      {
        OnClickTabButton(button);
      }

    }

    // The base menu still handles every button, tabs included.
    base.OnButtonUp(button);
  }

  void SetFocusCategory( string focusCategoryName)
  {
    FocusingTab = focusCategoryName;

    GuiButton selectedGuiButton = null;
    {
      Transform transform = base.transform.Find("TabMenu/TabButtons");

      // Every child of TabMenu/TabButtons is expected to carry a GuiButton; the one matching the
      // category is switched on and all others off.
      foreach( Transform t in transform )
      {
        GuiButton guiButton = t.gameObject.GetComponent<GuiButton>();
        if (guiButton.UserExtendId == focusCategoryName)
        {
          selectedGuiButton = guiButton;
          guiButton.SetSwitchedState(true);
        }
        else
        {
          guiButton.SetSwitchedState(false);
        }
      }
    }

    // Guide bars are toggled even when no tab matches the category.
    GameObjectActiveSetter.SetActive(transform, "GuideBar/DailyQuest", focusCategoryName == "Daily");
    GameObjectActiveSetter.SetActive(transform, "GuideBar/NormalQuest", focusCategoryName != "Daily");

    // When no tab matches, the previously spawned rows stay in place.
    if (selectedGuiButton == null) { return; }

    SpawnQuestGroup(selectedGuiButton.UserExtendId);

    if (TouchScrollerComponent != null)
    {
      // A freshly spawned list starts scrolled to the top.
      TouchScrollerComponent.ResetScrollingPoint();
      TouchScrollerComponent.ResetScrollingVelocity();
    }
  }

  void OnClickTabButton( GuiButton focusedTabButton )
  {
    SetFocusCategory(focusedTabButton.UserExtendId);
  }

  /// <summary>
  /// Finds the button by path relative to this menu and does nothing when the object or its
  /// GuiButton is missing.
  /// </summary>
  void SetSwitchButton(string buttonId, bool switched)
  {
    Transform transform = base.transform.Find(buttonId);
    if (transform == null) { return; }

    GuiButton guiButton = transform.gameObject.GetComponent<GuiButton>();
    if (guiButton == null) { return; }

    guiButton.SetSwitchedState(switched);
  }

  /// <summary>
  /// Expects Quests keyed by category, then by type, each type holding parallel arrays "status",
  /// "counts" and "client_counts"; status[k] is the current step index of quest k. If either
  /// manager is missing, the old list is kept because Clear has not run yet.
  /// </summary>
  void MakeQuestCategoryList()
  {
    QuestManager questManager = AttackOnQuestManager.GetQuestManager();
    if (questManager == null) { return; }

    ItemFactory itemFactory = ItemFactory.GetFactory();
    if (itemFactory == null) { return; }

    QuestCategoryList.Clear();

    GameInfo gameInfo = GameInfo.GetGameInfo();
    JSONObject questsObject = gameInfo.Quests;

    for (int i = 0; i < questsObject.keys.Count; ++i)
    {
      string category = questsObject.keys[i];
      JSONObject typesObject = questsObject.list[i];

      QuestCategoryData questCategoryData = new QuestCategoryData();
      questCategoryData.CategoryName = category;

      QuestCategory questCategory = questManager.FindQuestCategory(category);
      // A category with no definition is skipped whole and never added to the list.
      if (questCategory == null) { continue; }

      for (int j = 0; j < typesObject.keys.Count; ++j)
      {
        string type = typesObject.keys[j];
        JSONObject questObject = typesObject.list[j];

        QuestTypeGroup questTypeGroup = questCategory.FindQuestTypeGroup(type);
        if (questTypeGroup == null) { continue; }

        JSONObject statusObject = questObject.GetField("status");
        JSONObject countsObject = questObject.GetField("counts");
        JSONObject clientCountsObject = questObject.GetField("client_counts");

        // A type whose three arrays differ in length is skipped; "counts" is used only for this
        // check.
        if (statusObject.list.Count != countsObject.list.Count ||
            statusObject.list.Count != clientCountsObject.list.Count)
        { continue; }

        for (int k = 0; k < statusObject.list.Count; ++k)
        {
          QuestCategory.QuestBase quest = questTypeGroup.GetQuest(k);
          if (quest == null) { continue; }

          int currentStep = (int)statusObject[k].ToUlong();
          // A status at or past the step count is dropped, e.g. a quest with 3 steps shows for
          // status 0 to 2 but not for 3.
          if (currentStep < quest.GetQuestStepListCount())
          {
            QuestCategory.QuestStep currentQuestStep = quest.GetQuestStep(currentStep);

            QuestData questData = new QuestData();
            questData.CategoryName = category;
            questData.TypeName = type;
            questData.IndexId = k;
            questData.RewardItem = currentQuestStep.RewardItem;
            questData.RewardItemCount = currentQuestStep.RewardItemCount;
            questData.TargetCount = currentQuestStep.TargetCount;
            questData.ClientProgressCount = (int)clientCountsObject[k].ToUlong();
            // Reaching the target counts as completed, e.g. target 10 with progress 10 is
            // completed and 9 is not. This method never assigns the rewarded state.
            if (questData.TargetCount <= questData.ClientProgressCount)
            {
              questData.QuestState = QUEST_STATE_TYPE.QUEST_STATE_COMPLETED;
            }
            else
            {
              questData.QuestState = QUEST_STATE_TYPE.QUEST_STATE_UNCOMPLETED;
            }

            questData.QuestProductText = MakeQuestItemText(itemFactory, questData);
            questData.QuestTitleText = MakeQuestTitleText(questTypeGroup, quest, currentQuestStep);
            questData.QuestExplainText = MakeQuestExplainText(questTypeGroup, quest, currentQuestStep);
            questData.QuestIconId = quest.QuestIconId;

            questCategoryData.QuestList.Add(questData);
          }
        }
      }

      QuestCategoryList.Add(questCategoryData);
    }
  }

  /// <summary>
  /// Gives the list order: completed first (0), uncompleted next (1), rewarded last (2), any other
  /// value after them (3).
  /// </summary>
  int QuestStateToOrderState(QUEST_STATE_TYPE questState)
  {
    switch(questState)
    {
      case QUEST_STATE_TYPE.QUEST_STATE_UNCOMPLETED: { return 1; }
      case QUEST_STATE_TYPE.QUEST_STATE_COMPLETED: { return 0; }
      case QUEST_STATE_TYPE.QUEST_STATE_REWARDED: { return 2; }
    }
    return 3;
  }

  /// <summary>
  /// Orders by state rank, then by the quest type's number, then by IndexId; e.g. two uncompleted
  /// quests of one type with IndexId 2 and 5 give -3, so index 2 comes first.
  /// </summary>
  int CompareQuest(QuestData a, QuestData b)
  {
    int orderA = QuestStateToOrderState(a.QuestState);
    int orderB = QuestStateToOrderState(b.QuestState);

    int cmpOrderType = orderA - orderB;
    if (cmpOrderType != 0) { return cmpOrderType; }

    int typeA = QuestCategory.QuestTypeNameToInt(a.TypeName);
    int typeB = QuestCategory.QuestTypeNameToInt(b.TypeName);

    int cmpType = typeA - typeB;
    if (cmpType != 0) { return cmpType; }

    int cmpIndex = a.IndexId - b.IndexId;
    return cmpIndex;
  }

  void MakeSortedQuests()
  {
    foreach( QuestCategoryData questCategoryData in QuestCategoryList )
    {
      // Each category is sorted separately, so rows never mix across tabs.
      questCategoryData.QuestList.Sort((QuestData x, QuestData y) =>
      {
        return CompareQuest(x, y);
      });
    }
  }

  protected override void DestroyAllMenuObjects()
  {
    if (TouchScrollerComponent != null)
    {
      // The scroll region is switched off before the rows are destroyed.
      GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, false);
    }

    if (QuestGroupObject != null)
    {
      Destroy(QuestGroupObject);
      QuestGroupObject = null;
    }
    base.DestroyAllMenuObjects();
  }

  public override void SetActiveMenu(bool activeMenu)
  {
    if (activeMenu == false)
    {
      // When the menu is hidden, the row group and scroll region are handed to the base backup so
      // they can be restored; base.SetActiveMenu runs in both cases.
      BackupActiveObject(QuestGroupObject);

      if (TouchScrollerComponent != null)
      {
        BackupRegion(TouchScrollerComponent.PanelRegion);
      }
    }

    base.SetActiveMenu(activeMenu);
  }

  void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject)
  {
    // Only releases of a row's "AcceptButton" are handled; completed rows are the only ones whose
    // button gets an id in SpawnQuestGroup.
    if (buttonDown) { return; }

    if (button.ButtonId == "AcceptButton")
    {
      OnAcceptButton(button);
    }
  }

  /// <summary>
  /// Linear search that returns the first quest in the category matching type and index, or null.
  /// </summary>
  QuestData FindQuestData(
    string categoryName, 
    string typeName, 
    int questIndexId)
  {
    int questCategoryIndex = QuestCategoryList.FindIndex(x => x.CategoryName == categoryName);
    if (questCategoryIndex == -1) { return null; }

    for(int i=0; i<QuestCategoryList[questCategoryIndex].QuestList.Count; ++i)
    {
      if (QuestCategoryList[questCategoryIndex].QuestList[i].TypeName == typeName &&
        QuestCategoryList[questCategoryIndex].QuestList[i].IndexId == questIndexId)
      {
        return QuestCategoryList[questCategoryIndex].QuestList[i];
      }
    }
    return null;
  }

  void OnAcceptButton(GuiButton button)
  {
    // Expects the "Category.Type.Index" form written in SpawnQuestGroup, e.g. "Daily.TypeA.2"
    // gives index 2; any other number of parts is ignored.
    string[] elems = button.UserExtendId.Split('.');
    if (elems.Length != 3) { return; }

    int questIndexId = 0;
    if (int.TryParse(elems[2], out questIndexId) == false) { return; }

    AcceptQuestReward(elems[0], elems[1], questIndexId);
  }

  void AcceptQuestReward(string questCategory, string questType, int questIndexId)
  {
    // The request is only sent for a quest present in the current list.
    QuestData questData = FindQuestData(questCategory, questType, questIndexId);
    if (questData == null) { return; }

    JSONObject packet = new JSONObject();
    packet.AddField("user_id", GameInfo.GetMyUserId());
    packet.AddField("quest_category", questCategory);
    packet.AddField("quest_type", questType);
    packet.AddField("quest_index_id", questIndexId);

    // The menu's gameObject is passed as owner and the quest as parameter so the static callback
    // can find both.
    HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/quests/reward/accept", packet, 
      post_quests_reward_accept_result, gameObject, questData);

    HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
    httpEventDialog.AddPostingObject(httpPacket.gameObject);
  }

  /// <summary>
  /// Static callback for the reward request; it returns early if the menu object or its QuestMenu
  /// component no longer exists.
  /// </summary>
  static void post_quests_reward_accept_result(HttpPacket httpPacket)
  {
    string wwwText = httpPacket.Www.text;

    if (httpPacket.OwnerObject == null) { return; }

    QuestMenu questMenu = httpPacket.OwnerObject.GetComponent<QuestMenu>();
    if (questMenu == null) { return; }

    if (httpPacket.ParamObject == null) { return; }

    QuestData questData = (QuestData)httpPacket.ParamObject;
    if (questData == null) { return; }

    JSONObject responseObject = new JSONObject(wwwText);
    CDebug.Log(responseObject.print(true));

    JSONObject openedResultObject = responseObject;

    ProductFactory productFactory = ProductFactory.GetFactory();

    ItemFactory itemFactory = ItemFactory.GetFactory();

    AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();

    if (openedResultObject == null) { return; }

    string productId = string.Empty;
    // product_id defaults to an empty string when absent.
    openedResultObject.GetField(ref productId, "product_id", string.Empty);

    JSONObject openedItemsObject = openedResultObject.GetField("opened_items");

    // "ServerProduct" shows no dialog and goes straight to updating the user data.
    if (productId == "ServerProduct")
    {
      CDebug.Log("server produced simple product");
    }
    else
    {
      Product product = productFactory.FindProduct(productId);
      // An unknown product returns before the user data is updated or the quest is marked
      // rewarded.
      if (product == null) { return; }

      if (product.HasRandomItem() == false)
      {
        CDebug.Log("simple productL: " + product.gameObject.name);
      }
      else
      {
        ServerOpenedResult openedResult = ServerOpenedResult.CreateOpenedResult(openedResultObject);

        List<ServerOpenedResult.OpenedItem> openedItems = openedResult.OpenedItems;
        // A random-item product with no opened items also returns before anything is marked
        // rewarded.
        if (openedItems.Count <= 0) { return; }

        string openedItemsText = ShopMenu.MakeOpenedItemsText(openedItems);
        CDebug.Log("openedItemsText: " + openedItemsText);

        // The result dialog's buttons are routed to OnMessageDialogButton on this menu.
        GameObject itemPickResultDialog = ShopMenu.SpawnItemPickResultDialog(
          openedResult, openedItemsText, string.Empty, questMenu.OnMessageDialogButton, httpPacket.OwnerObject);
      }
    }

    UserData userData = GameInfo.GetMyUserData();
    // The opened result is applied to user data before the quest is marked rewarded and the list
    // rebuilt.
    userData.UpdateOpenedProductResult(openedResultObject);

    QuestManager.SetQuestStateToRewarded(questData.CategoryName, questData.TypeName, questData.IndexId);

    questMenu.RefreshNewIcons();
    questMenu.MakeQuestCategoryList();
    questMenu.MakeSortedQuests();
    // The group's position is saved and restored around the respawn so the list keeps its scroll
    // position; the respawn uses the claimed quest's category.
    if (questMenu.QuestGroupObject != null)
    {
      Vector3 scrollerPosition = questMenu.QuestGroupObject.transform.position;
      questMenu.SpawnQuestGroup(questData.CategoryName);
      questMenu.QuestGroupObject.transform.position = scrollerPosition;
    }
    else
    {
      questMenu.SpawnQuestGroup(questData.CategoryName);
    }
  }

  /// <summary>
  /// Returns an empty string when the reward item is unknown, otherwise the item's product name for
  /// the reward count.
  /// </summary>
  string MakeQuestItemText(ItemFactory itemFactory, QuestData questData)
  {
    int itemIndex = itemFactory.FindPrefabIndex(questData.RewardItem);
    if (itemIndex == -1) { return string.Empty; }

    Item item = itemFactory.GetItem(itemIndex);

    string itemProductText = 
      item.MakeToProductName(questData.RewardItemCount).Text;

    return itemProductText;
  }

  /// <summary>
  /// Thin wrapper that passes straight to the quest type group.
  /// </summary>
  MultiLanguage.ProperLangText MakeQuestTitleText(
    QuestTypeGroup questTypeGroup, 
    QuestCategory.QuestBase quest, 
    QuestCategory.QuestStep questStep)
  {
    return questTypeGroup.MakeQuestTitleText(quest, questStep);
  }

  MultiLanguage.ProperLangText MakeQuestExplainText(
    QuestTypeGroup questTypeGroup, 
    QuestCategory.QuestBase quest, 
    QuestCategory.QuestStep questStep)
  {
    return questTypeGroup.MakeQuestText(quest, questStep);
  }

  /// <summary>
  /// Maps each state to its row prefab name; an unknown state gives an empty string and its row is
  /// skipped.
  /// </summary>
  string QuestTypeToPrefabName(QUEST_STATE_TYPE questState)
  {
    switch(questState)
    {
      case QUEST_STATE_TYPE.QUEST_STATE_COMPLETED: { return "QuestCompleted"; }
      case QUEST_STATE_TYPE.QUEST_STATE_UNCOMPLETED: { return "QuestUncompleted"; }
      case QUEST_STATE_TYPE.QUEST_STATE_REWARDED: { return "QuestRewarded"; }
    }
    return string.Empty;
  }

  /// <summary>
  /// Destroys the old group before anything else, so an unknown category leaves an empty group with
  /// no rows.
  /// </summary>
  void SpawnQuestGroup(string questCategoryName)
  {
    QuestManager questManager = AttackOnQuestManager.GetQuestManager();
    if (questManager == null) { return; }

    ItemFactory itemFactory = ItemFactory.GetFactory();
    if (itemFactory == null) { return; }

    if (QuestGroupObject != null)
    {
      Destroy(QuestGroupObject);
      QuestGroupObject = null;
    }

    if (QuestMenuPrefabs == null) { return; }

    Transform prefabTransform = QuestMenuPrefabs.transform.Find("QuestGroup");
    if (prefabTransform == null) { return; }

    QuestGroupObject = Instantiate(prefabTransform.gameObject);

    if (TouchScrollerComponent != null) { TouchScrollerComponent.SetScrollingTouchButton(QuestGroupObject); }

    int questCategoryIndex = QuestCategoryList.FindIndex(x => x.CategoryName == questCategoryName);
    if (questCategoryIndex == -1) { return; }

    int questLineNumber = 0;
    QuestCategoryData selectedQuestCategoryData = QuestCategoryList[questCategoryIndex];

    foreach( QuestData questData in selectedQuestCategoryData.QuestList )
    {
      string questPrefabName = QuestTypeToPrefabName(questData.QuestState);
      // questLineNumber counts only spawned rows, so skipped quests leave no gap.
      if (questPrefabName == string.Empty) { continue; }

      Transform questPrefabTransform = QuestMenuPrefabs.transform.Find(questPrefabName);
      if (questPrefabTransform == null) { continue; }

      GameObject questObject = Instantiate(questPrefabTransform.gameObject);
      questObject.name = questPrefabTransform.gameObject.name;

      Vector3 questTransform = questObject.transform.localPosition;
      questTransform.y -= QuestLineInterval * questLineNumber;
      questObject.transform.localPosition = questTransform;

      // The offset set above is a local position and is kept when the row is attached to the
      // group.
      LocalTransformData.AttachKeepingLocal(questObject.transform, QuestGroupObject.transform);

      TextMeshSetter.SetText(questObject.transform, "QuestTitleText", questData.QuestTitleText);
      TextMeshSetter.SetText(questObject.transform, "QuestText", questData.QuestExplainText);

      GameObject questTypeIconPrefab = questManager.FindQuestTypeIcon(questData.QuestIconId);
      if (questTypeIconPrefab != null)
      {
        GameObject questIconObject = Instantiate(questTypeIconPrefab);
        if (questIconObject != null)
        {
          questIconObject.name = "QuestTypeIcon";
          LocalTransformData.AttachKeepingLocal(questIconObject.transform, TransformUtil.GetTransform(questObject.transform, "QuestTypeIconSlot"));
        }
      }

      TextMeshSetter.SetText(questObject.transform, "ItemNumberText", questData.RewardItemCount.ToString());

      Transform itemIconTransform = questObject.transform.Find("Item_Icon");
      if (itemIconTransform != null)
      {
        AttachItemIcon(questData.RewardItem, itemIconTransform);
      }

      switch (questData.QuestState)
      {
        case QUEST_STATE_TYPE.QUEST_STATE_COMPLETED :
          // Completed rows get the "Category.Type.Index" id that OnAcceptButton parses.
          Transform acceptButtonTransform = questObject.transform.Find("AcceptButton");
          if (acceptButtonTransform == null) { break; }

          GuiButton guiButton = acceptButtonTransform.gameObject.GetComponent<GuiButton>();
          if (guiButton == null) { break; }
          
          guiButton.UserExtendId = 
            questData.CategoryName + "." + 
            questData.TypeName + "." + 
            questData.IndexId.ToString();
          break;
        case QUEST_STATE_TYPE.QUEST_STATE_UNCOMPLETED :
          // Progress fills the bar by scaling its width, e.g. 3 of 10 gives "3/10" and 0.3 of the
          // prefab width; a target of 0 leaves the bar empty.
          float progress01 = 0.0f;
          if(questData.TargetCount != 0)
          {
            progress01 = (float)questData.ClientProgressCount / (float)questData.TargetCount;
          }
          string progressText = 
            questData.ClientProgressCount.ToString() + "/" +
            questData.TargetCount.ToString();
          TextMeshSetter.SetText(questObject.transform, "QuestProgress/ProgressText", progressText);

          Transform progressBarTransform = questObject.transform.Find("QuestProgress/ProgressBar");
          if (progressBarTransform != null)
          {
            Vector3 progressBarScale = progressBarTransform.localScale;
            progressBarScale.x = progressBarScale.x * progress01;
            progressBarTransform.localScale = progressBarScale;
          }
          break;
      }

      ++questLineNumber;
    }

    if (TouchScrollerComponent != null)
    {
      // Abs of rows times negative interval equals rows times the interval's size, e.g. 4 rows at
      // 1.5 give 6.
      TouchScrollerComponent.SetScrollingSize(Mathf.Abs(questLineNumber * -QuestLineInterval));
    }
  }

  /// <summary>
  /// Clones the reward item's "SmallBoxIcon" child into the row and does nothing when the factory,
  /// item or icon is missing.
  /// </summary>
  private void AttachItemIcon(string itemId, Transform parentTransform)
  {
    ItemFactory itemFactory = ItemFactory.GetFactory();
    if (itemFactory == null) { return; }

    int itemIndex = itemFactory.FindPrefabIndex(itemId);
    if (itemIndex == -1) { return; }

    Item item = itemFactory.GetItem(itemIndex);

    Transform boxTransform = item.gameObject.transform.Find("SmallBoxIcon");
    if (boxTransform == null) { return; }

    GameObject boxObject = Instantiate(boxTransform.gameObject);
    if (boxObject == null) { return; }
    boxObject.name = "SmallBoxIcon";
    LocalTransformData.AttachKeepingLocal(boxObject.transform, parentTransform);
  }

	public void OnMessageDialogButton(DialogBase messageDialog, GuiButton guiButton, bool buttonDown)
	{
    // Only the release of "OkButton" on the "Dialog_CharacterChoosedResult" dialog is handled, and
    // it closes that dialog.
    if( buttonDown ) { return; }

    if (messageDialog.DialogId == "Dialog_CharacterChoosedResult")
    {
      if (guiButton.ButtonId == "OkButton")
      {
        messageDialog.CloseDilaog();
      }
    }
	}

  private void RefreshNewIcons()
  {
    QuestManager questManager = AttackOnQuestManager.GetQuestManager();
    // Quest state is rechecked before each tab asks whether its category has a new quest.
    questManager.OnCheckKeepingQuests();

    Transform tabsTransform = transform.Find("TabMenu/TabButtons");

    foreach (Transform t in tabsTransform)
    {
      GuiButton guiButton = t.gameObject.GetComponent<GuiButton>();
      string buttonCategory = guiButton.UserExtendId;

      // Each tab's UserExtendId is the category name checked for new quests.
      bool hasNewQuest = QuestManager.HasNewQuest(buttonCategory);

      GameObjectActiveSetter.SetActive(t, "NewIcon", hasNewQuest);
    }
  }
}
