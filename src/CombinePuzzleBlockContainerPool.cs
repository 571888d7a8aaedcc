/*
 * Prebuilds block containers so none are created during play. For each prefab entry it makes
 * fullBlockCount normal and fullBlockCount special containers, skips any kind whose prefab is
 * null, and parents each one inactive under the pool. GenerateContainer moves a matching container
 * from the inactive list to the active list, and DestoryContainer moves it back. Neither creates
 * new objects, so GenerateContainer returns null once no match is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombinePuzzleBlockContainerPool : MonoBehaviour {
	public GameObject	ContainerPrefab;

	public List<CombinePuzzleBlockContainer>	InactiveContainers	= new List<CombinePuzzleBlockContainer>();
	public List<CombinePuzzleBlockContainer>	ActiveContainers	= new List<CombinePuzzleBlockContainer>();

	public void MakeContainerPool(
		int fullBlockCount, 
		GameObject containerPrefab, 
		List<CombinePuzzleBlockPipe.BlockPrefabData> blockPrefabDataList, 
		CombinePuzzleBlockContainer.BLOCK_CONTAINER_TYPE blockContainerType
	) {
		foreach(var blockPrefabData in blockPrefabDataList) {
			for(int i=0; i<fullBlockCount; i++) {
				for(int specialFlag = 0; specialFlag < 2; specialFlag++) {

					bool isSpecialBlock = (specialFlag == 0) ? false : true;

					GameObject blockPrefab = null;
					if(isSpecialBlock) {
						blockPrefab = blockPrefabData.SpecialBlockPrefab;
					}else{
						blockPrefab = blockPrefabData.NormalBlockPrefab;
					}

					if(blockPrefab == null) continue;

					var containerObject = Instantiate(containerPrefab) as GameObject;
					// A failed instantiation stops the whole build, not just this entry.
					if(containerObject == null) return;

					var container = containerObject.GetComponent<CombinePuzzleBlockContainer>();
					container.SetBlockContainerType(blockContainerType);
					container.SetBlockIndexId(blockPrefabData.BlockIndexId);
					container.SetBlockIsSpecial(isSpecialBlock);
					container.SetBlockReached(false);

					// Normal floor containers get three blocks in Slot0 to Slot2; special or count
					// containers get one block in Slot0.
					int	blockCountInContainer = 1;
					if(	(!isSpecialBlock) && 
						(blockContainerType == CombinePuzzleBlockContainer.BLOCK_CONTAINER_TYPE.BLOCK_CONTAINER_FLOOR)
					) {
						blockCountInContainer = 3;
					}
					
					for(int j=0; j<blockCountInContainer; j++) {
						var blockObject		= Instantiate(blockPrefab) as GameObject;
						if(blockObject == null) continue;

						container.AttachBlockToSlot(j, blockObject);
					}

					containerObject.SetActive(false);
					InactiveContainers.Add(container);

					LocalTransformData.AttachKeepingLocal(containerObject.transform, transform);
				}
			}
		}
	}

	public CombinePuzzleBlockContainer GenerateContainer(int blockIndexId, bool isSpeicalBlock) {
		if(InactiveContainers.Count == 0) return null;

		// Matches both id and kind; FindLastIndex takes the most recently returned match.
		int foundIndex = InactiveContainers.FindLastIndex(x => (x.GetBlockIndexId() == blockIndexId) && (x.IsBlockSpecial() == isSpeicalBlock));
		if(foundIndex == -1) return null;

		CombinePuzzleBlockContainer	container = InactiveContainers[foundIndex];
		
		InactiveContainers.RemoveAt(foundIndex);
		ActiveContainers.Add(container);

		container.gameObject.SetActive(true);
		container.Reset();

		return container;
	}

	public void DestoryContainer(CombinePuzzleBlockContainer container) {
		// Reset runs even when the container is not in the active list, in which case nothing else
		// changes.
		container.Reset();

		int foundIndex = ActiveContainers.FindIndex(x => (x == container));
		if(foundIndex == -1) return;

		ActiveContainers.RemoveAt(foundIndex);
		InactiveContainers.Add(container);

		container.gameObject.SetActive(false);
	}
}
