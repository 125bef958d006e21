/*
 * Scrolls the renderer's main texture horizontally over time, restarting from zero whenever the
 * timer passes OffsetLoop.
 */
using UnityEngine;

public class HighLightScript : MonoBehaviour
{
    public float Speed;
    public float OffsetLoop;
    private float Timer;
    private Renderer rend;
    // Use this for initialization
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    void FixedUpdate()
    {
        Timer += Time.deltaTime;
        if (Timer < OffsetLoop)
            HighLight();

        if (Timer > OffsetLoop)
        {
            Timer = 0;
        }
    }

    private void HighLight()
    {
        float x = Timer * Speed;
        // Reading rend.material creates a per-object material copy, so only this renderer scrolls.
        rend.material.SetTextureOffset("_MainTex", new Vector2(x, 0));
    }
}
