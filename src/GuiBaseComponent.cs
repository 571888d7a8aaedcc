/*
 * Finds and replaces objects in a fixed child layout: a state child, or this object itself when
 * the state name is empty, holds "Front" and "Back" layer children, and a layer may hold one child
 * named "LayerChild". FindLayedObject resolves the state and then the layer. SetLayerChild and
 * RemoveLayerChild both go through it and destroy any existing LayerChild, and SetLayerChild then
 * reparents the new object under the layer.
 */
using UnityEngine;

public class GuiBaseComponent : MonoBehaviour 
{
	static public string FrontObjectName = "Front";
	static public string BackObjectName = "Back";
	static public string LayerChildObjectName = "LayerChild";

	public string UserExtendId;

	void Start () 
	{
	}
	
	void Update () 
	{
	}

	public GameObject FindFrontLayerObject( string stateName )
	{
		return FindLayedObject( stateName, FrontObjectName );
	}

	public GameObject FindBackLayerObject( string stateName )
	{
		return FindLayedObject( stateName, BackObjectName );
	}

	private GameObject FindLayedObject( string stateName, string layerName )
	{
		Transform stateTransform = null;
		// An empty state name means the layers sit directly under this object.
		if( stateName != string.Empty )
		{
			stateTransform = this.gameObject.transform.Find( stateName );
		}
		else
		{
			stateTransform = this.gameObject.transform;
		}
		
		if( stateTransform != null )
		{
			// Each Find checks direct children only, so a layer nested deeper below the state is
			// not found.
			Transform layerTransform = stateTransform.Find( layerName );
			if( layerTransform != null )
			{
				return layerTransform.gameObject;
			}
		}
		
		return null;
	}
	
	private GameObject FindLayedChildObject( string stateName, string layerName, string childName )
	{
		GameObject layerObject = FindLayedObject( stateName, layerName );
		
		if( layerObject == null )
		{
			return null;
		}
		
		Transform layerTransform = layerObject.transform.Find( childName );
		
		if( layerTransform == null )
		{
			return null;
		}

		return layerTransform.gameObject;
	}

	public void SetLayerChild( string stateName, string layerName, GameObject layerChildObject )
	{
		GameObject layerObject = FindLayedObject( stateName, layerName );
		
		if( layerObject == null )
		{
			return;
		}
		
		GameObject oldLayerChildObject = FindLayedChildObject(stateName, layerName, LayerChildObjectName );
		if( oldLayerChildObject != null )
		{
			// Destroy is deferred to the end of the frame, so detaching first keeps a Find for
			// "LayerChild" in the same frame from returning the dying object.
			oldLayerChildObject.transform.parent = null;
			GameObject.Destroy( oldLayerChildObject );
		}
		
		if( layerChildObject != null )
		{
			// The saved world position becomes the local position, so an object at world (2,0,0)
			// ends at local (2,0,0) under the layer; local scale is restored because reparenting
			// keeps the world scale instead.
			Vector3 savePosition   = layerChildObject.transform.position;
			Vector3 saveLocalScale = layerChildObject.transform.localScale;
			layerChildObject.transform.parent = layerObject.transform;
			layerChildObject.transform.localPosition = savePosition;
			layerChildObject.transform.localScale    = saveLocalScale;
			// The fixed name lets the next SetLayerChild or RemoveLayerChild find and replace this
			// object.
			layerChildObject.name = LayerChildObjectName;
		}
	}
	
	public void RemoveLayerChild( string stateName, string layerName )
	{
		GameObject layerObject = FindLayedObject( stateName, layerName );
		
		if( layerObject == null )
		{
			return;
		}
		
		GameObject oldLayerChildObject = FindLayedChildObject(stateName, layerName, LayerChildObjectName );
		if( oldLayerChildObject != null )
		{
			oldLayerChildObject.transform.parent = null;
			GameObject.Destroy( oldLayerChildObject );
		}
	}
}
