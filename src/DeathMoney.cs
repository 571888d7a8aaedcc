/*
 * A dropped gold pickup goes through three states in Update. It falls under its Projectile
 * component until it lands, then rests on the ground, then flies across the GUI to the
 * "FlyingDeathGold" spot, where it is credited and destroyed. The rest ends when
 * OnGroundSuspendTime runs out, or earlier when the local player's team has a located head
 * character that has reached the box's left edge. On that same frame the box is moved into GUI
 * space, put on GUI layers and given UiMaterial. SetDestroyGold sets the amount that is credited
 * on arrival.
 */
using UnityEngine;

public class DeathMoney : AnimationControlNotifier
{
	// below this height while falling -> dropped on ground
	private const float GroundDetermineHeight = 10.0f;

	enum MONEY_STATE
	{
		TO_GROUND,
		ON_GROUND_SUSPEND,
		TO_UI,
	}

	/// <summary>
	/// Found in Awake; it moves the box while it falls, and its Velocity.y is read by
	/// IsDropDownOnGround.
	/// </summary>
	Projectile ProjectileComponent;
	MONEY_STATE BoxState = MONEY_STATE.TO_GROUND;
	public Material UiMaterial;
	public AudioClip KungSoundClip;
	public int DestroyGold = 0;
	/// <summary>
	/// Counted down in place once the box lands, so it holds the time left and not the configured
	/// duration.
	/// </summary>
	public float OnGroundSuspendTime = 3.0f;
	/// <summary>
	/// DistanceToScale and DistanceToSpeed multiply the remaining GUI distance during TO_UI to get
	/// the scale and speed, which are then clamped.
	/// </summary>
	public float DistanceToScale = 800.0f;
	public float MinScale = 0.5f;
	public float DistanceToSpeed = 800.0f;
	public float MinSpeed = 100.0f;
	public float MaxSpeed = 1500.0f;
	public float BoxWidth = 10.0f;

	//target location
	private Vector3 TargetLocation = Vector3.zero;

	private void Awake()
	{
		ProjectileComponent = gameObject.GetComponent<Projectile>();
	}

	// Update is called once per frame
	private void Update()
	{
		switch (BoxState)
		{
		case MONEY_STATE.TO_GROUND:
		{
			if ( this.IsDropDownOnGround() )
			{
				Vector3 tempPosition = transform.position;
				// Snaps the box to ground height so it rests at y = 0 whatever it overshot in its
				// last falling frame.
				tempPosition.y = 0.0f;
				transform.position = tempPosition;

				// Stops projectile motion so the box stays put while resting.
				ProjectileComponent.enabled = false;

				if ( KungSoundClip != null )
				{
					SoundManager.StaticPlaySound(KungSoundClip, 1.0f);
				}

				if ( GetComponent<Animation>() != null )
				{
					GetComponent<Animation>().Play();
				}

				BoxState = MONEY_STATE.ON_GROUND_SUSPEND;
			}
		}
		break;

		case MONEY_STATE.ON_GROUND_SUSPEND:
		{
			OnGroundSuspendTime -= Time.deltaTime;

			// time up
			if ( OnGroundSuspendTime <= 0.0f )
			{
				BoxState = MONEY_STATE.TO_UI;
			}
			else
			{
				PlayerManager playerManager = GameInfo.GetPlayerManager();
				Player player = playerManager.GetMe();
				PlayTeam playTeam = playerManager.FindPlayTeam(player.GetTeamId());

				// check the position (real world)
				Vector3 screenPositionOut;
				// Compares the head's out position with the box's left edge in world x. A box
				// centred at 105 with width 10 has its edge at 100, so it leaves once the head's x
				// is at least 100.
				if (playTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out screenPositionOut) != null)
				{
					// less than player
					if (gameObject.transform.position.x - BoxWidth * 0.5f <= screenPositionOut.x)
					{
						BoxState = MONEY_STATE.TO_UI;
					}
				}
			}

			// Runs in the same frame the state became TO_UI, whether by timeout or proximity, so
			// the conversion happens exactly once.
			if ( BoxState == MONEY_STATE.TO_UI ) // at once when state changed
			{
				// convert position to gui
				Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
				Vector3 guiPosition = CharacterTouchUi.WorldToGuiWorld(gameObject.transform.position);

				if (StageGameInfoUi.StaticGetComponent() == null)
				{
					// Leaves this frame with the state already TO_UI but without the GUI
					// conversion or a new TargetLocation.
					break;
				}

				Transform targetTransform = StageGameInfoUi.StaticGetComponent().transform.Find("FlyingDeathGold");
				Vector3 oldPosition = targetTransform.position;
				// Keeps the target's depth so the flight to the counter stays in the GUI plane.
				guiPosition.z = oldPosition.z;
				transform.position = guiPosition;

				// change layer and sorting layer
				LayerUtil.SetDescendantLayer(transform, "Gui3d");
				LayerUtil.SetDescendantSortingLayer(transform, "Gui");

				TargetLocation = oldPosition;

				GameSpriteMaterial.SetDescendantMaterial(transform, UiMaterial);
			}
		}
		break;

		// handle UI location
		case MONEY_STATE.TO_UI:
		{
			Vector3 positionToGo = TargetLocation - gameObject.transform.position;
			float distance = positionToGo.magnitude;
			// The speed is proportional to distance, then clamped. With 0.5 left, 0.5 × 800 = 400;
			// far away it caps at 1500, and near the end it never drops below 100. If this frame's
			// step would pass the target, the box snaps onto it instead.
			float desiredSpeed = Mathf.Clamp(distance * DistanceToSpeed, MinSpeed, MaxSpeed);

			// apply to go, and check
			if (distance <= desiredSpeed * Time.deltaTime)
			{
				// it's beyond destination, so just set and finish
				gameObject.transform.position = TargetLocation;
				StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
				if (stageGameInfoUi != null)
				{
					stageGameInfoUi.PlayDeathGoldAnimation();

					// Gold is credited only when the GUI component exists; the box is destroyed
					// either way.
					stageGameInfoUi.AddDeathGold(DestroyGold);
				}
				Destroy(gameObject);
			}
			else
			{
				Vector3 velocity = positionToGo.normalized * desiredSpeed;
				Vector3 newPosition = gameObject.transform.position + velocity*Time.deltaTime;
				gameObject.transform.position = newPosition;

				// apply scale into magnitude
				float desiredScale = Mathf.Clamp(distance * DistanceToScale, MinScale, 1.0f);
				// The scale stays 1 while distance × 800 ≥ 1, that is beyond 0.00125 units, and
				// only shrinks toward MinScale in the final approach.
				gameObject.transform.localScale = Vector3.one * desiredScale;
			}
		}
		break;
		}
	}

	// set destroy gold in Death Money
	public void SetDestroyGold(int destroyGold)
	{
		DestroyGold = destroyGold;
	}

	/// <summary>
	/// Counts as landed only below height 10 and not rising, so a box launched upward from low down
	/// is not caught until it starts falling.
	/// </summary>
	private bool IsDropDownOnGround()
	{
		// under the ground check
		if (transform.position.y < GroundDetermineHeight && ProjectileComponent.Velocity.y <= 0.0f)
		{
			return true;
		}
		return false;
	}
}
