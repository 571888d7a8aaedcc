/*
 * Moves SourceObject toward TargetObject through its CharacterController by Speed units on each
 * Shoot call. It saves the position before every move so that Redo can step back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StressTester : MonoBehaviour 
{
	public GameObject SourceObject;
	public GameObject TargetObject;
	public float Speed;

	private List< Vector3 > BackupPositions = new List< Vector3 >();

	public void Shoot()
	{
		if ( null == TargetObject  || null == SourceObject) {
			return;
		}

		CharacterController controller = SourceObject.GetComponent< CharacterController >();
		if ( null == controller ) {
			return;
		}

		// backup
		BackupPositions.Add( SourceObject.transform.position );
		// Keeps only the last 10 positions, so the 11th save drops the oldest one.
		if ( 10 < BackupPositions.Count ) {
			BackupPositions.RemoveAt( 0 );
		}

		Vector3 move = (TargetObject.transform.position - SourceObject.transform.position).normalized * Speed;
		controller.Move( move );
	}

	public void Redo()
	{
		if ( 0 != BackupPositions.Count ) {
			// Restores the most recent saved position and removes it. With an empty history, Redo
			// does nothing.
			SourceObject.transform.position = BackupPositions[ BackupPositions.Count - 1 ];
			BackupPositions.RemoveAt( BackupPositions.Count - 1 );
		}
	}
	   
}
