/*
 * Lays out a battle area as a box whose placement is computed by ThickCollisionBox for a
 * bottom-left anchor, splits each side's depth (z) into bands and evenly spaced battle lines,
 * snaps points and formation seats onto those lines, and records which player id owns each band.
 * DivideBattleLines must run before seat placement, FindNearestLine or GetRandomLine, because
 * those read the line lists it fills. InitPlayerIds sizes the per-band id lists that SetPlayerId,
 * GetPlayerId and ConvertPlayerIdToBattleBandIndex then use. World-space bounds are cached and
 * refreshed only after LocateBattleBox marks them dirty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleBox : MonoBehaviour {
	const ThickCollisionBox.ANCHOR_TYPE AnchorType = ThickCollisionBox.ANCHOR_TYPE.BOTTOM_LEFT;
	public enum BATTLE_LINE_TYPE {
		LEFT_BATTLE_LINE,
		RIGHT_BATTLE_LINE
	};

	/// <summary>
	/// Stored and returned as is by SetPrefabBattleBox and GetPrefabBattleBox; nothing else in this
	/// class reads it.
	/// </summary>
	BattleBox PrefabBattleBox = null;

	/// <summary>
	/// Filled lazily by GetBattleFormation on its first call.
	/// </summary>
	Transform BattleFormation = null;

	// Set parameters in Prefab
	// BattleZone
	[System.Serializable]
	public class BattleZone {
		/// <summary>
		/// A zone's depth is divided into BandCount equal bands after BandPaddingGap is taken once
		/// between each neighbouring pair; BandInnerPadding trims both z ends of every band, and
		/// BandLineCount lines are spread across what remains.
		/// </summary>
		public int BandCount = 0;
		public int BandLineCount = 0;
		public float BandInnerPadding = 0.0f;
		public float BandPaddingGap = 0.0f;
	}
	public BattleZone LeftBattleZone = new BattleZone();
	public BattleZone RightBattleZone = new BattleZone();

	/// <summary>
	/// Full box size; every bounds calculation in this class derives from it.
	/// </summary>
	public Vector3 BattleBoxSize = Vector3.zero;
	
	// left to right
	[System.Serializable]
	public class BattleLine {
		/// <summary>
		/// Local z, relative to the box's transform; FindNearestLineZ adds transform.position.z to
		/// get world z.
		/// </summary>
		public float BattleLineZ;
	}
	/// <summary>
	/// Filled band by band, so with BandLineCount of 2 or more the line for band b and line l sits
	/// at index b * BandLineCount + l.
	/// </summary>
	public List<BattleLine> LeftBattleLines = new List<BattleLine>();
	public List<BattleLine> RightBattleLines = new List<BattleLine>();
	public List<float> BandStartingXPositions = new List<float>();
	public List<float> BandVictoryXPositions = new List<float>();
	public string VictoryForamtionName = string.Empty;

	// Result of battle
	List<ulong> LeftBandsPlayerIds = new List<ulong>();
	/// <summary>
	/// One slot per band after InitPlayerIds; 0 marks a band with no player.
	/// </summary>
	List<ulong> RightBandsPlayerIds = new List<ulong>();

	// calculate by initializing.
	bool LocationIsDirty = true;
	/// <summary>
	/// Valid only while LocationIsDirty is false; moving the transform other than through
	/// LocateBattleBox leaves it unchanged.
	/// </summary>
	Bounds CachedBounds = new Bounds();

	/// <summary>
	/// Clearing first keeps repeated calls from appending a second set of lines.
	/// </summary>
	public void DivideBattleLines()
	{
		LeftBattleLines.Clear();
		RightBattleLines.Clear();

		DivideBattleLines(LeftBattleZone, LeftBattleLines);
		DivideBattleLines(RightBattleZone, RightBattleLines);
	}

	public void SetBattleFormationMagneticSeats()
	{
		SetBattleFormationMagneticSeats("BattleFormation");
	}

	/// <summary>
	/// Visits children named Seat0 to Seat(childCount-1); missing seats or seats without
	/// BattleFormationSeat are skipped. Each seat keeps its x and y and takes the z of the left
	/// line its LineId selects, so LineId must index into LeftBattleLines.
	/// </summary>
	void SetBattleFormationMagneticSeats(string formationName)
	{
		Transform formation = transform.Find(formationName);
		if(null == formation)
		{
			return;
		}

		// Only z survives: band 0's centre depth plus the box's world z, subtracted from the local
		// line z.
		Vector3 offset = GetLeftBottomPoint(0);
		offset.y = 0.0f;
		offset.x = 0.0f;

		for(int iSeat =0; iSeat < formation.childCount; ++iSeat ) {
			Transform seat = formation.Find(BattleFormationSeat.BattleFormationSeatNamePrefix + iSeat);
			if(null == seat)
			{
				continue;
			}

			BattleFormationSeat formationSeat = seat.gameObject.GetComponent<BattleFormationSeat>();
			if(null == formationSeat)
			{
				continue;
			}

			BattleLine battleLine = LeftBattleLines[formationSeat.LineId];
			seat.transform.localPosition = new Vector3(seat.transform.localPosition.x, seat.transform.localPosition.y, battleLine.BattleLineZ) - offset;
		}
	}

	/// <summary>
	/// Bands are processed in index order, which fixes the band-major order of the line list.
	/// </summary>
	void DivideBattleLines(BattleZone battleZone, List<BattleLine> battleLines)
	{
		for(int iBand =0; iBand < battleZone.BandCount; ++iBand ) {
			Bounds bandBounds = GetLocalBattleBandBox(iBand, battleZone);

			DivideBattleLines(battleZone.BandLineCount, bandBounds, battleLines);
		}
	}


	/// <summary>
	/// One line or fewer puts a single line at the band centre; otherwise the first and last lines
	/// land on the band's min and max z. Example: a band spanning z 37 to 63 with 3 lines gives a
	/// gap of 13 and lines at 37, 50 and 63.
	/// </summary>
	void DivideBattleLines(int lineCount, Bounds bounds, List<BattleLine> battleLines)
	{
		if( lineCount <= 1 )
		{
			BattleLine battleLine = new BattleLine();
			battleLine.BattleLineZ = bounds.center.z;
			battleLines.Add(battleLine);
		}
		else
		{
			float zStarting = bounds.min.z;
			float zGap = bounds.size.z / (lineCount-1);

			for(int iLine =0; iLine < lineCount; ++iLine ) {
				BattleLine battleLine = new BattleLine();
				battleLine.BattleLineZ = zStarting + (zGap * iLine);
				battleLines.Add(battleLine);
			}
		}
	}

	/// <summary>
	/// Example with box depth 100, BandCount 3, gap 5, inner padding 2: two gaps leave 90, so each
	/// band is 30 deep and 26 after padding; centres sit at min.z + 15, + 50 and + 85. Only z is
	/// banded, and x and y match the whole box.
	/// </summary>
	Bounds GetLocalBattleBandBox(int bandIndex, BattleZone battleZone)
	{
		Bounds battleBoxBounds = ComputeLocalBattleBoxBounds();

		int nPaddingCount = Mathf.Max(0, battleZone.BandCount-1);
		float bandBoxSizeZ = (battleBoxBounds.size.z - battleZone.BandPaddingGap*nPaddingCount) / battleZone.BandCount;
		float bandInnerSize = bandBoxSizeZ - (battleZone.BandInnerPadding*2);

		float bandCenterZ = (bandBoxSizeZ*0.5f) +
			(bandIndex*((bandBoxSizeZ)+battleZone.BandPaddingGap)) + battleBoxBounds.min.z;

		Vector3 bandCenter = new Vector3(battleBoxBounds.center.x, battleBoxBounds.center.y, bandCenterZ);
		Vector3 bandSize = new Vector3(battleBoxBounds.size.x, battleBoxBounds.size.y, bandInnerSize);

		return new Bounds(bandCenter, bandSize);
	}

	/// <summary>
	/// Local-space band box for either side, chosen by battleLineType.
	/// </summary>
	public Bounds GetLocalBattleBandBox(BATTLE_LINE_TYPE battleLineType, int bandIndex)
	{
		if(BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
			return GetLocalBattleBandBox(bandIndex, LeftBattleZone);
		}
		else
		{
			return GetLocalBattleBandBox(bandIndex, RightBattleZone);
		}
	}

	/// <summary>
	/// Shifts only the centre by the transform position, giving world space.
	/// </summary>
	Bounds GetBattleBandBox(int bandIndex, BattleZone battleZone)
	{
		Bounds bandBoxBounds = GetLocalBattleBandBox(bandIndex, battleZone);
		bandBoxBounds.center += transform.position;

		return bandBoxBounds;
	}

	/// <summary>
	/// Reports the same start and spacing that DivideBattleLines uses for one band, in local z: the
	/// band centre with zero gap for one line or fewer, otherwise the band's min z and size /
	/// (lineCount - 1).
	/// </summary>
	public void GetBattleLineInfo(BATTLE_LINE_TYPE battleLineType, int bandIndex, out int lineCount, out float startingZ, out float gapZ)
	{
		gapZ = 0.0f;

        Bounds battleBoxBounds;
		if(BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
            battleBoxBounds = GetLocalBattleBandBox(bandIndex, LeftBattleZone);
            lineCount = LeftBattleZone.BandLineCount;
		}
		else
		{
            battleBoxBounds = GetLocalBattleBandBox(bandIndex, RightBattleZone);
            lineCount = RightBattleZone.BandLineCount;
		}
		
		if( lineCount <= 1 )
		{
			startingZ = battleBoxBounds.center.z;
			gapZ = 0.0f;
		}
		else
		{
			startingZ = battleBoxBounds.min.z;

			float zGap = battleBoxBounds.size.z / (lineCount-1);
			for(int iLine =0; iLine < lineCount; ++iLine ) {
				BattleLine battleLine = new BattleLine();
				gapZ = zGap;
			}
		}
	}

	/// <summary>
	/// Draws the box outline, left lines from the box's left edge to its middle, right lines from
	/// the middle to its right edge, and a sphere on each child of an active BattleFormation.
	/// </summary>
	void OnDrawGizmos()
    {
		Vector3 battleBoxBottomCenter = ThickCollisionBox.GetBoxLocalCenterPosition(
			ThickCollisionBox.ANCHOR_TYPE.BOTTOM_LEFT, BattleBoxSize) + transform.position;
		Gizmos.color = Color.white;
        Gizmos.DrawWireCube(battleBoxBottomCenter, BattleBoxSize);

        Gizmos.color = Color.blue;
		Bounds battleBoxBounds = ComputeBattleBoxBounds();
        {
			{
				Color[] colors = new Color[]{
					new Color(1.0f,0.0f,0.0f),new Color(0.0f,1.0f,0.0f),new Color(0.0f,0.0f,1.0f),
					new Color(1.0f,1.0f,0.0f),new Color(0.0f,1.0f,1.0f)};

				for (int i = 0; i < LeftBattleLines.Count; i++)
				{
					BattleLine battleLine = LeftBattleLines[i];

					Vector3 from= new Vector3(battleBoxBounds.min.x, battleBoxBounds.min.y, transform.position.z+battleLine.BattleLineZ);
					Vector3 to = new Vector3(battleBoxBounds.center.x, battleBoxBounds.min.y, transform.position.z+battleLine.BattleLineZ);

					// Colour index is i / LeftBattleZone.BandCount; past the five colours the
					// previous colour stays in use.
					if( 0 != LeftBattleZone.BandCount)
					{
						int nColor = i / LeftBattleZone.BandCount;
						if(nColor < colors.Length)
							Gizmos.color = colors[nColor];
					}
					Gizmos.DrawLine(from, to);
				}

				foreach(BattleLine battleLine in RightBattleLines)
				{
					Vector3 from= new Vector3(battleBoxBounds.center.x, battleBoxBounds.min.y, transform.position.z+battleLine.BattleLineZ);
					Vector3 to = new Vector3(battleBoxBounds.max.x, battleBoxBounds.min.y, transform.position.z+battleLine.BattleLineZ);
					
					Gizmos.DrawLine(from, to);
				}
			}

			{
				Transform bp = transform.Find("BattleFormation");
				if(null != bp && bp.gameObject.activeSelf)
				{
					foreach(Transform n in bp)
						Gizmos.DrawSphere(n.transform.position, 10.0f);
				}
			}
        }
    }

	/// <summary>
	/// Local-space box; ComputeBattleBoxBounds below differs only by adding transform.position.
	/// </summary>
	Bounds ComputeLocalBattleBoxBounds()
	{
		Bounds _currentBattleBoxBounds = new Bounds();

	
		_currentBattleBoxBounds.center = ThickCollisionBox.GetBoxLocalCenterPosition(
			ThickCollisionBox.ANCHOR_TYPE.BOTTOM_LEFT, BattleBoxSize);

		_currentBattleBoxBounds.size = BattleBoxSize;


		return _currentBattleBoxBounds;
	}

	public Bounds ComputeBattleBoxBounds()
	{
		Bounds _currentBattleBoxBounds = new Bounds();

	
		_currentBattleBoxBounds.center = ThickCollisionBox.GetBoxLocalCenterPosition(
			ThickCollisionBox.ANCHOR_TYPE.BOTTOM_LEFT, BattleBoxSize) + transform.position;

		_currentBattleBoxBounds.size = BattleBoxSize;

		return _currentBattleBoxBounds;
	}

	/// <summary>
	/// Recomputes from the current transform only when LocationIsDirty is set.
	/// </summary>
	public Bounds GetBounds()
	{
		if (LocationIsDirty)
		{
			CachedBounds = ComputeBattleBoxBounds();
			LocationIsDirty = false;
		}

		return CachedBounds;
	}

	/// <summary>
	/// Minimum x and y of the cached world bounds with the centre's z.
	/// </summary>
	public Vector3 GetLeftBottomPoint()
	{
		Bounds bounds = GetBounds();

		Vector3 leftBottomPoint = bounds.center;
		leftBottomPoint.x -= bounds.extents.x;
		leftBottomPoint.y -= bounds.extents.y;
		return leftBottomPoint;
	}

	/// <summary>
	/// Same corner for a left-zone band in world space, so z is that band's centre depth.
	/// </summary>
	public Vector3 GetLeftBottomPoint(int bandIndex)
	{
		Bounds bounds = GetBattleBandBox(bandIndex, LeftBattleZone);

		Vector3 leftBottomPoint = bounds.center;
		leftBottomPoint.x -= bounds.extents.x;
		leftBottomPoint.y -= bounds.extents.y;
		return leftBottomPoint;
	}

	public Vector3 GetRightBottomPoint(int bandIndex)
	{
		Bounds bounds = GetBattleBandBox(bandIndex, RightBattleZone);

		Vector3 rightBottomPoint = bounds.center;
		rightBottomPoint.x += bounds.extents.x;
		rightBottomPoint.y -= bounds.extents.y;
		return rightBottomPoint;
	}

	public Vector3 GetRightBottomPoint()
	{
		Bounds bounds = GetBounds();

		Vector3 rightBottomPoint = bounds.center;
		rightBottomPoint.x += bounds.extents.x;
		rightBottomPoint.y -= bounds.extents.y;
		return rightBottomPoint;
	}

	/// <summary>
	/// Keeps x and y and replaces z with the world z of the closest line in the chosen list.
	/// </summary>
	public Vector3 FindNearestLine(Vector3 point, BATTLE_LINE_TYPE battleLineType)
	{
		float pointZ = 0.0f;
		if( BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType )
		{
			pointZ = FindNearestLineZ(point.z, LeftBattleLines);
		}
		else
		{
			pointZ = FindNearestLineZ(point.z, RightBattleLines);
		}

		Vector3 resultPoint = point; // Cloning point
		resultPoint.z = pointZ;

		return resultPoint;
	}

	/// <summary>
	/// Unlike FindNearestLine, the z returned is the line's local z with no transform offset; the
	/// int Random.Range excludes its upper bound, so every line can be picked.
	/// </summary>
	public Vector3 GetRandomLine(Vector3 point, BATTLE_LINE_TYPE battleLineType)
	{
		float pointZ = 0.0f;
		if (BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
			int nRnd = Random.Range(0, LeftBattleLines.Count);
			pointZ = LeftBattleLines[nRnd].BattleLineZ;
		}
		else
		{
			int nRnd = Random.Range(0, RightBattleLines.Count);
			pointZ = RightBattleLines[nRnd].BattleLineZ;
		}

		Vector3 resultPoint = point; // Cloning point
		resultPoint.z = pointZ;


		return resultPoint;
	}


	float FindNearestLineZ(float pointZ, List<BattleLine> battleLines)
	{
		float NearestDotValue = 0.0f;
		int nearestLineIndex = -1;

		for (int i = 0; i < battleLines.Count; i++)
		{
			float lineZ = transform.position.z + battleLines[i].BattleLineZ;
			float dotValue = (lineZ - pointZ) * (lineZ - pointZ) ;

			if (nearestLineIndex == -1)
			{
				NearestDotValue = dotValue;
				nearestLineIndex = i;
			}
			else
			{
				if (dotValue < NearestDotValue)
				{
					NearestDotValue = dotValue;
					nearestLineIndex = i;
				}
			}
		}

		if (nearestLineIndex == -1)
		{
			return 0.0f;
		}

		{
			return transform.position.z + battleLines[nearestLineIndex].BattleLineZ;
		}
	}

	/// <summary>
	/// Rebuilds both lists with one zero per band of each zone.
	/// </summary>
	public void InitPlayerIds()
	{
		LeftBandsPlayerIds.Clear();
		for(int i=0; i<LeftBattleZone.BandCount; ++i)
		{
			LeftBandsPlayerIds.Add(0);
		}
		RightBandsPlayerIds.Clear();
		for(int i=0; i<RightBattleZone.BandCount; ++i)
		{
			RightBandsPlayerIds.Add(0);
		}
	}

	/// <summary>
	/// An index past the list end is logged and ignored.
	/// </summary>
	public void SetPlayerId(int battleBandIndex, ulong playerId, BATTLE_LINE_TYPE battleLineType)
	{
		if (BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
			if (LeftBandsPlayerIds.Count <= battleBandIndex)
			{
				Debug.LogError("LeftBandsPlayerIds is too small. battleBandIndex = " + battleBandIndex);
				return;
			}

			LeftBandsPlayerIds[battleBandIndex] = playerId;
		}
		else if (BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE == battleLineType)
		{
			if (RightBandsPlayerIds.Count <= battleBandIndex)
			{
				Debug.LogError("RightBandsPlayerIds is too small. battleBandIndex = " + battleBandIndex);
				return;
			}

			RightBandsPlayerIds[battleBandIndex] = playerId;
		}
	}

	public ulong GetPlayerId(int battleBandIndex, BATTLE_LINE_TYPE battleLineType)
	{
		if (BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
			return LeftBandsPlayerIds[battleBandIndex];
		}
		else if (BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE == battleLineType)
		{
			return RightBandsPlayerIds[battleBandIndex];
		}

		return 0;
	}

	/// <summary>
	/// Returns the first matching band or -1; passing 0 therefore finds the first band with no
	/// player set.
	/// </summary>
	public int ConvertPlayerIdToBattleBandIndex(ulong playerId, BATTLE_LINE_TYPE battleLineType)
	{
		if(BATTLE_LINE_TYPE.LEFT_BATTLE_LINE == battleLineType)
		{
			return LeftBandsPlayerIds.FindIndex(x => x == playerId);
		}
		else if(BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE == battleLineType)
		{
			return RightBandsPlayerIds.FindIndex(x => x == playerId);
		}
		
		return -1;
	}

	/// <summary>
	/// Caches the child lookup after the first success.
	/// </summary>
	public Transform GetBattleFormation()
	{
		if (null == BattleFormation)
		{
			BattleFormation = transform.Find("BattleFormation");
		}

		return BattleFormation;
	}


	/// <summary>
	/// Marks the cached bounds dirty so the next GetBounds call uses the new position.
	/// </summary>
	public void LocateBattleBox(Vector3 position)
	{
		LocationIsDirty = true;
		transform.position = position;
	}

	/// <summary>
	/// Shifts x left by half the box width so the bottom-left anchor lands there; y and z are used
	/// as given. Example: bottom centre x 500 with width 200 places the box at x 400.
	/// </summary>
	public void LocateBattleBoxByBottomCenter(Vector3 bottomCenterPosition)
	{
		bottomCenterPosition.x -= BattleBoxSize.x * 0.5f;

		LocateBattleBox(bottomCenterPosition);
	}

	public void SetPrefabBattleBox(BattleBox prefabBattleBox)
	{
		PrefabBattleBox = prefabBattleBox;
	}

	public BattleBox GetPrefabBattleBox()
	{
		return PrefabBattleBox;
	}

};
