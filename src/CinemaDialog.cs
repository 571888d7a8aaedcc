/*
 * Plays a cinema as an ordered list of CinemaSequence children under "Sequences", and holds the
 * state their actions share. That state is a registry of cinema objects keyed by id, families
 * grouping object ids, macro strings for script text, and a typing speed factor. OnStart gathers
 * the sequences and enters the one at SequenceIndex. Each OnUpdate updates the current sequence,
 * exits it when done and enters the next. Past the last sequence, the dialog either reports an OK
 * release to its owner or closes itself, once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaDialog : DialogBase
{
    public GameObject CinemaBackgroundPrefab;
    /// <summary>
    /// Index of the sequence being played; its inspector value is the sequence entered at start,
    /// and it advances as sequences finish.
    /// </summary>
    public int SequenceIndex;

    public enum DIALOG_EXIT_TYPE
    {
        PressOkButton,
        DestoryDialog,
    }
    public DIALOG_EXIT_TYPE DialogExitType;

    /// <summary>
    /// Set after the exit handling so that handling runs once.
    /// </summary>
    private bool CinemaDialogIsEnd;

    /// <summary>
    ///  CinemaAction에서 생성된 객체들을 공유하기 위해서 사용한다.
    /// </summary>
    [System.Serializable]
    public class CinemaObject
    {
        public string ObjectId;
        public GameObject ObjectPrefab;
        /// <summary>
        /// Instance registered at runtime through SetCinemaObject; lookups that need a transform
        /// return null or skip the entry while this is null.
        /// </summary>
        public GameObject SpawnedObject;
    }
    public List<CinemaObject> CinemaObjects = new List<CinemaObject>();

    /// <summary>
    /// Cinema에서 사용하는 Objects들을 묶어 놓는다.
    /// </summary>
    public class CinemaFamily
    {
        public string FamilyId;
        /// <summary>
        /// Member object ids; AddCinemaObjectIdToFamily does not add an id that is already present.
        /// </summary>
        public List<string> CinemaObjectIds = new List<string>();
    }
    public List<CinemaFamily> CinemaFamilies = new List<CinemaFamily>();

    /// <summary>
    /// Script에서 사용하는 전역 변수
    /// </summary>
    public List<MacroString> MacroStringList = new List<MacroString>();
    [System.Serializable]
    public class MacroString
    {
        /// <summary>
        /// Text replaced wherever it occurs in script text; SetStringMacro matches entries by this
        /// key.
        /// </summary>
        public string Key;
        public string Value;

        /// <summary>
        /// When set, script text written without typing wraps the value in a color tag of Color.
        /// </summary>
        public bool HasColor;
        public Color Color;
    }

    /// <summary>
    /// Typing Speed 조정
    /// </summary>
    public float ScriptTypingSpeed = 1;

    /// <summary>
    /// World의 Shear 처리 여부
    /// </summary>
    public bool WorldIsShear = true;

    /// <summary>
    /// Send event to cinema action
    /// </summary>
    public class CinemaActionParam
    {
        public CinemaSequence Sequence;
        public CinemaAction Action;

        public bool ExitAction;
    }

    /// <summary>
    /// Filled from the children of the "Sequences" transform, in child order.
    /// </summary>
    private List<CinemaSequence> Sequences = new List<CinemaSequence>();

    protected override void OnStart()
    {
        base.OnStart();

        // Runs before any sequence starts, so the layer rule already holds for the first action.
        InitCollisionLayer();

        // Pushes WorldIsShear to the scene config before any sequence is entered.
        SceneConfig.GetSceneConfig().SpriteIsShear = WorldIsShear;

        StartCinemaSequence();
    }

    protected override void OnUpdate()
    {
        if (CinemaDialogIsEnd == false)
        {
            bool exitCinemaDialog = false;
            // Exit is signalled one frame after the last sequence exits, because
            // UpdateCinemaDialog reports it only when SequenceIndex is already past the end at the
            // start of a call.
            UpdateCinemaDialog(out exitCinemaDialog);

            if (exitCinemaDialog)
            {
                if (DialogExitType == DIALOG_EXIT_TYPE.PressOkButton)
                {
                    GuiButton okButton = TransformUtil.GetComponent<GuiButton>(transform, "OkButton");
                    if (OwnerButtonDelegate != null)
                    {
                        // Reports the OK button as released to the owner; with no owner delegate
                        // nothing is reported, but the dialog still counts as ended.
                        OwnerButtonDelegate(this, okButton, false);
                    }
                }
                else if (DialogExitType == DIALOG_EXIT_TYPE.DestoryDialog)
                {
                    CloseDilaog();
                }

                // Set for both exit types, so neither path runs twice.
                CinemaDialogIsEnd = true;
            }
        }
    }

    /// <summary>
    /// 씬에 생성된 카메라중 Fix Ratio를 사용하는 것은 OverlapFix 스크립트에 등록한다.
    /// 이렇게 해야 화면들이 정상적으로 보인다.
    /// </summary>
    public static void InitCameras()
    {
        // GuiCamera 찾기
        GameObject tempGuiCameraGameObject = GameObject.Find("GuiCamera");
        // Each camera is looked up by object name and skipped if absent; a found one is registered
        // as a system object and fixed to the screen ratio.
        if (tempGuiCameraGameObject != null)
        {
            SceneSystem.AddSystemObject("GuiCamera", tempGuiCameraGameObject);
            Camera tempGuiCamera = tempGuiCameraGameObject.GetComponent<Camera>();
            ScreenRatioCamera.FixCameraToScreenRatio(tempGuiCamera);
        }

        // Main Camera 에서 ScreenRatioCamera 사용
        GameObject tempMainCameraGameObject = GameObject.Find("MainCamera");
        if (tempMainCameraGameObject != null)
        {
            SceneSystem.AddSystemObject("MainCamera", tempMainCameraGameObject);
            Camera tempMainCamera = tempMainCameraGameObject.GetComponent<Camera>();
            ScreenRatioCamera.FixCameraToScreenRatio(tempMainCamera);
        }
    }

    public void SpawnCinemaBackground()
    {
        if (CinemaBackgroundPrefab != null)
        {
            // Instantiated without a parent, and the instance is not stored, so the dialog keeps
            // no reference to it.
            Instantiate(CinemaBackgroundPrefab);
        }
    }

    /// <summary>
    /// 외부에서 String Macro 설정
    /// </summary>
    public void SetStringMacro(string stringMacroKey, string stringMacroValue)
    {
        // Upserts by key: the first entry with this key gets the new value; otherwise a new entry
        // is added with HasColor false, so its value is not colored.
        int stringMacroIndex = MacroStringList.FindIndex(x => x.Key == stringMacroKey);
        if (stringMacroIndex == -1)
        {
            MacroString newMacroString = new MacroString();
            newMacroString.Key = stringMacroKey;
            newMacroString.Value = stringMacroValue;
            MacroStringList.Add(newMacroString);
        }
        else
        {
            MacroStringList[stringMacroIndex].Value = stringMacroValue;
        }
    }


    public void SetActiveDefaultCinemaDialogRegion(bool active)
    {
        GuiRegionManager.ActiveRegion(RegionId, active);
    }

    private void StartCinemaSequence()
    {
        Transform sequenceRoot = transform.Find("Sequences");

        Sequences.Clear();
        // A child without a CinemaSequence component still adds an entry, a null one, and takes up
        // an index.
        foreach (Transform child in sequenceRoot)
        {
            CinemaSequence addChild = child.gameObject.GetComponent<CinemaSequence>();
            Sequences.Add(addChild);
        }

        // A SequenceIndex at or beyond the count enters nothing, and the first update then exits
        // the dialog.
        if (SequenceIndex < Sequences.Count)
        {
            Sequences[SequenceIndex].EnterSequence(this);
        }
    }

    private void UpdateCinemaDialog(out bool exitCinemaDialog)
    {
        exitCinemaDialog = false;
        if ( Sequences.Count <= SequenceIndex)
        {
            exitCinemaDialog = true;
            return;
        }

        bool exitSequence = false;
        // Exiting this sequence, advancing the index and entering the next all happen in the same
        // update.
        Sequences[SequenceIndex].UpdateSequence(this, out exitSequence);
        if (exitSequence)
        {
            Sequences[SequenceIndex].ExitSequence(this);
            SequenceIndex++;
            if (SequenceIndex < Sequences.Count)
            {
                Sequences[SequenceIndex].EnterSequence(this);
            }
            else
            {
                Debug.Log("ExitCinemaDialog");
            }
        }
    }

    public List<CinemaObject> FindCinemaObjects(string objectId)
    {
        List<CinemaObject> cinemaObjects = null;

        // Family ids are tried first, so an id used by both a family and an object returns the
        // family's members here, while FindCinemaObject returns the object.
        CinemaFamily cinemaFamily = FindCinemaFamily(objectId);

        // Cinema Family인 경우 모든 Child를 Object를 리턴한다.
        if (cinemaFamily != null)
        {            
            foreach(string cinemaObjectId in cinemaFamily.CinemaObjectIds)
            {
                CinemaObject cinemaObject = FindDirectCinemaObject(cinemaObjectId);
                if (cinemaObject == null)
                {
                    continue;
                }

                // The list is created lazily, so a family whose members are all unregistered
                // yields null rather than an empty list.
                if (cinemaObjects == null)
                {
                    cinemaObjects = new List<CinemaObject>();
                }

                cinemaObjects.Add(cinemaObject);
            }
        }
        // Cinema Object인 경우
        else
        {
            CinemaObject cinemaObject = FindDirectCinemaObject(objectId);
            if (cinemaObject != null)
            {
                cinemaObjects = new List<CinemaObject>();
                cinemaObjects.Add(cinemaObject);
            }
        }

        return cinemaObjects;
    }

    /// <summary>
    /// Cinema Object나 CinemaFamily에 속한 Cinema Object를 가져온다.
    /// </summary>
    public CinemaObject FindCinemaObject(string objectId)
    {
        // Tries a direct object first, then the first registered member of a family with this id;
        // returns null when neither matches.
        CinemaObject cinemaObject = FindDirectCinemaObject(objectId);

        // Cinema Object인 경우
        if (cinemaObject != null)
        {
            return cinemaObject;
        }

        CinemaFamily cinemaFamily = FindCinemaFamily(objectId);

        // Cinema Family인 경우 ObjectId(이 경우는 familyId)의 자손중 첫 객체의 id를 가져온다.
        if (cinemaFamily != null)
        {            
            foreach (string cinemaObjectId in cinemaFamily.CinemaObjectIds)
            {
                cinemaObject = FindDirectCinemaObject(cinemaObjectId);
                if (cinemaObject != null)
                {
                    break;
                }
            }

            // Cinema Object를 찾지 못한경우는 null을 리턴한다.
        }

        return cinemaObject;
    }

    private CinemaObject FindDirectCinemaObject(string objectId)
    {
        // List.Find returns the first entry with this id, or null.
        return CinemaObjects.Find(x => x.ObjectId == objectId);
    }

    /// <summary>
    /// Cinema Object에서 생성된 객체의 Component(GameObject)를 가져온다.
    /// </summary>
    public T FindCinemaSpawnedObjectComponent<T>(string objectId) where T : Component
    {
        CinemaObject cinematicObject = FindCinemaObject(objectId);
        if (cinematicObject == null)
        {
            return null;
        }

        if (cinematicObject.SpawnedObject == null)
        {
            return null;
        }

        // Null when the id is unknown, nothing is spawned yet, or the spawned object has no T.
        return cinematicObject.SpawnedObject.GetComponent<T>();
    }

    /// <summary>
    /// familyId로 CinemaFamily를 찾는다.
    /// </summary>
    public CinemaFamily FindCinemaFamily(string familyId)
    {
        // First family with this id, or null.
        return CinemaFamilies.Find(x => x.FamilyId == familyId);
    }

    /// <summary>
    /// Cinema Family에 여러 객체 id를 추가한다.
    /// </summary>
    public CinemaFamily AddCinemaObjectIdToFamily(string familyId, string cinemaObjectId)
    {
        // A new family is added to CinemaFamilies, so later steps find it by its id.
        CinemaFamily cinemaFamily = FindCinemaFamily(familyId);
        if (cinemaFamily == null)
        {
            cinemaFamily = new CinemaFamily();
            cinemaFamily.FamilyId = familyId;
            cinemaFamily.CinemaObjectIds.Add(cinemaObjectId);
            CinemaFamilies.Add(cinemaFamily);
        }
        else
        {
            cinemaFamily.FamilyId = familyId;
            // An id already in the family is not added a second time.
            if (cinemaFamily.CinemaObjectIds.FindIndex(x => x == cinemaObjectId) == -1)
            {
                cinemaFamily.CinemaObjectIds.Add(cinemaObjectId);
            }
        }

        return cinemaFamily;
    }

    public void SetCinemaObject(string objectId, GameObject spawnedObject)
    {
        CinemaObject cinemaObject = FindDirectCinemaObject(objectId);
        if (cinemaObject == null)
        {
            CinemaObject newCinemaObject = new CinemaObject();
            newCinemaObject.ObjectId = objectId;
            // Entries created at runtime have no prefab.
            newCinemaObject.ObjectPrefab = null;
            newCinemaObject.SpawnedObject = spawnedObject;

            CinemaObjects.Add(newCinemaObject);
        }
        else
        {
            // Replacing a different spawned object only logs a message; the entry is overwritten
            // either way.
            if (cinemaObject.SpawnedObject != null && cinemaObject.SpawnedObject != spawnedObject)
            {
                Debug.Log("warning: existing CinemaRuntimeObject id:" + objectId + ", will be overwrite");
            }
            cinemaObject.SpawnedObject = spawnedObject;
        }
    }

    public override void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        // BackButton(우측 버튼)을 누른 경우
        if (buttonDown == false)
        {
            // On release the parameter must be the CinemaActionParam that
            // AddCinemaActionButtonEvent registered; any other object type makes this cast throw.
            CinemaActionParam cinemaActionParam = (CinemaActionParam)paramObject;

            // Action의 Exit 방식을 ExitForcelyByExtenal로 변경한다.
            cinemaActionParam.Action.ExitForcelyByExtenal(this, cinemaActionParam.Sequence);
        }

        // The owner is notified on both press and release, after the action has been told to exit.
        if (OwnerButtonDelegate == null)
        {
            Debug.LogWarning("MessageDialog has no ButtonDelegate");
            return;
        }

        // 결과를 리턴한다.
        OwnerButtonDelegate(this, guiButton, buttonDown);
    }

    /// <summary>
    /// ActionButton을 사용하는 action에서 등록및 해제한다.
    /// </summary>
    public void AddCinemaActionButtonEvent(CinemaSequence sequence, CinemaAction action, GuiButton actionButton)
    {
        CinemaActionParam cinemaActionParam = new CinemaActionParam();
        cinemaActionParam.Sequence = sequence;
        cinemaActionParam.Action = action;
        cinemaActionParam.ExitAction = false;

        // Registered under a fixed name that ResetCinemaActionButtonEvent removes; the param
        // reaches OnButton as paramObject.
        actionButton.AddButtonDelegate("CinemaActionButton", OnButton, cinemaActionParam);
    }

    public void ResetCinemaActionButtonEvent(GuiButton actionButton)
    {
        if (actionButton == null)
        {
            return;
        }

        actionButton.RemoveButtonDelegate("CinemaActionButton");
    }

    /// <summary>
    /// 전체 경로로 CinemaObject를 찾는다.
    /// ex) aaa/bbb/ccc ( aaa는 CinemaObject의 ObjectId 이어야 한다.)
    /// </summary>
    public Transform FindCinemaObjectByFullPath(string cinemaObjectFullPath)
    {
        // E.g. "aaa/bbb/ccc" gives splitIndex 3, objectId "aaa" and path "bbb/ccc"; "aaa" has no
        // slash, so the whole string becomes the id and path stays empty.
        int splitIndex = cinemaObjectFullPath.IndexOf('/');
        if (splitIndex == 0)
        {
            Debug.Log("Not support first slash(/).");
            return null;
        }

        if (splitIndex < 0)
        {
            splitIndex = cinemaObjectFullPath.Length;
        }

        string objectId = cinemaObjectFullPath.Substring(0, splitIndex);

        string path = string.Empty;
        // Handles a trailing slash: for "aaa/" the id is "aaa" and 4 is not less than 4, so path
        // stays empty and the object's own transform is returned.
        if (objectId.Length + 1 < cinemaObjectFullPath.Length)
        {
            path = cinemaObjectFullPath.Substring(objectId.Length + 1);
        }

        // CinemaObject를 찾는다.
        CinemaObject cinemaObject = FindCinemaObject(objectId);
        // Because FindCinemaObject is used, the first segment may also be a family id, which
        // resolves to the family's first registered member.
        if (cinemaObject == null)
        {
            Debug.Log("Wrong CinemaObject Id:" + objectId + ", FullPath = " + cinemaObjectFullPath);
            return null;
        }

        Transform findTransform = null;
        // Null is returned when nothing is spawned for the id or Transform.Find finds no child at
        // the path.
        if (cinemaObject.SpawnedObject != null)
        {
            // objectId에 path가 붙어 있는 경우
            if (path != string.Empty)
            {
                findTransform = cinemaObject.SpawnedObject.transform.Find(path);
            }
            // objectId만 있는 경우
            else
            {
                findTransform = cinemaObject.SpawnedObject.transform;
            }
        }

        return findTransform;
    }

    public static Transform FindTargetObjectByFullPath(CinemaAction.CINEMA_TARGET_TYPE targetType, string targetPath,
        CinemaDialog cinemaDialog, CinemaSequence cinemaSequence, CinemaAction cinemaAction)
    {
        // source object 찾기
        Transform findTargetTransform = null;
        // The path is resolved against a root chosen by target type; only CINEMA_OBJECT goes
        // through the cinema object registry, and an unlisted value returns null.
        switch (targetType)
        {
            case CinemaAction.CINEMA_TARGET_TYPE.CINEMA_OBJECT:
                findTargetTransform = cinemaDialog.FindCinemaObjectByFullPath(targetPath);
                break;
            case CinemaAction.CINEMA_TARGET_TYPE.CINEMA_DIALOG:
                findTargetTransform = cinemaDialog.transform.Find(targetPath);
                break;
            case CinemaAction.CINEMA_TARGET_TYPE.CINEMA_SEQUENCE:
                // cinemaSequence and cinemaAction are used only in their own cases, so callers may
                // pass null when targeting another type.
                findTargetTransform = cinemaSequence.transform.Find(targetPath);
                break;
            case CinemaAction.CINEMA_TARGET_TYPE.CINEMA_ACTION:
                findTargetTransform = cinemaAction.transform.Find(targetPath);
                break;
        }

        return findTargetTransform;
    }

    public void InitCollisionLayer()
    {
        // FreeCharacters Layer끼리 안부딛히게 한다.
        // 조종캐릭터가 튀는 문제를 방지한다.
        int freeCharacterLayerIndex = LayerMask.NameToLayer("FreeCharacters");
        Physics.IgnoreLayerCollision(freeCharacterLayerIndex, freeCharacterLayerIndex);
    }

    public override void OnBackKey()
    {
        // Same notification as the PressOkButton exit, sent whether or not the cinema has ended.
        GuiButton okButton = TransformUtil.GetComponent<GuiButton>(transform, "OkButton");
        if (OwnerButtonDelegate != null)
        {
            OwnerButtonDelegate(this, okButton, false);
        }
    }
}
