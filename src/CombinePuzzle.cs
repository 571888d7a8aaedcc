/*
 * Runs the visible puzzle board. Start registers the GUI camera with SceneSystem, then finds the
 * child pipe component and initializes its pipe and block deck. Each frame, Update first polls
 * "PuzzleButton" input, which routes presses to OnButton, and then advances the pipe by the frame
 * time. A press is raycast against the pipe's block containers, and a hit container is broken
 * unless the pipe reports breaking as paused. If the child pipe is missing, the reference stays
 * null and both input handling and updating do nothing.
 */
using UnityEngine;



public class CombinePuzzle : MonoBehaviour
{
    #region CONST_VALUE

    private const int CharacterCount = 3;           // 캐릭터 수
    private const float NormalBlockGenerationIntervalTime = 0.2f;        // 평소에 블럭을 생성하는데 걸리는 시간
    private const float NormalBlockGenerationTime = 0.0f;                // 평소에 블럭이 생성되는 시간

    #endregion

    #region PROTECTED_VARIABLE


	private CombinePuzzleBlockPipe PuzzleBlockPipeComponent;

    private float[] SpritPoints = new float[3];     // 캐릭터 컨테이너를 좌,우 측 3개로 나누는 점

	#endregion


	void Start()
	{
 
        GameObject guiCamera = GameObject.FindGameObjectWithTag("GuiCamera");
        if (guiCamera != null) SceneSystem.AddSystemObject("GuiCamera", guiCamera);

        Transform prefabBlockPipe = transform.Find("PuzzleBlockPipe");        
		if (prefabBlockPipe == null) return;
		PuzzleBlockPipeComponent = prefabBlockPipe.gameObject.GetComponent<CombinePuzzleBlockPipe>();

		PuzzleBlockPipeComponent.InitializePuzzleBlockPipe();
		PuzzleBlockPipeComponent.InitializeBlockDeck(0);


	}

	void LateUpdate()
	{
	}

	#region GUI_INPUT

	private bool CheckMenuUiInput()
	{
        return GuiManager.CheckGuiInput("PuzzleButton", OnButton);
	}

	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        if (buttonDown && PuzzleBlockPipeComponent != null)
        {
            // Button pushing, not poping
            if (PuzzleBlockPipeComponent.GetPausedBreakingBlock()) return;

            Vector2 eventPosition = guiButton.GetEventPosition();

            // Raycast a container, and break.
            int slotIndex = 0;
            slotIndex = PuzzleBlockPipeComponent.RaycastBlockContainer(eventPosition);
            // -1 means no container lies under the event position, so a press on empty space
            // breaks nothing.
            if (slotIndex != -1)
            {
                PuzzleBlockPipeComponent.BreakPuzzleBlockContainer(slotIndex);
            }
        }
    }

	#endregion
        
    /*
     * 
     * 퍼즐의 Update
     * 
     */ 
	public void Update()
	{		
		// Input is polled before the null check; OnButton then guards the pipe reference itself.
		CheckMenuUiInput();
		
		if (PuzzleBlockPipeComponent == null) return;

		PuzzleBlockPipeComponent.UpdatePuzzleBlockPipe(Time.deltaTime);
	}
}
