/*
 * After every frame's updates, pins this object at (xPos, yPos, 0), overriding any movement made
 * earlier in the frame.
 */
using UnityEngine;

public class HelpText : MonoBehaviour
{
    private Transform t;
          
    public float xPos = 0.5f;    
    public float yPos = 0.5f;

    private void Start()
    {
        t = transform;        
    }  

    private void LateUpdate()
    {
        t.position = new Vector3(xPos, yPos, 0f);
    }
}
