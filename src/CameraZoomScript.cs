/*
 * Drives a top-down board camera. Each frame a two-finger pinch changes the zoom of Camera.main,
 * and a one-finger drag pans this object's transform within fixed x and z bounds. Three public
 * methods start coroutines that glide toward the dice, toward one of four per-player positions, or
 * back to the board centre, holding height at 40. While a coroutine runs, focando is true;
 * focadoNoTabuleiro stays false until the return-to-board glide finishes.
 */
using UnityEngine;
using System.Collections;

public class CameraZoomScript : MonoBehaviour
{
    //================================================================================================================================
    //      Variables
    //================================================================================================================================

    #region Variables

    [HideInInspector]
    public bool focando;

    /// <summary>
    /// These are the dice the focus coroutine follows. Element 0 is always read, and element 1 is
    /// read only when two dice are requested.
    /// </summary>
    public Transform[] dados;

    public float perspectiveZoomSpeed = 0.25f;        // The rate of change of the field of view in perspective mode.
    public float orthoZoomSpeed = 0.25f;        // The rate of change of the orthographic size in orthographic mode.
    [HideInInspector]
    public bool focadoNoTabuleiro = true;

    /// <summary>
    /// Set once in Awake from Camera.main, so a camera tagged MainCamera must exist by then.
    /// </summary>
    private Camera cam;
    /// <summary>
    /// This is the height captured in Awake. Panning reuses it, so after a coroutine has set height
    /// 40, the first drag snaps the height back to this value.
    /// </summary>
    private float posY;
    #endregion Variables

    //================================================================================================================================
    //      Main Methods
    //================================================================================================================================

    #region Main Methods

    #region Setup

    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        cam = Camera.main;
        posY = transform.position.y;
    }

    #endregion Setup

    #region Update

    private void Update()
    {
        CameraZoomHandle();
    }

    #endregion Update

    #region CameraZoomHandle

    /// <summary>
    /// Pinch and pan are checked separately by touch count, so exactly two fingers zoom and exactly
    /// one finger pans. Three or more fingers do nothing.
    /// </summary>
    private void CameraZoomHandle()
    {
        // If there are two touches on the device...
        if (Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // If the camera is orthographic...
            if (cam.orthographic)
            {
                // ... change the orthographic size based on the change in distance between the touches.
                cam.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;

                // Make sure the orthographic size never drops below zero.
                cam.orthographicSize = Mathf.Max(cam.orthographicSize, 0.1f);

                // The 7 to 21 clamps below make the 0.1 floor above irrelevant. Example: fingers
                // moving from 100 px apart to 80 px give a diff of 20, and 20 × 0.25 adds 5 to the
                // size, zooming out. The focus glides shrink the size to 2 or 6, so the next pinch
                // snaps it back up to 7.
                if (cam.orthographicSize < 7)
                {
                    cam.orthographicSize = 7;
                }

                if (cam.orthographicSize > 21)
                {
                    cam.orthographicSize = 21;
                }
            }
            else
            {
                // Otherwise change the field of view based on the change in distance between the touches.
                cam.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;

                // Clamp the field of view to make sure it's between 0 and 180.
                cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, 0.1f, 179.9f);
            }
        }


        // Only the Moved phase pans. The screen delta is scaled by 0.25 and subtracted, so a 40 px
        // drag to the right shifts x by −10. Position is then clamped to ±12 on x and ±15 on z.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Moved)
            {
                // Pan the camera based on the movement of the touch
                float posX = transform.position.x - touch.deltaPosition.x * 0.25f;
                float posZ = transform.position.z - touch.deltaPosition.y * 0.25f;

                if (posX > 12f)
                {
                    posX = 12f;
                }
             if (posX < -12f)
                {
                    posX = -12f;
                }
             if (posZ > 15f)
                {
                    posZ = 15f;
                }
             if (posZ < -15f)
                {
                    posZ = -15f;
                }

             // Y is reset to posY here instead of keeping the current height.
             transform.position = new Vector3(posX, posY, posZ);
            }
        }
    }

    #endregion CameraZoomHandle

    #region DesativarFocoNoTabuleiro

    /// <summary>
    /// Each public entry point starts a new coroutine without stopping any that is already running,
    /// so back-to-back calls run their glides together.
    /// </summary>
    public void FocarNosDados(bool doisDados)
    {
        StartCoroutine(FocarNosDadosCoRoutine(doisDados));
    }

    public void FocarNoPaiol(int playerTurn)
    {
        StartCoroutine(FocarNoPaiolCoRoutine(playerTurn));
    }

    public void FocarNoTabuleiro()
    {
        StartCoroutine(VoltarAoFocoDoTabuleiroCoRoutine());
    }

    /// <summary>
    /// Every 0.02 s, the size eases toward 2 and x/z ease toward the first die, both with factor
    /// deltaTime × 15. At 60 fps that factor is about 0.25, so a size of 21 becomes 21 + (2 − 21) ×
    /// 0.25 = 16.25 on the first step.
    /// </summary>
    private IEnumerator FocarNosDadosCoRoutine(bool doisDados)
    {
        focando = true;
        focadoNoTabuleiro = false;

        // The die's position is re-read on every pass, so the glide follows a die that is still
        // moving. The loop ends only once the size is at most 2.1 and the camera is within 0.2 of
        // the die.
        while ((cam.orthographicSize > 2.1f) || (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(dados[0].position.x, dados[0].position.z)) > 0.2f))
        {
            yield return new WaitForSeconds(0.02f);
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, 2f, Time.deltaTime*15f);
            transform.position = new Vector3(Mathf.Lerp(transform.position.x, dados[0].position.x, Time.deltaTime * 15f), 40f, Mathf.Lerp(transform.position.z, dados[0].position.z, Time.deltaTime * 15f));
        }

        // The camera holds on the first die for one second. With two dice it then pans to the
        // second die at the same zoom, and it waits one more second before clearing focando.
        yield return new WaitForSeconds(1f);

        if (doisDados)
        {
            while ((Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(dados[1].position.x, dados[1].position.z)) > 0.2f))
            {
                yield return new WaitForSeconds(0.02f);
                transform.position = new Vector3(Mathf.Lerp(transform.position.x, dados[1].position.x, Time.deltaTime * 15f), 40f, Mathf.Lerp(transform.position.z, dados[1].position.z, Time.deltaTime * 15f));
            }
        }

        yield return new WaitForSeconds(1f);
        focando = false;
    }

    /// <summary>
    /// Each of the turns 0 to 3 maps to a fixed board point, with z stored in the Vector2's y. Any
    /// other turn leaves the point at zero, the board centre. The glide then zooms to a size of 6.
    /// </summary>
    private IEnumerator FocarNoPaiolCoRoutine(int playerTurn)
    {
        focando = true;
        focadoNoTabuleiro = false;

        Vector2 paiolPos = Vector2.zero;

        switch (playerTurn)
        {
            case 0:
                paiolPos = new Vector2(7.12f, -17.29f);
                break;
            case 1:
                paiolPos = new Vector2(7.12f, 17.11f);
                break;
            case 2:
                paiolPos = new Vector2(-27.57f, 17.11f);
                break;
            case 3:
                paiolPos = new Vector2(-27.57f, -17.29f);
                break;
        }

        // Lerp only approaches its target, so the loop stops at thresholds instead: a size of 6.1
        // or less and a distance of 0.2 or less.
        while ((cam.orthographicSize > 6.1f) || (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(paiolPos.x, paiolPos.y)) > 0.2f))
        {
            yield return new WaitForSeconds(0.02f);
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, 6f, Time.deltaTime * 15f);
            transform.position = new Vector3(Mathf.Lerp(transform.position.x, paiolPos.x, Time.deltaTime * 15f), 40f, Mathf.Lerp(transform.position.z, paiolPos.y, Time.deltaTime * 15f));
        }

        focando = false;
    }

    /// <summary>
    /// This glide eases toward size 21 and the origin, using a tighter 0.005 distance tolerance. It
    /// is the only place that sets focadoNoTabuleiro back to true.
    /// </summary>
    private IEnumerator VoltarAoFocoDoTabuleiroCoRoutine()
    {
        focando = true;
        focadoNoTabuleiro = false;

        while ((cam.orthographicSize < 20.9f) || (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(0f, 0f)) > 0.005f))
        {
            yield return new WaitForSeconds(0.02f);
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, 21f, Time.deltaTime*15f);
            transform.position = new Vector3(Mathf.Lerp(transform.position.x, 0f, Time.deltaTime * 15f), 40f, Mathf.Lerp(transform.position.z, 0f, Time.deltaTime * 15f));
        }

        focando = false;
        focadoNoTabuleiro = true;
    }

    #endregion DesativarFocoNoTabuleiro

    #endregion Main Methods
}
