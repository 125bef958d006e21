/*
 * After all movement each frame, sets the GUIText's pixel offset to the referenced object's screen
 * position. It does nothing when no GUIText is assigned.
 */
using UnityEngine;

public class TresDtoGUITextPosDynamic : MonoBehaviour {
 
  public Transform gameObjectReference;
  [SerializeField]
  private Camera _mainCamera;
  [SerializeField]
  private GUIText _guiText;
 
  void LateUpdate(){
    if(!_guiText) return;
 
	Vector3 position = _mainCamera.WorldToScreenPoint (gameObjectReference.position);
    _guiText.pixelOffset = new Vector2(position.x,position.y);
  }
}
