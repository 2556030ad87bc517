using UnityEngine;

/// Holds common behaviour shared between PeggleCannonController and IceCannonController. For example, rotating the
/// turret towards the finger and shooting the cannon.
public abstract class CannonController
{
	/// Tracks the last valid position the finger has been at, since the finger may have been off-screen most recently.
	public Vector3 lastPosition;
	protected PeggleCannon cannon;
	
	private bool cannonIsFrozen;
	
	protected CannonController(PeggleCannon cannon)
	{
		this.cannon = cannon;
	}

	public void RotateCannon(Vector3 aimPosition)
	{
		if(cannonIsFrozen) return;
		
		var targetRotation = CalculateRotationTarget(aimPosition);
		
		// Slerps at 10 × deltaTime per frame, then snaps once within 0.2 degrees so that the
		// rotation can exactly equal the target.
		cannon.rotatePosition.rotation = Quaternion.Angle(cannon.rotatePosition.rotation,targetRotation) > 0.2f
				? Quaternion.Slerp(cannon.rotatePosition.rotation, targetRotation, 10 * Time.deltaTime)
				: targetRotation;
	}
	
	public void AimCannonAt(Vector3 aimPosition)
	{
		// This snaps at once and ignores the frozen flag.
		cannon.rotatePosition.rotation = CalculateRotationTarget(aimPosition);
	}

	public abstract void Update();

	/// Construct a rotation target such that if the cannon's turret was rotated to that state, its shots would go towards
	/// the given finger position.
	private Quaternion CalculateRotationTarget(Vector3 aimPosition)
	{
		var relativePos = aimPosition - cannon.rotatePosition.position;
		relativePos.z = 0;
		// With z flattened and y clamped to at most 0, an aim point above the pivot is treated as
		// level, so the turret never points upward.
		relativePos.y = Mathf.Min(0, relativePos.y);
		
		return Quaternion.LookRotation(relativePos, cannon.rotatePosition.transform.up);
	}

	/// The cannon's turret changes rotation slowly, rather than suddenly facing the new target. Therefore, we need to check if it actually
	/// arrived at its target since the last time the target changed.
	public bool IsAtTarget()
	{
		// This only becomes true after RotateCannon's snap, and it compares against lastPosition,
		// not the last aim passed in.
		return CalculateRotationTarget(lastPosition) == cannon.rotatePosition.rotation;
	}

	/// Tell the cannon to start or stop monitoring input. If you freeze the cannon, it will unfreeze when a new ball needs to be equipped.
	public void FreezeCannon(bool state)
	{
		// Freezing only blocks RotateCannon; AimCannonAt still turns the turret.
		cannonIsFrozen = state;
	}
}
