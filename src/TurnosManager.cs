/*
 * Runs a four-seat board race where seats 0 and 2 win together against seats 1 and 3, with seat 0
 * playing by touch and the other seats by CPU choices. Each frame Update handles the first touch.
 * A gate then stays shut while stones animate, dice roll, messages fade, the camera glides or seat
 * 0 must pick a move; once it opens, CanProcedAction steps turnPart through -1, 0, 1 and 2. Rolls
 * fill casasAAndar with the steps left to spend, and MoverPedra and CPUMoverPedra use them up.
 * Positions index caminhoPlayers, one 125-cell path per seat, and the match is saved through
 * EncryptedPlayerPrefs and restored in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects a DadosManager on the same GameObject and inspector arrays sized for four seats (player,
/// spriteRendererPaiois, paiolDestaques), each PlayerScript holding four stones and two groups,
/// which every loop below assumes.
/// </summary>
public class TurnosManager : MonoBehaviour
{
    private Ray touchRay;
    private RaycastHit hit;
    private bool menuRayBool;
    private GameObject lastButton;
    /// <summary>
    /// The layer-8 collider under the finger during the current touch. When the finger moves to
    /// another collider or lifts, this object's Animation, if it has one, replays its default clip
    /// and the field is reset or replaced.
    /// </summary>
    private Transform transformTouching;

    public Camera mainCamCam;
    public Text[] textosPlayers; //0 para o player, 1 para o sentido horário, 2 para o parceiro e 3 para o sentido contra horário

    /// <summary>
    /// Four sprites per colour, in blocks starting at 0, 4, 8 and 12: the block's first sprite is
    /// the single stone and the next three go to the group sprite slots.
    /// </summary>
    public Sprite[] spritesPedras;
    public Sprite[] spritesPaiois;

    /// <summary>
    /// Indexed by seat; spriteRendererPedras holds sixteen renderers, four per seat, at seat * 4 +
    /// stone.
    /// </summary>
    public SpriteRenderer[] spriteRendererPaiois;
    public SpriteRenderer[] spriteRendererPedras;

    /// <summary>
    /// Only colliders on layer 8 are hit by the touch raycast, so buttons, stones, cell highlights
    /// and the background collider must sit on that layer to respond at all.
    /// </summary>
    private int layerMask = 1 << 8;

    /// <summary>
    /// Static, so other scripts can read the paths without a reference.
    /// caminhoPlayers[seat][relative cell] is a board cell Transform; Start fills all four lists
    /// with 125 cells, so valid relative cells run from 0 to 124.
    /// </summary>
    [HideInInspector]
    public static List<Transform>[] caminhoPlayers;
    public Text console;
    public Outline consoleOutline;
    /// <summary>
    /// Indexed by seat 0 to 3; each entry exposes four single stones (pedras) and two groups
    /// (pedrasJuntas), and the loops below rely on those fixed counts.
    /// </summary>
    public PlayerScript[] player;
    public Animation helpAnim;
    /// <summary>
    /// Receives Textos.movaUmaPedra when seat 0 is asked to move.
    /// </summary>
    public GUIText helpText;

    public GUIText endGameWindowText;

    public GUIText valorDado1Text;
    public GUIText valorDado2Text;
    public CameraZoomScript camScript;
    public Material velocidadeButtonMat;
    public Material soundButtonMat;

    /// <summary>
    /// The two shown die faces; MostrarValorDado swaps their mainTexture.
    /// </summary>
    public Material dado1ValorMat;
    public Material dado2ValorMat;

    public Texture[] velocidadeButtonTexs;
    public Texture[] soundButtonTexs;

    /// <summary>
    /// Indices 0 to 5 go with die values 1 to 6; index 6 is shown for value 0 and index 7 for value
    /// -1.
    /// </summary>
    public Texture[] numsTexs;

    //Estes campos referem-se ao turno atual
    private int turnPart; //-1 para "terminando turno", 0 para especiais (da vez), 1, para lançando dados, 2 para mexendo as pedras
    private int playerTurn; //0 é seu, 1 sentido horário, 2 parceiro e 3 sentido contra horário


    /// <summary>
    /// Each of these flags shuts the VerifyIfCanProceed gate while true; helpAberto holds for the
    /// help panel's timed display.
    /// </summary>
    private bool helpAberto = false;
    /// <summary>
    /// Set in ChecaRetornoDados from the moment the dice are thrown until their values have been
    /// read.
    /// </summary>
    private bool dadosRolando = false;
    /// <summary>
    /// Set by the message coroutines and by EsperarUmTempo, which uses it only to pause a CPU seat.
    /// </summary>
    private bool mostrandoMensagemDeConsole = false;
    private bool mostrandoBotaoHelp = false;
    private bool verificandoMovimentos = false;
    /// <summary>
    /// True from seat 0's move prompt until MoverPedra; it is also the condition for stone and
    /// Destaque taps to count in Update.
    /// </summary>
    private bool esperandoAcaoJogador = false;
    /// <summary>
    /// True while SairComPedra runs, so VerificaAcaoComResultadoDosDados leaves the camera's return
    /// to the board to that coroutine.
    /// </summary>
    private bool saindoComPedra = false;
    /// <summary>
    /// True only while MostrarMensagemConsole fades a message in; the Escape handler and NaoButton
    /// use it to hide and then reshow the console around the exit window.
    /// </summary>
    private bool boolCanvasOpened = false;

    /// <summary>
    /// Highlight objects (child 0 of a path cell, named Destaque) turned on for the selected stone;
    /// they are switched off and the list cleared before new targets show and after a move.
    /// </summary>
    private List<GameObject> casasDestaques = new List<GameObject>();
    /// <summary>
    /// Stones and groups given Destacar for seat 0; MoverPedra sends each one TirarDestaque and
    /// empties the list.
    /// </summary>
    private List<GameObject> pedrasDestacadas = new List<GameObject>();

    /// <summary>
    /// The stone or group seat 0 last tapped; tapping it again clears the selection and its target
    /// highlights.
    /// </summary>
    public GameObject pedraSelecionada;

    public GameObject exitWindow;
    public GameObject endGameWindow;
    /// <summary>
    /// Hidden by ShowEndWindow, so SimButton saves only while a match is still running.
    /// </summary>
    public GameObject voltarButton;

    /// <summary>
    /// Result of VerifyIfCanProceed, recomputed every frame; it also guards the background tap that
    /// rolls the dice.
    /// </summary>
    private bool canProceed = true;

    /// <summary>
    /// 1, 2 or 3, kept equal to Time.timeScale by MudarVelocidade.
    /// </summary>
    private int velocidade = 1;

    public GameObject fireWorksBlackBackground;
    public GameObject fireworksPrefab;

    /// <summary>
    /// One highlight per seat; DestacaPaiol shows only the one for the seat on turn.
    /// </summary>
    public GameObject[] paiolDestaques;
    public Renderer mesaRenderer;
    /// <summary>
    /// Indexed by PersistenceScript.mesaNum.
    /// </summary>
    public Material[] mesasMateriais;

    /// <summary>
    /// Throws the dice and reports their values; taken from the same GameObject in Awake.
    /// </summary>
    private DadosManager dm;

    /// <summary>
    /// Steps still to spend from the current roll, one entry per die, where 0 means spent or not
    /// thrown. A move of one die zeroes that entry, a move of their sum zeroes both, and the move
    /// phase ends the turn once both are zero.
    /// </summary>
    private int[] casasAAndar = new int[2];
    /// <summary>
    /// Raw values of the last roll; entry 1 is 0 when only one die was thrown.
    /// </summary>
    private int[] valoresCache;

    /// <summary>
    /// Shared by all seats. While false, a single 6 frees two stones and a double 6 or double 1
    /// frees three; the flag is set after either, and SaveCurrentGame writes nothing before it.
    /// </summary>
    private bool houvePrimeiraSaida = false;

    /// <summary>
    /// Awake runs before Start, so dm and valoresCache exist before the load or any roll reads
    /// them.
    /// </summary>
    private void Awake()
    {
        dm = GetComponent<DadosManager>();
        valoresCache = new int[2];
    }

    // Use this for initialization
    void Start()
    {
        // Order matters: colours and table are applied first, the four paths are built next, and
        // only then is a saved match loaded, so anything the load does with caminhoPlayers finds
        // the paths filled.
        OrganizaTabuleiro();
        // The static array is replaced on every Start, so a reloaded scene builds fresh lists
        // instead of adding cells to the previous scene's paths.
        caminhoPlayers = new List<Transform>[4];
        for(int i = 0; i < 4; i++)
        {
            caminhoPlayers[i] = new List<Transform>();
        }
        DefinirCaminho();
        TryToLoadGame();
    }

    IEnumerator Test()
    {
        yield return null;
        yield return null;
        yield return null;
        houvePrimeiraSaida = true;
        for (int i = 1; i < 2; i++)
        {
            int n = 123;
            if(n == -2)
            {
                continue;
            }
            player[0].pedrasJuntas[i].gameObject.SetActive(true);
            player[0].pedrasJuntas[i].jaMoveuNesteTurno = false;
            for (int j = 1; j < 5; j++)
            {
                string p = "Pedra" + j.ToString() + "P1";
                if (p == "null")
                {
                    continue;
                }
                GameObject pedra = GameObject.Find(p);
                pedra.GetComponent<PedraScript>().casaRelativa = n;
                player[0].pedrasJuntas[i].AdicionarPedraNoLoad(pedra);
            }
            player[0].pedrasJuntas[i].casaRelativa = n;
            player[0].pedrasJuntas[i].casaRelativaObjetivo = n;
            player[0].pedrasJuntas[i].MudarPosicaoInstantaneamente();
        }
    }

    /// <summary>
    /// Touch handling runs first and may roll, select or move; the gate check and the turn step
    /// then run in the same frame on the updated flags.
    /// </summary>
    void Update()
    {
        // The device's back key opens the exit window that NaoButton closes.
        if (Input.GetKeyDown(KeyCode.Escape) && !exitWindow.activeSelf && !endGameWindow.activeSelf)
        {
            exitWindow.SetActive(true);
            // Hidden only while a message fades in: the case where NaoButton shows it again.
            if (boolCanvasOpened)
            {
                console.gameObject.SetActive(false);
            }
            GameObject.Find("BlackFade").GetComponent<Animation>().Play("EscurecerTela");
        }

        // Only the first touch is read, and every action below fires on TouchPhase.Ended, when the
        // finger lifts over the collider.
        if (Input.touchCount > 0)
        {
            touchRay = mainCamCam.ScreenPointToRay(Input.GetTouch(0).position);

            // Casts up to 2500 units against layer 8 only.
            if (Physics.Raycast(touchRay.origin, touchRay.direction, out hit, 2500, layerMask))
            {
                // With no dialog open the board and side buttons respond; with the exit or
                // end-game window open only the dialog buttons in the else branch do.
                if (!exitWindow.activeSelf && !endGameWindow.activeSelf)
                {
                    switch (hit.transform.name)
                    {
                        // Lifting the finger on the background collider is how seat 0 rolls the
                        // dice.
                        case "bgCollider":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                            }

                            // Needs both the lift and an open gate; TurnPartActionBG then adds its
                            // own seat and phase checks.
                            if (Input.GetTouch(0).phase == TouchPhase.Ended && canProceed)
                            {
                                //Code para lançar os dados
                                TurnPartActionBG();
                            }
                            break;
                        case "HelpButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                // The help panel stays for five seconds of scaled time.
                                StartCoroutine(MostrarHelp(5f));
                            }
                            break;
                        case "VelocidadeButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                MudarVelocidade();
                            }
                            break;
                        case "SoundButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                MudarSom();
                            }
                            break;
                        // Anything else under the finger: a seat-0 stone or group, a cell
                        // highlight, or the back button.
                        default:
                            if (esperandoAcaoJogador)
                            {
                                // Stone taps count only while seat 0 is asked to move; the break
                                // skips the Destaque and VoltarButton checks for this hit.
                                if (hit.transform.tag == "PedraP1" || hit.transform.tag == "PedraP1Junta")
                                {
                                    if (hit.transform != transformTouching)
                                    {
                                        ChangeTransformTouching(hit.transform);
                                    }

                                    if (Input.GetTouch(0).phase == TouchPhase.Ended)
                                    {
                                        // A tap on a different stone selects it and shows its
                                        // targets; a tap on the selected one deselects it and
                                        // hides them.
                                        if (pedraSelecionada == null || pedraSelecionada != hit.collider.gameObject)
                                        {
                                            pedraSelecionada = hit.collider.gameObject;
                                            MostrarCasasEmQueAPedraSelecionadaPodeSeMover();
                                        }
                                        else
                                        {
                                            pedraSelecionada = null;
                                            EsconderCasasEmQueAPedraSelecionadaPodeSeMover();
                                        }
                                    }

                                    break;
                                }
                            }

                            // Destaque objects are the highlights lit by
                            // MostrarCasasEmQueAPedraSelecionadaPodeSeMover; MoverPedra reads the
                            // target cell from the highlight's parent.
                            if (esperandoAcaoJogador && hit.transform.name == "Destaque")
                            {
                                if (hit.transform != transformTouching)
                                {
                                    ChangeTransformTouching(hit.transform);
                                }

                                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                                {
                                    MoverPedra(hit.transform);
                                }
                            }
                            else if(hit.transform.name == "VoltarButton")
                            {
                                if (hit.transform != transformTouching)
                                {
                                    ChangeTransformTouching(hit.transform);
                                }

                                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                                {
                                    SaveCurrentGame();
                                    // Speed may be 2 or 3 at this point; resetting it means the
                                    // next scene starts at normal speed.
                                    Time.timeScale = 1;
                                    SceneManager.LoadScene("menu");
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Exit window or end-game window open: only their buttons respond here.
                    switch (hit.transform.name)
                    {
                        case "SimButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                // Leaves as VoltarButton does: the match is saved while it runs
                                // (VoltarButton is hidden once it ends) and the speed goes back to 1.
                                if (voltarButton.activeSelf)
                                {
                                    SaveCurrentGame();
                                }
                                Time.timeScale = 1;
                                SceneManager.LoadScene("menu");
                            }
                            break;
                        case "NaoButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                // Closes the exit window, brightens the screen again, and reshows
                                // the console if a message was fading in when the window opened.
                                exitWindow.SetActive(false);

                                GameObject.Find("BlackFade").GetComponent<Animation>().Play("ClarearTela");

                                if (boolCanvasOpened)
                                {
                                    console.gameObject.SetActive(true);
                                }
                            }
                            break;
                        case "NovoJogoButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                ReiniciarJogo();
                            }
                            break;
                        case "MenuButton":
                            if (hit.transform != transformTouching)
                            {
                                ChangeTransformTouching(hit.transform);
                                transformTouching.GetComponent<Animation>().Play("ButtonTouched");
                            }

                            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                            {
                                // The return to the menu is left to the LoadMainMenu animation on
                                // BlackFade.
                                GameObject.Find("BlackFade").GetComponent<Animation>().Play("LoadMainMenu");
                            }
                            break;
                    }
                }
            }
            else
            {
                // The finger is off every layer-8 collider: release the last touched object.
                if (transformTouching != null)
                {
                    if (transformTouching.GetComponent<Animation>() != null)
                    {
                        transformTouching.GetComponent<Animation>().Play();
                    }
                    transformTouching = null;
                }
            }
        }
        else
        {
            // No touch at all: the same release as above.
            if (transformTouching != null)
            {
                if (transformTouching.GetComponent<Animation>() != null)
                {
                    transformTouching.GetComponent<Animation>().Play();
                }
                transformTouching = null;
            }
        }

        // canProceed is rederived every frame from the flags, and the turn logic runs only when
        // none of them is set.
        VerifyIfCanProceed();

        if (!canProceed)
        {
            return;
        }
        CanProcedAction();
    }

    /// <summary>
    /// Releases the previous object by replaying its default clip, then records the new one;
    /// callers play ButtonTouched on buttons after this call.
    /// </summary>
    void ChangeTransformTouching(Transform t)
    {
        if (transformTouching != null)
        {
            if (transformTouching.GetComponent<Animation>() != null)
            {
                transformTouching.GetComponent<Animation>().Play();
            }
        }

        transformTouching = t;
    }

    /// <summary>
    /// Cycles 1, 2, 3 and back to 1. Time.timeScale scales deltaTime and WaitForSeconds, so fades,
    /// pauses and CPU waits all speed up; leaving the scene or ending the match sets it back to 1.
    /// </summary>
    private void MudarVelocidade()
    {
        switch (velocidade)
        {
            case 1:
                Time.timeScale = 2;
                velocidade = 2;
                velocidadeButtonMat.mainTexture = velocidadeButtonTexs[1];
                break;
            case 2:
                Time.timeScale = 3;
                velocidade = 3;
                velocidadeButtonMat.mainTexture = velocidadeButtonTexs[2];
                break;
            default:
                Time.timeScale = 1;
                velocidade = 1;
                velocidadeButtonMat.mainTexture = velocidadeButtonTexs[0];
                break;
        }
    }

    /// <summary>
    /// Die 1 sets the first face and any other number the second. Values 1 to 6 show their face and
    /// 0 and -1 their own textures; any other value leaves the face unchanged.
    /// </summary>
    private void MostrarValorDado(int dado, int valor)
    {
        switch (dado)
        {
            case 1:
                if (valor > 0)
                {
                    // Example: valor 4 shows numsTexs[3].
                    dado1ValorMat.mainTexture = numsTexs[valor-1];
                }
                else
                {
                    if(valor == 0)
                    {
                        dado1ValorMat.mainTexture = numsTexs[6];
                    }
                    else
                    {
                        if(valor == -1)
                        {
                            dado1ValorMat.mainTexture = numsTexs[7];
                        }
                    }
                }
                break;
            default:
                if (valor > 0)
                {
                    dado2ValorMat.mainTexture = numsTexs[valor-1];
                }
                else
                {
                    if (valor == 0)
                    {
                        dado2ValorMat.mainTexture = numsTexs[6];
                    }
                    else
                    {
                        if (valor == -1)
                        {
                            dado2ValorMat.mainTexture = numsTexs[7];
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Flips the static SoundManager.soundOn and keeps the button texture in step: texture 0 when
    /// sound is on, texture 1 when it is off.
    /// </summary>
    private void MudarSom()
    {
        if (SoundManager.soundOn)
        {
            SoundManager.soundOn = false;
            soundButtonMat.mainTexture = soundButtonTexs[1];
        }
        else
        {
            SoundManager.soundOn = true;
            soundButtonMat.mainTexture = soundButtonTexs[0];
        }
    }

    /// <summary>
    /// Switches every highlight off, then turns on the one for pNum, which must be 0 to 3.
    /// </summary>
    private void DestacaPaiol(int pNum)
    {
        for(int i = 0; i < paiolDestaques.Length; i++)
        {
            paiolDestaques[i].SetActive(false);
        }

        paiolDestaques[pNum].SetActive(true);
    }

    /// <summary>
    /// Builds each seat's path from the children of the Grid object in sibling order, 125 cells per
    /// seat. Seat 0 takes children 0 to 69 (70 cells), 72 to 125 (54 cells) and child 148, so its
    /// relative cell 124 is child 148.
    /// </summary>
    private void DefinirCaminho()
    {
        //Aqui começa o caminho do player
        GameObject grid = GameObject.Find("Grid");
        // Copies the children once, so the index ranges below address the Grid's sibling order;
        // the Grid needs at least 152 children.
        Transform[] children = new Transform[grid.transform.childCount];

        for (int i = 0; i < children.Length; i++)
        {
            children[i] = grid.transform.GetChild(i);
        }

        for (int i = 0; i <= 69; i++)
        {
            caminhoPlayers[0].Add(children[i]);
        }

        for (int i = 72; i <= 125; i++)
        {
            caminhoPlayers[0].Add(children[i]);
        }

        // Child 148 is seat 0's relative cell 124, the cell VerificaSeJogadorVenceu looks for.
        caminhoPlayers[0].Add(children[148]);

        //Aqui termina o caminho do player

        for (int i = 18; i <= 71; i++)
        {
            caminhoPlayers[1].Add(children[i]);
        }

        // Seat 1 starts at child 18, runs to 71, wraps to 0 and stops at 15, giving 70 cells. Then
        // 127, 85 to 119, 129, 73 to 83 and 136 to 141 bring it to 124 cells, and 149 becomes
        // relative cell 124.
        for (int i = 0; i <= 15; i++)
        {
            caminhoPlayers[1].Add(children[i]);
        }

        caminhoPlayers[1].Add(children[127]);

        for (int i = 85; i <= 119; i++)
        {
            caminhoPlayers[1].Add(children[i]);
        }

        caminhoPlayers[1].Add(children[129]);

        for (int i = 73; i <= 83; i++)
        {
            caminhoPlayers[1].Add(children[i]);
        }

        for (int i = 136; i <= 141; i++)
        {
            caminhoPlayers[1].Add(children[i]);
        }

        caminhoPlayers[1].Add(children[149]);

        // Seat 2 starts at child 36: 36 to 71 and 0 to 33 give 70 cells. Then 128, 97 to 119, 129,
        // 73 to 95 and 130 to 135 bring it to 124, and 150 becomes relative cell 124.
        for (int i = 36; i <= 71; i++)
        {
            caminhoPlayers[2].Add(children[i]);
        }

        for (int i = 0; i <= 33; i++)
        {
            caminhoPlayers[2].Add(children[i]);
        }

        caminhoPlayers[2].Add(children[128]);

        for (int i = 97; i <= 119; i++)
        {
            caminhoPlayers[2].Add(children[i]);
        }

        caminhoPlayers[2].Add(children[129]);

        for (int i = 73; i <= 95; i++)
        {
            caminhoPlayers[2].Add(children[i]);
        }

        for (int i = 130; i <= 135; i++)
        {
            caminhoPlayers[2].Add(children[i]);
        }

        caminhoPlayers[2].Add(children[150]);

        // Seat 3 starts at child 54: 54 to 71 and 0 to 51 give 70 cells. Then 126, 109 to 119,
        // 129, 73 to 107 and 142 to 147 bring it to 124, and 151 becomes relative cell 124.
        for (int i = 54; i <= 71; i++)
        {
            caminhoPlayers[3].Add(children[i]);
        }

        for (int i = 0; i <= 51; i++)
        {
            caminhoPlayers[3].Add(children[i]);
        }

        caminhoPlayers[3].Add(children[126]);

        for (int i = 109; i <= 119; i++)
        {
            caminhoPlayers[3].Add(children[i]);
        }

        caminhoPlayers[3].Add(children[129]);

        for (int i = 73; i <= 107; i++)
        {
            caminhoPlayers[3].Add(children[i]);
        }

        for (int i = 142; i <= 147; i++)
        {
            caminhoPlayers[3].Add(children[i]);
        }

        caminhoPlayers[3].Add(children[151]);
    }

    /// <summary>
    /// Applies the chosen table material. For each seat, the colour from
    /// PersistenceScript.coresOrdenadas picks a sprite block and a paiol sprite, fills both groups'
    /// three sprite slots and the seat's four stone renderers, and tags each stone's PedraScript
    /// with its seat.
    /// </summary>
    private void OrganizaTabuleiro()
    {
        mesaRenderer.material = mesasMateriais[PersistenceScript.mesaNum];

        for (int i = 0; i < 4; i++)
        {
            int indexSprite;
            int indexPaiol;

            // Example: "verde" gives block 4, so single stones use sprite 4, the group slots get
            // sprites 5, 6 and 7, and the paiol gets sprite 1. Any unlisted string falls through
            // to block 12 and paiol 3.
            switch (PersistenceScript.coresOrdenadas[i])
            {
                case ("preto"):
                    indexSprite = 0;
                    indexPaiol = 0;
                    break;

                case ("verde"):
                    indexSprite = 4;
                    indexPaiol = 1;
                    break;

                case ("azul"):
                    indexSprite = 8;
                    indexPaiol = 2;
                    break;

                default:
                    indexSprite = 12;
                    indexPaiol = 3;
                    break;
            }

            for (int k = 0; k < 2; k++)
            {
                for (int n = 1; n <= 3; n++)
                {
                    // Slot n-1 takes sprite base + n, so slot 0 gets the sprite right after the
                    // single-stone one.
                    player[i].pedrasJuntas[k].spritePedrasJuntas[n-1] = spritesPedras[indexSprite + n];
                }
            }

            spriteRendererPaiois[i].sprite = spritesPaiois[indexPaiol];

            for(int j = 0; j < 4; j++)
            {
                // Example: seat 2, stone 1 uses renderer 9.
                spriteRendererPedras[(i * 4) + j].sprite = spritesPedras[indexSprite];
                spriteRendererPedras[(i * 4) + j].GetComponent<PedraScript>().player = i;
            }
        }
    }

    /// <summary>
    /// Ends the match for the team of the seat on turn. It restores normal speed, hides the help
    /// and back buttons, plays the win or loss sequence and wipes the saved match, so the finished
    /// game can't be resumed.
    /// </summary>
    private void ShowEndWindow(bool ganhou)
    {
        EsconderBotaoHelp();

        voltarButton.SetActive(false);

        Time.timeScale = 1;
        if (ganhou)
        {
            // A win raises the stored victory count before the celebration starts.
            AdicionarVitoria();
            endGameWindowText.text = "Você e seu aliado venceram!";
            StartCoroutine(FireWorksAnim());
        }
        else
        {
            endGameWindowText.text = "Os seus oponentes venceram!";
            StartCoroutine(LostAnim());
        }

        ClearSavedGame();
    }

    /// <summary>
    /// Fades a black backdrop in, then opens the end window. Alpha rises by 2 per second of scaled
    /// time, so the fade takes about half a second at the normal speed ShowEndWindow sets.
    /// </summary>
    private IEnumerator LostAnim()
    {
        SoundManager.sManager.PlayPerder();
        Color aColor = Color.black;
        // sharedMaterial is edited directly, so every renderer that uses this material changes
        // with it; the alpha is reset to 0 here before each fade.
        Material aMaterial = fireWorksBlackBackground.GetComponent<Renderer>().sharedMaterial;
        fireWorksBlackBackground.SetActive(true);

        aColor.a = 0;
        aMaterial.color = aColor;

        while(aColor.a < 1)
        {
            yield return null;

            aColor.a += 2*Time.deltaTime;
            aMaterial.color = aColor;
        }

        endGameWindow.SetActive(true);
        endGameWindow.GetComponent<Animation>().Play("ShowEndGameWindow");
    }

    /// <summary>
    /// Same fade as LostAnim, then the fireworks prefab with its sound, then a six-second wait
    /// before the end window appears.
    /// </summary>
    private IEnumerator FireWorksAnim()
    {
        Color aColor = Color.black;
        Material aMaterial = fireWorksBlackBackground.GetComponent<Renderer>().sharedMaterial;
        fireWorksBlackBackground.SetActive(true);

        aColor.a = 0;
        aMaterial.color = aColor;

        while (aColor.a < 1)
        {
            yield return null;

            aColor.a += 2 * Time.deltaTime;
            aMaterial.color = aColor;
        }

        Instantiate(fireworksPrefab);
        SoundManager.sManager.PlayFogosArtificio();

        yield return new WaitForSeconds(6);

        endGameWindow.SetActive(true);
        endGameWindow.GetComponent<Animation>().Play("ShowEndGameWindow");
    }

    /// <summary>
    /// The scene reload is left to the LoadGameScene animation on BlackFade.
    /// </summary>
    private void ReiniciarJogo()
    {
        GameObject.Find("BlackFade").GetComponent<Animation>().Play("LoadGameScene");
    }

    /// <summary>
    /// canProceed is true only when no stone or group is moving, no dice are rolling, no help is
    /// showing, the camera is not gliding, no console message is on, no move check is running and
    /// seat 0 is not being asked to move.
    /// </summary>
    private void VerifyIfCanProceed()
    {
        //Aqui verifica se alguma pedra esta em transição
        if (VerifyPedraInTrasition() || dadosRolando || helpAberto || camScript.focando || mostrandoMensagemDeConsole || verificandoMovimentos || esperandoAcaoJogador)
        {
            canProceed = false;
            return;
        }

        canProceed = true;
    }

    /// <summary>
    /// Scans every seat's four stones and two groups and returns true at the first one whose
    /// inTransition is set.
    /// </summary>
    private bool VerifyPedraInTrasition()
    {
        for (int i = 0; i < player.Length; i++)
        {
            for (int j = 0; j < player[i].pedras.Length; j++)
            {
                if (player[i].pedras[j].inTransition)
                {
                    return true;
                }
            }

            for (int j = 0; j < player[i].pedrasJuntas.Length; j++)
            {
                if (player[i].pedrasJuntas[j].inTransition)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Settles what the move phase does with casasAAndar, in this order. Both dice spent, or
    /// GetPedrasNoPaiol() returning 4, ends the turn. Every stone on 118 or later with a 6 sends
    /// the seat back to turnPart 0. Every stone on 123 or later moves only on a 1. No stone able to
    /// use the roll ends the turn; otherwise a move is requested.
    /// </summary>
    private void VerificaSeHaMovimentosASeremFeitos()
    {
        verificandoMovimentos = true;

        // Reached again after each move, because turnPart stays 2; each pass works on whatever the
        // previous move left.
        if(casasAAndar[0] == 0 && casasAAndar[1] == 0)
        {
            turnPart = -1;
        }
        else
        {
            if(player[playerTurn].GetPedrasNoPaiol() == 4)
            {
                turnPart = -1;
            }
            else
            {
                // Example: every active stone is on 118 or later, so JogaDados threw a single die.
                // A 6 is not moved; turnPart 0 gives the same seat a fresh roll phase.
                if (VerificaSeTodasAsPedrasEstaoAMenosDeCincoCasasDoFim() && casasAAndar[0] == 6)
                {
                    turnPart = 0;
                }
                else
                {
                    // With every stone on 123 or later only a 1 can be used; any other value ends
                    // the turn.
                    if (VerificaSeTodasAsPedrasEstaoAUmaCasaDaVitoria())
                    {
                        if(casasAAndar[0] == 1)
                        {
                            StartCoroutine(ChamarMovimentoASerFeito());
                        }
                        else
                        {
                            turnPart = -1;
                        }
                    }
                    else
                    {
                        if (VerificaSeTodasAsPedrasQueJaSairamDoPaiolEstaoImpossibilitadasDeMoverem())
                        {
                            turnPart = -1;
                        }
                        else
                        {
                            StartCoroutine(ChamarMovimentoASerFeito());
                        }
                    }
                }
            }
        }

        verificandoMovimentos = false;
    }

    /// <summary>
    /// True when no active single stone out of the paiol (relative -1) and no active group can take
    /// the roll and still stay below 124. The roll counted is the sum, or the smaller die when the
    /// roll can be split. Example: dice 3 and 4 with the only stone on 119 gives 119 + 7 = 126, so
    /// the turn ends.
    /// </summary>
    private bool VerificaSeTodasAsPedrasQueJaSairamDoPaiolEstaoImpossibilitadasDeMoverem()
    {
        int somaCasasAndadas = casasAAndar[0] + casasAAndar[1];

        Debug.Log(PodeDividirJogada());

        // On a splittable roll a single die is enough to keep a stone movable, so the test uses
        // the smaller die.
        if (PodeDividirJogada())
        {
            somaCasasAndadas = casasAAndar[0];

            if (casasAAndar[1] < casasAAndar[0])
            {
                somaCasasAndadas = casasAAndar[1];
            }
            Debug.Log(somaCasasAndadas);
        }

        for (int i = 0; i < 4; i++)
        {
            if (player[playerTurn].pedras[i].gameObject.activeSelf && player[playerTurn].pedras[i].GetCasaRelativa() != -1 && player[playerTurn].pedras[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                return false;
            }
        }

        // Groups are tested without the -1 check that single stones get.
        for (int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For seat 0 it shuts the gate, shows the help button, waits 0.3 s, then prompts and
    /// highlights the movable stones. Other seats decide and move at once: that branch has no
    /// yield, so it runs to the end inside StartCoroutine.
    /// </summary>
    private IEnumerator ChamarMovimentoASerFeito()
    {
        if (playerTurn == 0)
        {
            esperandoAcaoJogador = true;
            MostrarBotaoHelp();
            yield return new WaitForSeconds(0.3f);
            helpText.text = Textos.movaUmaPedra;
            StartCoroutine(MostrarMensagemTemporáriaConsole(Textos.movaUmaPedraConsole,1.5f));
            MostraPedrasQuePodemSerMovidas();
        }
        else
        {
            CpuMovementDecision();
        }
    }

    /// <summary>
    /// Picks one move for a CPU seat, taking the first case that applies: nothing movable, exactly
    /// one movable stone, a move that captures an opponent. After that a split roll plays a random
    /// costless move or the cheapest costly one, and an unsplit roll plays a random harmless stone
    /// or the least damaging own or allied loss. CPUMoverPedra spends the dice used, and a later
    /// call picks for the remainder.
    /// </summary>
    private void CpuMovementDecision()
    {
        List<GameObject> pDisponiveis = new List<GameObject>();
        List<MovimentoMatar> movimentosQueMatarPedraAliada = new List<MovimentoMatar>();
        List<MovimentoMatar> movimentosQueMataroPropriaPedra = new List<MovimentoMatar>();

        // The threshold for movable stones: the smaller die when the roll can be split, else the
        // sum. Example: a splittable 6 and 2 gives 2; 5 and 3 gives 8.
        int somaCasasAndadas = 0;

        if (PodeDividirJogada())
        {
            somaCasasAndadas = casasAAndar[0];

            if (casasAAndar[1] < casasAAndar[0])
            {
                somaCasasAndadas = casasAAndar[1];
            }
        }
        else
        {
            somaCasasAndadas = casasAAndar[0] + casasAAndar[1];
        }

        //Adicionando as pedras que podem ser movidas a pDisponiveis
        for(int i = 0; i < 4; i++)
        {
            // Movable means out of the paiol, active, not yet moved this turn, and still below 124
            // after the threshold.
            if(player[playerTurn].pedras[i].GetCasaRelativa() != -1 && player[playerTurn].pedras[i].gameObject.activeSelf && !player[playerTurn].pedras[i].jaMoveuNesteTurno && player[playerTurn].pedras[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                pDisponiveis.Add(player[playerTurn].pedras[i].gameObject);
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && !player[playerTurn].pedrasJuntas[i].jaMoveuNesteTurno && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                pDisponiveis.Add(player[playerTurn].pedrasJuntas[i].gameObject);
            }
        }

        if(pDisponiveis.Count == 0)
        {
            // With every stone on 123 or later and a 1 rolled, the first active group takes the
            // last step to 124.
            if(VerificaSeTodasAsPedrasEstaoAUmaCasaDaVitoria() && casasAAndar[0] == 1)
            {
                for(int i = 0; i < 2; i++)
                {
                    if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf)
                    {
                        CPUMoverPedra(player[playerTurn].pedrasJuntas[i].gameObject, 1);
                        return;
                    }
                }
            }
            else
            {
                turnPart = -1;
                return;
            }
        }

        // A lone movable stone takes the whole sum, even when the roll could be split.
        if(pDisponiveis.Count == 1)
        {
            CPUMoverPedra(pDisponiveis[0], casasAAndar[0] + casasAAndar[1]);
            casasAAndar[0] = 0;
            casasAAndar[1] = 0;
            Debug.Log("CPU " + playerTurn + ": " + " Só uma jogada disponivel");
        }
        else
        {
            // The capture search covers opponent seats only; moves that land on an ally are
            // weighed further down.
            List<MovimentoMatar> listaMovimentosQueMatarAoJogar = ListaDeMovimentosQueMataraoAdversario(pDisponiveis);

            if(listaMovimentosQueMatarAoJogar.Count > 0)
            {
                if(listaMovimentosQueMatarAoJogar.Count == 1)
                {
                    CPUMoverPedra(listaMovimentosQueMatarAoJogar[0].pedra, listaMovimentosQueMatarAoJogar[0].qtdeCasasMover);
                }
                else
                {
                    // One bubble pass carries the move with the most victims to the end, and that
                    // last entry is played. Example: victim counts [3, 1, 2] become [1, 2, 3] and
                    // the three-victim move is chosen.
                    listaMovimentosQueMatarAoJogar = OrdenaListaEmRelacaoQtdePedrasVaoMorrer(listaMovimentosQueMatarAoJogar);
                    CPUMoverPedra(listaMovimentosQueMatarAoJogar[listaMovimentosQueMatarAoJogar.Count-1].pedra, listaMovimentosQueMatarAoJogar[listaMovimentosQueMatarAoJogar.Count - 1].qtdeCasasMover);
                }

                Debug.Log("CPU " + playerTurn + ": " + " Matar adversário");
            }
            else
            {
                // Split roll: for every movable stone each die alone and then their sum are tried
                // (j is 0, 1, then 2 for the sum), keeping only landings below 124.
                if (PodeDividirJogada())
                {
                    Debug.Log("CPU " + playerTurn + ": " + " Dividir Jogada");
                    List<MovimentoMatar> movimentosQueMatamAliadoDividindo = new List<MovimentoMatar>();
                    List<MovimentoMatar> movimentosQueParecemAleatoriosDividindo = new List<MovimentoMatar>();

                    // Remaining-step totals for this seat [0] and its ally [1], taken before any
                    // of these moves.
                    int[] somaCasasRestantesJogadores = SomaDasCasasRestantes();

                    for (int i = 0; i < pDisponiveis.Count; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            if (j != 2)
                            {
                                if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[j] < 124)
                                {
                                    // Landing on an allied stone or group costs the ally's total
                                    // plus, for each lost stone, the mover's relative landing cell
                                    // plus one. casasQueFaltarao is set after Add, which still
                                    // changes the listed entry because MovimentoMatar is a
                                    // reference type: the element assignments further down would
                                    // not compile for a struct.
                                    MovimentoMatar mM = VerificaSePedraPodeMatarUmAliado(pDisponiveis[i], casasAAndar[j]);
                                    if (mM.pedra != null)
                                    {
                                        movimentosQueMatamAliadoDividindo.Add(mM);
                                        mM.casasQueFaltarao = somaCasasRestantesJogadores[1] + (mM.qtdePedrasVaoMorrer * (GetCasaRelativa(mM.pedra) + 1 + mM.qtdeCasasMover));
                                    }
                                    else
                                    {
                                        // Landing on relative cell 79, 91, 103 or 115 is costed as
                                        // losing the mover, or every member when the mover is a
                                        // group: the seat's own total plus each lost stone's
                                        // current cell plus one. Example: a group of two on 73
                                        // moving 6 to 79 costs the own total + 2 × 74.
                                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[j] == 79 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[j] == 91 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[j] == 103 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[j] == 115)
                                        {
                                            MovimentoMatar mm = new MovimentoMatar();
                                            mm.pedra = pDisponiveis[i];
                                            mm.qtdeCasasMover = casasAAndar[j];
                                            mm.qtdePedrasVaoMorrer = 1;

                                            // A tag other than PedraP<seat + 1> means the mover is
                                            // a group, so its member count is used.
                                            if (pDisponiveis[i].tag != "PedraP" + (playerTurn+1))
                                            {
                                                mm.qtdePedrasVaoMorrer = pDisponiveis[i].GetComponent<PedrasJuntasScript>().pedrasJuntas.Count;
                                            }

                                            mm.casasQueFaltarao = somaCasasRestantesJogadores[0] + (mm.qtdePedrasVaoMorrer * (GetCasaRelativa(mm.pedra) + 1));
                                            movimentosQueMatamAliadoDividindo.Add(mm);
                                        }
                                        else
                                        {
                                            MovimentoMatar mm = new MovimentoMatar();
                                            mm.pedra = pDisponiveis[i];
                                            mm.qtdeCasasMover = casasAAndar[j];
                                            movimentosQueParecemAleatoriosDividindo.Add(mm);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] < 124)
                                {
                                    MovimentoMatar mM = VerificaSePedraPodeMatarUmAliado(pDisponiveis[i], casasAAndar[0] + casasAAndar[1]);
                                    if (mM.pedra != null)
                                    {
                                        movimentosQueMatamAliadoDividindo.Add(mM);
                                        mM.casasQueFaltarao = somaCasasRestantesJogadores[1] + (mM.qtdePedrasVaoMorrer * (GetCasaRelativa(mM.pedra) + 1 + mM.qtdeCasasMover));
                                    }
                                    else
                                    {
                                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] == 79 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] == 91 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] == 103 || GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] == 115)
                                        {
                                            MovimentoMatar mm = new MovimentoMatar();
                                            mm.pedra = pDisponiveis[i];
                                            mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                            mm.qtdePedrasVaoMorrer = 1;

                                            if (pDisponiveis[i].tag != "PedraP" + (playerTurn + 1))
                                            {
                                                mm.qtdePedrasVaoMorrer = pDisponiveis[i].GetComponent<PedrasJuntasScript>().pedrasJuntas.Count;
                                            }

                                            mm.casasQueFaltarao = somaCasasRestantesJogadores[0] + (mm.qtdePedrasVaoMorrer * (GetCasaRelativa(mm.pedra) + 1));
                                            movimentosQueMatamAliadoDividindo.Add(mm);
                                        }
                                        else
                                        {
                                            MovimentoMatar mm = new MovimentoMatar();
                                            mm.pedra = pDisponiveis[i];
                                            mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                            movimentosQueParecemAleatoriosDividindo.Add(mm);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Moves in neither cost list are neutral, and one of them is picked at random.
                    if (movimentosQueParecemAleatoriosDividindo.Count > 0)
                    {
                        int rN = Random.Range(0, movimentosQueParecemAleatoriosDividindo.Count);
                        CPUMoverPedra(movimentosQueParecemAleatoriosDividindo[rN].pedra, movimentosQueParecemAleatoriosDividindo[rN].qtdeCasasMover);
                        Debug.Log("CPU " + playerTurn + ": " + " Fazendo movimento aleatorio após poder dividir jogada");
                    }
                    else
                    {
                        // With no neutral move, the costed moves are fully sorted by
                        // casasQueFaltarao and the cheapest is played.
                        movimentosQueMatamAliadoDividindo = OrdenaListaEmRelacaoACasasQueFaltarao(movimentosQueMatamAliadoDividindo);
                        CPUMoverPedra(movimentosQueMatamAliadoDividindo[0].pedra, movimentosQueMatamAliadoDividindo[0].qtdeCasasMover);
                        Debug.Log("CPU " + playerTurn + ": " + " Fazendo o melhor movimento que matará pedras proprias ou aliadas, apos dividir jogada, por so ter sobrado estes");
                    }
                }
                else
                {
                    // Unsplit roll: every movable stone moves by the sum. A landing on 79, 91, 103
                    // or 115 goes to the own-loss list, one on an ally to the ally list, and both
                    // kinds are then removed from the candidates.
                    for (int i = 0; i < pDisponiveis.Count; i++)
                    {
                        int cRB = GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1];

                        if (cRB == 79 || cRB == 91 || cRB == 103 || cRB == 115)
                        {
                            MovimentoMatar mmP = new MovimentoMatar();
                            mmP.pedra = pDisponiveis[i];
                            mmP.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                            mmP.qtdePedrasVaoMorrer = 1;

                            if(pDisponiveis[i].tag != "PedraP" + (playerTurn+1))
                            {
                                mmP.qtdePedrasVaoMorrer = pDisponiveis[i].GetComponent<PedrasJuntasScript>().pedrasJuntas.Count;
                            }

                            movimentosQueMataroPropriaPedra.Add(mmP);
                        }
                        else
                        {
                            MovimentoMatar mmA = VerificaSePedraPodeMatarUmAliado(pDisponiveis[i], casasAAndar[0] + casasAAndar[1]);
                            if (mmA.pedra != null)
                            {
                                movimentosQueMatarPedraAliada.Add(mmA);
                            }
                        }
                    }

                    for (int i = 0; i < movimentosQueMataroPropriaPedra.Count; i++)
                    {
                        pDisponiveis.Remove(movimentosQueMataroPropriaPedra[i].pedra);
                    }

                    for (int i = 0; i < movimentosQueMatarPedraAliada.Count; i++)
                    {
                        pDisponiveis.Remove(movimentosQueMatarPedraAliada[i].pedra);
                    }

                    //Tirar qualquer movimento que extrapole as casas para ver se consegue fazer a pedra entrar na linha de chegada
                    List<GameObject> movimentosRemovidos = new List<GameObject>();
                    for (int i = 0; i < pDisponiveis.Count; i++)
                    {
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] > 124)
                        {
                            movimentosRemovidos.Add(pDisponiveis[i]);
                        }
                    }

                    for (int i = 0; i < movimentosRemovidos.Count; i++)
                    {
                        pDisponiveis.Remove(movimentosRemovidos[i]);
                    }

                    //Agora ver o que resta
                    if (pDisponiveis.Count > 0)
                    {
                        // Any candidate left lands harmlessly; one is picked at random and takes
                        // the full sum.
                        int rN = Random.Range(0, pDisponiveis.Count);

                        CPUMoverPedra(pDisponiveis[rN], casasAAndar[0] + casasAAndar[1]);

                        Debug.Log("CPU " + playerTurn + ": " + " Mover pedra aleatoria das disponiveis");
                    }
                    else
                    {
                        // Only costly moves remain. With both kinds present, each is costed with
                        // SomaDasCasasRestantes and the cheapest in the combined, sorted list is
                        // played.
                        if (movimentosQueMataroPropriaPedra.Count > 0)
                        {
                            if (movimentosQueMatarPedraAliada.Count > 0)
                            {
                                int[] somaCasasRestantesJogadores = SomaDasCasasRestantes();

                                for (int i = 0; i < movimentosQueMataroPropriaPedra.Count; i++)
                                {
                                    // Own-loss cost: the own total plus each lost stone's current
                                    // cell plus one.
                                    movimentosQueMataroPropriaPedra[i].casasQueFaltarao = somaCasasRestantesJogadores[0] + (movimentosQueMataroPropriaPedra[i].qtdePedrasVaoMorrer * (GetCasaRelativa(movimentosQueMataroPropriaPedra[i].pedra) + 1));
                                }

                                for (int i = 0; i < movimentosQueMatarPedraAliada.Count; i++)
                                {
                                    // Ally-loss cost: the ally total plus, per lost stone, the
                                    // mover's landing cell plus one.
                                    movimentosQueMatarPedraAliada[i].casasQueFaltarao = somaCasasRestantesJogadores[1] + (movimentosQueMatarPedraAliada[i].qtdePedrasVaoMorrer * (GetCasaRelativa(movimentosQueMatarPedraAliada[i].pedra) + 1 + movimentosQueMatarPedraAliada[i].qtdeCasasMover));
                                }

                                // listaMovimentosQueMatarAoJogar is empty on this path because its
                                // Count > 0 branch was not taken. So this list ends up holding the
                                // own-loss and ally-loss moves.
                                List<MovimentoMatar> movimentosQueMataraoParecemIguais = listaMovimentosQueMatarAoJogar;
                                for (int i = 0; i < movimentosQueMataroPropriaPedra.Count; i++)
                                {
                                    movimentosQueMataraoParecemIguais.Add(movimentosQueMataroPropriaPedra[i]);
                                }
                                movimentosQueMataraoParecemIguais.AddRange(movimentosQueMatarPedraAliada);

                                movimentosQueMataraoParecemIguais = OrdenaListaEmRelacaoACasasQueFaltarao(movimentosQueMataraoParecemIguais);

                                CPUMoverPedra(movimentosQueMataraoParecemIguais[0].pedra, movimentosQueMataraoParecemIguais[0].qtdeCasasMover);

                                Debug.Log("CPU " + playerTurn + ": " + " Matar aliado ou propria pedra, de menor prejuizo");
                            }
                            else
                            {
                                // Only own-loss moves: a single one is played as it is.
                                if (movimentosQueMataroPropriaPedra.Count == 1)
                                {
                                    CPUMoverPedra(movimentosQueMataroPropriaPedra[0].pedra, casasAAndar[0] + casasAAndar[1]);
                                    Debug.Log("CPU " + playerTurn + ": " + " Só sobrou matar a propria pedra");
                                }
                                else
                                {
                                    // Starts from the first move and switches to any with fewer
                                    // lost stones. When the first two counts are equal and none is
                                    // lower, every entry is scanned and the one whose stone sits
                                    // on the lowest relative cell is taken. Example: counts [1, 1,
                                    // 2] on cells [90, 70, 80] choose the stone on 70.
                                    MovimentoMatar escolhido = movimentosQueMataroPropriaPedra[0];
                                    bool empate = true;
                                    if (escolhido.qtdePedrasVaoMorrer < movimentosQueMataroPropriaPedra[1].qtdePedrasVaoMorrer)
                                    {
                                        empate = false;
                                    }

                                    for (int i = 1; i < movimentosQueMataroPropriaPedra.Count; i++)
                                    {
                                        if (movimentosQueMataroPropriaPedra[i].qtdePedrasVaoMorrer < escolhido.qtdePedrasVaoMorrer)
                                        {
                                            escolhido = movimentosQueMataroPropriaPedra[i];
                                            empate = false;
                                        }
                                    }

                                    if (empate)
                                    {
                                        for (int i = 1; i < movimentosQueMataroPropriaPedra.Count; i++)
                                        {
                                            if (GetCasaRelativa(movimentosQueMataroPropriaPedra[i].pedra) < GetCasaRelativa(escolhido.pedra))
                                            {
                                                escolhido = movimentosQueMataroPropriaPedra[i];
                                                empate = false;
                                            }
                                        }
                                    }

                                    CPUMoverPedra(escolhido.pedra, escolhido.qtdeCasasMover);

                                    Debug.Log("CPU " + playerTurn + ": " + " Mais de uma pedra propria poderia morrer, esta foi a melhor opção");
                                }
                            }
                        }
                        else
                        {
                            if (movimentosQueMatarPedraAliada.Count > 0)
                            {
                                // Only ally-capture moves: the one with the fewest allied losses
                                // is played. When the first two counts match and none is lower,
                                // one bubble pass runs and its first entry is played.
                                MovimentoMatar escolhido = movimentosQueMatarPedraAliada[0];
                                bool empate = true;

                                if (escolhido.qtdePedrasVaoMorrer != movimentosQueMatarPedraAliada[1].qtdePedrasVaoMorrer)
                                {
                                    empate = false;
                                }

                                for (int j = 1; j < movimentosQueMatarPedraAliada.Count; j++)
                                {
                                    if (movimentosQueMatarPedraAliada[j].qtdePedrasVaoMorrer < escolhido.qtdePedrasVaoMorrer)
                                    {
                                        escolhido = movimentosQueMatarPedraAliada[j];
                                        empate = false;
                                    }
                                }

                                if (empate)
                                {
                                    movimentosQueMatarPedraAliada = OrdenaListaEmRelacaoQtdePedrasVaoMorrer(movimentosQueMatarPedraAliada);

                                    CPUMoverPedra(movimentosQueMatarPedraAliada[0].pedra, movimentosQueMatarPedraAliada[0].qtdeCasasMover);

                                }
                                else
                                {
                                    CPUMoverPedra(escolhido.pedra, escolhido.qtdeCasasMover);
                                }

                                Debug.Log("CPU " + playerTurn + ": " + " Só movimentos que matariam aliados eram possiveis, esse foi o melhor");
                            }
                            else
                            {
                                Debug.Log("Deu algum problema na logica");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the steps still needed to reach the end cell, for the seat on turn [0] and its ally
    /// [1]. Each active stone adds 125 minus its relative cell, and each active group adds that
    /// once per member. Allies are paired 0 with 2 and 1 with 3. Example: a stone on 100 and a
    /// group of two on 120 give 25 + 2 × 5 = 35.
    /// </summary>
    private int[] SomaDasCasasRestantes()
    {
        int[] somas = new int[2];
        int playerAliado = 0;

        if (playerTurn == 1)
        {
            playerAliado = 3;
        }
        else
        {
            if (playerTurn == 2)
            {
                playerAliado = 0;
            }
            else
            {
                if (playerTurn == 3)
                {
                    playerAliado = 1;
                }
                else
                {
                    if (playerTurn == 0)
                    {
                        playerAliado = 2;
                    }
                }
            }
        }

        for (int i = 0; i < 2; i++)
        {
            int p = playerTurn;
            if (i == 1)
            {
                p = playerAliado;
            }

            for (int j = 0; j < 4; j++)
            {
                if (player[p].pedras[j].gameObject.activeSelf)
                {
                    somas[i] += 125 - GetCasaRelativa(player[p].pedras[j].gameObject);
                }
            }

            for (int j = 0; j < 2; j++)
            {
                if (player[p].pedrasJuntas[j].gameObject.activeSelf)
                {
                    somas[i] += (125 - GetCasaRelativa(player[p].pedrasJuntas[j].gameObject)) * player[p].pedrasJuntas[j].pedrasJuntas.Count;
                }
            }
        }

        return somas;
    }

    /// <summary>
    /// Moves a CPU stone or group qtdCasas steps and spends the matching dice. With a victim on the
    /// landing cell, the mover is flagged as moved and MoveWithKilling takes the victim; otherwise
    /// MoveAnimation is sent.
    /// </summary>
    private void CPUMoverPedra(GameObject p, int qtdCasas)
    {
        GameObject matar = RetornaQuaisPedrasVaoMorrerAoMoverPedra(p, qtdCasas);
        if (matar == null)
        {
            // SendMessage reaches whichever component on the mover defines MoveAnimation, stone or
            // group alike.
            p.SendMessage("MoveAnimation", qtdCasas);
        }
        else
        {
            if (p.tag == "PedraP" + (playerTurn + 1))
            {
                p.GetComponent<PedraScript>().jaMoveuNesteTurno = true;
                p.GetComponent<PedraScript>().MoveWithKilling(qtdCasas, matar);
            }
            else
            {
                p.GetComponent<PedrasJuntasScript>().jaMoveuNesteTurno = true;
                p.GetComponent<PedrasJuntasScript>().MoveWithKilling(qtdCasas, matar);
            }
        }

        // A move equal to the sum spends both dice, otherwise the die equal to the move is spent,
        // and failing that the second die is zeroed. Example: dice 6 and 2 with a move of 2 leaves
        // casasAAndar at 6, 0.
        if (casasAAndar[0] + casasAAndar[1] == qtdCasas)
        {
            casasAAndar[0] = 0;
            casasAAndar[1] = 0;
        }
        else
        {
            if (casasAAndar[0] == qtdCasas)
            {
                casasAAndar[0] = 0;
            }
            else
            {
                casasAAndar[1] = 0;
            }
        }

        // Saved after every CPU move, so a reload resumes with the dice that are left.
        SaveCurrentGame();
    }

    /// <summary>
    /// Returns a move record when the landing cell holds an active allied stone (one loss) or group
    /// (its member count); pedra is null when no ally is there. Allies are 1 with 3 and 2 with 0,
    /// and only CpuMovementDecision calls this, for seats 1 to 3.
    /// </summary>
    private MovimentoMatar VerificaSePedraPodeMatarUmAliado(GameObject pedra, int cAAndar)
    {
        int casaRelativaPedraAtual = 0;
        int childIndexCasa;
        int playerAliado = 0;

        casaRelativaPedraAtual = GetCasaRelativa(pedra);
        // The landing cell as a sibling index, the form GetCasaReal is compared against for every
        // seat's stones.
        childIndexCasa = caminhoPlayers[playerTurn][casaRelativaPedraAtual + cAAndar].GetSiblingIndex();

        if (playerTurn == 1)
        {
            playerAliado = 3;
        }
        else
        {
            if (playerTurn == 2)
            {
                playerAliado = 0;
            }
            else
            {
                if (playerTurn == 3)
                {
                    playerAliado = 1;
                }
            }
        }

        for (int i = 0; i < 4; i++)
        {
            if (player[playerAliado].pedras[i].gameObject.activeSelf && player[playerAliado].pedras[i].GetCasaReal() == childIndexCasa)
            {
                return new MovimentoMatar() { pedra = pedra, qtdeCasasMover = cAAndar, qtdePedrasVaoMorrer = 1};
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[playerAliado].pedrasJuntas[i].gameObject.activeSelf && player[playerAliado].pedrasJuntas[i].GetCasaReal() == childIndexCasa)
            {
                return new MovimentoMatar() { pedra = pedra, qtdeCasasMover = cAAndar, qtdePedrasVaoMorrer = player[playerAliado].pedrasJuntas[i].pedrasJuntas.Count };
            }
        }

        return new MovimentoMatar() { pedra = null};
    }

    /// <summary>
    /// Lists candidate moves that land on an opponent's stone or group. Opponents are 1 and 3 for
    /// seat 2 and 0 and 2 otherwise, which fits CPU seats 1 to 3. A split roll tries each die alone
    /// and the sum; otherwise only the sum is tried.
    /// </summary>
    private List<MovimentoMatar> ListaDeMovimentosQueMataraoAdversario(List<GameObject> pDisponiveis)
    {
        List<MovimentoMatar> moves = new List<MovimentoMatar>();
        int[] playerOponentes = new int[2];
        if (playerTurn == 2)
        {
            playerOponentes[0] = 1;
            playerOponentes[1] = 3;
        }
        else
        {
            playerOponentes[0] = 0;
            playerOponentes[1] = 2;
        }

        if (PodeDividirJogada())
        {
            for (int i = 0; i < pDisponiveis.Count; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        Debug.Log("Pedra        : " + pDisponiveis[i].name);
                        Debug.Log("Casa Relativa: " + GetCasaRelativa(pDisponiveis[i]));
                        Debug.Log("Casa  Andar 0: " + casasAAndar[0]);
                        Debug.Log("Casa  Andar 1: " + casasAAndar[1]);

                        // Each opponent stone is checked against the sum, die 0 and die 1
                        // landings, so one candidate can add up to three entries per victim.
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedras[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = 1;
                                moves.Add(mm);
                            }
                        }
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] < 124)
                        {
                            if (player[playerOponentes[j]].pedras[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0];
                                mm.qtdePedrasVaoMorrer = 1;
                                moves.Add(mm);
                            }
                        }
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedras[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = 1;
                                moves.Add(mm);
                            }
                        }
                    }

                    for (int k = 0; k < 2; k++)
                    {
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedrasJuntas[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = player[playerOponentes[j]].pedrasJuntas[k].pedrasJuntas.Count;
                                moves.Add(mm);
                            }
                        }
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] < 124)
                        {
                            if (player[playerOponentes[j]].pedrasJuntas[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0];
                                mm.qtdePedrasVaoMorrer = player[playerOponentes[j]].pedrasJuntas[k].pedrasJuntas.Count;
                                moves.Add(mm);
                            }
                        }
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedrasJuntas[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = player[playerOponentes[j]].pedrasJuntas[k].pedrasJuntas.Count;
                                moves.Add(mm);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < pDisponiveis.Count; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedras[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = 1;
                                moves.Add(mm);
                            }
                        }
                    }

                    for (int k = 0; k < 2; k++)
                    {
                        if (GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1] < 124)
                        {
                            if (player[playerOponentes[j]].pedrasJuntas[k].GetCasaReal() == caminhoPlayers[playerTurn][GetCasaRelativa(pDisponiveis[i]) + casasAAndar[0] + casasAAndar[1]].GetSiblingIndex())
                            {
                                MovimentoMatar mm = new MovimentoMatar();
                                mm.pedra = pDisponiveis[i];
                                mm.qtdeCasasMover = casasAAndar[0] + casasAAndar[1];
                                mm.qtdePedrasVaoMorrer = player[playerOponentes[j]].pedrasJuntas[k].pedrasJuntas.Count;
                                moves.Add(mm);
                            }
                        }
                    }
                }
            }
        }

        return moves;
    }

    /// <summary>
    /// A single bubble pass: afterwards the largest qtdePedrasVaoMorrer is last, while earlier
    /// entries may still be out of order. Works in place and returns the same list.
    /// </summary>
    private List<MovimentoMatar> OrdenaListaEmRelacaoQtdePedrasVaoMorrer(List<MovimentoMatar> listaOrdenar)
    {
        for (int i = 0; i < listaOrdenar.Count - 1; i++)
        {
            if (listaOrdenar[i].qtdePedrasVaoMorrer > listaOrdenar[i+1].qtdePedrasVaoMorrer)
            {
                MovimentoMatar mMT = listaOrdenar[i];
                listaOrdenar[i] = listaOrdenar[i + 1];
                listaOrdenar[i + 1] = mMT;
            }
        }

        return listaOrdenar;
    }

    /// <summary>
    /// Orders the list in place by casasQueFaltarao, smallest first. Returns the same list.
    /// </summary>
    private List<MovimentoMatar> OrdenaListaEmRelacaoACasasQueFaltarao(List<MovimentoMatar> listaOrdenar)
    {
        for (int i = 0; i < listaOrdenar.Count - 1; i++)
        {
            if (listaOrdenar[i].casasQueFaltarao > listaOrdenar[i + 1].casasQueFaltarao)
            {
                MovimentoMatar mMT = listaOrdenar[i];
                listaOrdenar[i] = listaOrdenar[i + 1];
                listaOrdenar[i + 1] = mMT;
                // Starts over after a swap, so that the first entry ends up the smallest.
                i = -1;
            }
        }

        return listaOrdenar;
    }

    /// <summary>
    /// Reads the relative cell from PedraScript when the object has one, else from
    /// PedrasJuntasScript, so it serves stones and groups alike.
    /// </summary>
    private int GetCasaRelativa(GameObject pedra)
    {
        if (pedra.GetComponent<PedraScript>() != null)
        {
            return pedra.GetComponent<PedraScript>().GetCasaRelativa();
        }
        else
        {
            return pedra.GetComponent<PedrasJuntasScript>().GetCasaRelativa();
        }
    }

    /// <summary>
    /// A roll may be split between two stones only when all of these hold: a die shows 6 or both
    /// dice show 1; neither die is spent (0); at least two stones or groups are free to move; one
    /// can take the larger die; and a different one can take the smaller, all staying below 124.
    /// Example: dice 6 and 3, stones at 120 and 50. 120 + 6 = 126 fails, so 50 takes the 6. Then
    /// 120 + 3 = 123 passes, so the roll can be split.
    /// </summary>
    private bool PodeDividirJogada()
    {
        if((casasAAndar[0] == 6 || casasAAndar[1] == 6 || (casasAAndar[0] == 1 && casasAAndar[1] == 1)) && casasAAndar[0] != 0 && casasAAndar[1] != 0)
        {
            List<GameObject> pDisponiveis = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                if (player[playerTurn].pedras[i].GetCasaRelativa() != -1 && player[playerTurn].pedras[i].gameObject.activeSelf && !player[playerTurn].pedras[i].jaMoveuNesteTurno)
                {
                    pDisponiveis.Add(player[playerTurn].pedras[i].gameObject);
                }
            }

            for (int i = 0; i < 2; i++)
            {
                if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && !player[playerTurn].pedrasJuntas[i].jaMoveuNesteTurno)
                {
                    pDisponiveis.Add(player[playerTurn].pedrasJuntas[i].gameObject);
                }
            }

            if (pDisponiveis.Count > 1)
            {
                // cMAndar is the larger die and cMAndarB the smaller.
                int cMAndar = casasAAndar[0];
                int cMAndarB = casasAAndar[1];
                if (casasAAndar[1] > casasAAndar[0])
                {
                    cMAndar = casasAAndar[1];
                    cMAndarB = casasAAndar[0];
                }

                // The first candidate in list order (stones, then groups) that can take the larger
                // die is set aside; if none can, the roll can't be split.
                for (int i = 0; i < pDisponiveis.Count; i++)
                {
                    if (GetCasaRelativa(pDisponiveis[i]) + cMAndar < 124)
                    {
                        pDisponiveis.RemoveAt(i);
                        break;
                    }
                    else
                    {
                        if (i == pDisponiveis.Count - 1)
                        {
                            return false;
                        }
                    }
                }

                // The smaller die only needs one remaining candidate that stays below 124.
                for (int i = 0; i < pDisponiveis.Count; i++)
                {
                    if (GetCasaRelativa(pDisponiveis[i]) + cMAndarB < 124)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first active stone or group of any other seat, ally included, on the landing
    /// cell, or null. A landing on 124 or past it returns null without a check.
    /// </summary>
    private GameObject RetornaQuaisPedrasVaoMorrerAoMoverPedra(GameObject pedra, int qtdCasas)
    {
        GameObject pedraMorrendo = null;
        int casaFutura = -2;

        if(GetCasaRelativa(pedra) + qtdCasas < 124)
        {
            casaFutura = caminhoPlayers[playerTurn][GetCasaRelativa(pedra) + qtdCasas].GetSiblingIndex();
        }
        else
        {
            return pedraMorrendo;
        }

        // The three other seats in a fixed order per seat; the first hit in this order is the one
        // returned.
        int[] playerOponentes = new int[3];
        switch (playerTurn)
        {
            case 0:
                playerOponentes[0] = 1;
                playerOponentes[1] = 2;
                playerOponentes[2] = 3;
                break;
            case 1:
                playerOponentes[0] = 0;
                playerOponentes[1] = 2;
                playerOponentes[2] = 3;
                break;
            case 2:
                playerOponentes[0] = 1;
                playerOponentes[1] = 0;
                playerOponentes[2] = 3;
                break;
            case 3:
                playerOponentes[0] = 1;
                playerOponentes[1] = 2;
                playerOponentes[2] = 0;
                break;
        }

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (player[playerOponentes[i]].pedras[j].gameObject.activeSelf && player[playerOponentes[i]].pedras[j].GetCasaReal() == casaFutura)
                {
                    pedraMorrendo = player[playerOponentes[i]].pedras[j].gameObject;
                    // Setting j and i past their limits and breaking ends both loops after the
                    // first hit.
                    j = 4;
                    i = 3;
                    break;
                }
            }

            for (int j = 0; j < 2; j++)
            {
                // The i < 3 test skips the group scan once a stone has been found.
                if (i < 3 && player[playerOponentes[i]].pedrasJuntas[j].gameObject.activeSelf && player[playerOponentes[i]].pedrasJuntas[j].GetCasaReal() == casaFutura)
                {
                    pedraMorrendo = player[playerOponentes[i]].pedrasJuntas[j].gameObject;
                    j = 2;
                    i = 3;
                    break;
                }
            }
        }

        return pedraMorrendo;
    }

    /// <summary>
    /// True when every active stone and group of the seat is on relative cell 118 or later, the
    /// last six before the end cell; JogaDados then throws one die.
    /// </summary>
    private bool VerificaSeTodasAsPedrasEstaoAMenosDeCincoCasasDoFim()
    {
        for (int i = 0; i < 4; i++)
        {
            if (player[playerTurn].pedras[i].gameObject.activeSelf && player[playerTurn].pedras[i].GetCasaRelativa() < 118)
            {
                return false;
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() < 118)
            {
                return false;
            }
        }

        return true;
    }

    private void VerificaSeAlgumaPedraMorreAposSaidaPaiol()
    {
        int casaInicialSaida = 0;
        int[] playerOponentes = new int[3];
        switch (playerTurn)
        {
            case 0:
                playerOponentes[0] = 1;
                playerOponentes[1] = 2;
                playerOponentes[2] = 3;
                casaInicialSaida = 0;
                break;
            case 1:
                playerOponentes[0] = 0;
                playerOponentes[1] = 2;
                playerOponentes[2] = 3;
                casaInicialSaida = 18;
                break;
            case 2:
                playerOponentes[0] = 1;
                playerOponentes[1] = 0;
                playerOponentes[2] = 3;
                casaInicialSaida = 36;
                break;
            case 3:
                playerOponentes[0] = 1;
                playerOponentes[1] = 2;
                playerOponentes[2] = 0;
                casaInicialSaida = 54;
                break;
        }

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (player[playerOponentes[i]].pedras[j].gameObject.activeSelf && player[playerOponentes[i]].pedras[j].GetCasaReal() == casaInicialSaida)
                {
                    player[playerOponentes[i]].pedras[j].Morrer(true);
                    j = 4;
                    i = 3;
                    break;
                }
            }

            for (int j = 0; j < 2; j++)
            {
                if (i < 3 && player[playerOponentes[i]].pedrasJuntas[j].gameObject.activeSelf && player[playerOponentes[i]].pedrasJuntas[j].GetCasaReal() == casaInicialSaida)
                {
                    player[playerOponentes[i]].pedrasJuntas[j].Morrer(true);
                    j = 2;
                    i = 3;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Plays seat 0's move to the tapped highlight. The step count is the highlight cell's index in
    /// seat 0's path minus the stone's cell. The dice are spent to match, the highlights removed,
    /// the game saved and the gate reopened.
    /// </summary>
    private void MoverPedra(Transform destaque)
    {
        // destaque.parent is the path cell, since each highlight is child 0 of its cell.
        int cPAtual = caminhoPlayers[0].IndexOf(destaque.parent);
        int cRAtual = 0;

        if (pedraSelecionada.tag == "PedraP1")
        {
            cRAtual = pedraSelecionada.GetComponent<PedraScript>().GetCasaRelativa();
            pedraSelecionada.GetComponent<PedraScript>().jaMoveuNesteTurno = true;
        }
        else
        {
            cRAtual = pedraSelecionada.GetComponent<PedrasJuntasScript>().GetCasaRelativa();
            pedraSelecionada.GetComponent<PedrasJuntasScript>().jaMoveuNesteTurno = true;
        }

        // Example: a stone on 10 and a highlight on cell 16 give 6 steps.
        int casasAndar = cPAtual - cRAtual;

        GameObject matar = RetornaQuaisPedrasVaoMorrerAoMoverPedra(pedraSelecionada, casasAndar);
        if(matar == null)
        {
            pedraSelecionada.SendMessage("MoveAnimation", casasAndar);
        }
        else
        {
            if (pedraSelecionada.tag == "PedraP" + (playerTurn + 1))
            {
                pedraSelecionada.GetComponent<PedraScript>().MoveWithKilling(casasAndar, matar);
            }
            else
            {
                pedraSelecionada.GetComponent<PedrasJuntasScript>().MoveWithKilling(casasAndar, matar);
            }
        }

        for (int i = 0; i < casasDestaques.Count; i++)
        {
            casasDestaques[i].SetActive(false);
        }
        casasDestaques.Clear();

        for (int i = 0; i < pedrasDestacadas.Count; i++)
        {
            pedrasDestacadas[i].SendMessage("TirarDestaque");
        }
        pedrasDestacadas.Clear();

        // Example: dice 6 and 2 with a 6-step move leave casasAAndar at 0, 2. The move phase then
        // asks for the 2, and jaMoveuNesteTurno keeps this stone out of that choice.
        if(casasAAndar[0] + casasAAndar[1] == casasAndar)
        {
            casasAAndar[0] = 0;
            casasAAndar[1] = 0;
        }
        else
        {
            if(casasAAndar[0] == casasAndar)
            {
                casasAAndar[0] = 0;
            }
            else
            {
                if(casasAAndar[1] == casasAndar)
                {
                    casasAAndar[1] = 0;
                }
            }
        }

        SaveCurrentGame();

        // Reopens the gate; the next move check waits until the stone's transition ends.
        esperandoAcaoJogador = false;
    }

    private void EsconderCasasEmQueAPedraSelecionadaPodeSeMover()
    {
        for (int i = 0; i < casasDestaques.Count; i++)
        {
            casasDestaques[i].SetActive(false);
        }
        casasDestaques.Clear();
    }

    /// <summary>
    /// Shows target cells for the selected seat-0 stone. With more than one movable stone, both
    /// dice unspent and a splittable roll, up to three cells light: the sum, and each die alone
    /// when another stone can take the other die. Otherwise only the sum lights.
    /// </summary>
    private void MostrarCasasEmQueAPedraSelecionadaPodeSeMover()
    {
        int cRAtual = 0;
        int qtdPedrasMoveis = 0;
        int somaCasasAndadas = 0;

        // Old highlights are cleared first, so switching selection leaves no stale targets.
        for (int i = 0; i < casasDestaques.Count; i++)
        {
            casasDestaques[i].SetActive(false);
        }
        casasDestaques.Clear();

        if (pedraSelecionada.tag == "PedraP1")
        {
            cRAtual = pedraSelecionada.GetComponent<PedraScript>().GetCasaRelativa();
        }
        else
        {
            cRAtual = pedraSelecionada.GetComponent<PedrasJuntasScript>().GetCasaRelativa();
        }

        // Same threshold as CpuMovementDecision: the smaller die when splittable, else the sum.
        if (PodeDividirJogada())
        {
            somaCasasAndadas = casasAAndar[0];

            if (casasAAndar[1] < casasAAndar[0])
            {
                somaCasasAndadas = casasAAndar[1];
            }
        }
        else
        {
            somaCasasAndadas = casasAAndar[0] + casasAAndar[1];
        }

        //Ver quantas pedras estão disponiveis para mover
        for (int i = 0; i < 4; i++)
        {
            if (player[0].pedras[i].gameObject.activeSelf && player[0].pedras[i].GetCasaRelativa() != -1 && !player[0].pedras[i].jaMoveuNesteTurno && player[0].pedras[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                qtdPedrasMoveis++;
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[0].pedrasJuntas[i].gameObject.activeSelf && !player[0].pedrasJuntas[i].jaMoveuNesteTurno && player[0].pedrasJuntas[i].GetCasaRelativa() + somaCasasAndadas < 124)
            {
                qtdPedrasMoveis++;
            }
        }

        // Example: dice 6 and 2 with the stone on 10 light cell 18, cell 16 if another stone can
        // take the 2, and cell 12 if another can take the 6.
        if (qtdPedrasMoveis > 1 && casasAAndar[0] != 0 && casasAAndar[1] != 0 && PodeDividirJogada())
        {
            GameObject g;
            if (GetCasaRelativa(pedraSelecionada) + casasAAndar[0] + casasAAndar[1] < 124)
            {
                g = caminhoPlayers[0][cRAtual + casasAAndar[0] + casasAAndar[1]].transform.GetChild(0).gameObject;
                casasDestaques.Add(g);
                g.SetActive(true);
            }

            // Die 0 alone is offered only when another stone can then use die 1.
            if (VerificaSeOutraPedraPodeAndarCasasRestantes(pedraSelecionada, casasAAndar[1]) && GetCasaRelativa(pedraSelecionada) + casasAAndar[0] < 124)
            {
                g = caminhoPlayers[0][cRAtual + casasAAndar[0]].transform.GetChild(0).gameObject;
                casasDestaques.Add(g);
                g.SetActive(true);
            }

            if (VerificaSeOutraPedraPodeAndarCasasRestantes(pedraSelecionada, casasAAndar[0]) && GetCasaRelativa(pedraSelecionada) + casasAAndar[1] < 124)
            {
                g = caminhoPlayers[0][cRAtual + casasAAndar[1]].transform.GetChild(0).gameObject;
                casasDestaques.Add(g);
                g.SetActive(true);
            }
        }
        else
        {
            // The sum of both dice; once one die is spent it is 0, so this is the die that is
            // left.
            GameObject g = caminhoPlayers[0][cRAtual + casasAAndar[0] + casasAAndar[1]].transform.GetChild(0).gameObject;
            casasDestaques.Add(g);
            g.SetActive(true);
        }
    }

    /// <summary>
    /// True if any other active stone or group of the current player, out of the paiol and not yet
    /// moved this turn, stays below 124 after casasRestantes.
    /// </summary>
    private bool VerificaSeOutraPedraPodeAndarCasasRestantes(GameObject p, int casasRestantes)
    {
        for (int i = 0; i < 4; i++)
        {
            if (player[playerTurn].pedras[i].gameObject.activeSelf && player[playerTurn].pedras[i].gameObject != p && player[playerTurn].pedras[i].GetCasaRelativa() != -1 && !player[playerTurn].pedras[i].jaMoveuNesteTurno && player[playerTurn].pedras[i].GetCasaRelativa() + casasRestantes < 124)
            {
                return true;
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && player[playerTurn].pedrasJuntas[i].gameObject != p && !player[playerTurn].pedrasJuntas[i].jaMoveuNesteTurno && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() + casasRestantes < 124)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when every active stone and group is on 123 or later, one step before end cell 124.
    /// </summary>
    private bool VerificaSeTodasAsPedrasEstaoAUmaCasaDaVitoria()
    {
        for (int i = 0; i < 4; i++)
        {
            if (player[playerTurn].pedras[i].gameObject.activeSelf && player[playerTurn].pedras[i].GetCasaRelativa() < 123)
            {
                return false;
            }
        }

        for (int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() < 123)
            {
                return false;
            }
        }

        return true;
    }

    private void PenalizaPlayerComUmTurnoSemJogar(int p)
    {
        player[p].naoJogaUmturno = true;
    }

    /// <summary>
    /// Highlights seat 0's movable stones and turns on their colliders so taps reach them. Near the
    /// end only groups are offered, since VerificaSeJogadorVenceu counts only a group on 124.
    /// </summary>
    private void MostraPedrasQuePodemSerMovidas()
    {
        if (VerificaSeTodasAsPedrasEstaoAUmaCasaDaVitoria())
        {
            //Mostra apenas as pedras juntas
            for (int i = 0; i < 2; i++)
            {
                if (player[0].pedrasJuntas[i].gameObject.activeSelf)
                {
                    player[0].pedrasJuntas[i].Destacar();
                    player[0].pedrasJuntas[i].thisCollider.enabled = true;
                    pedrasDestacadas.Add(player[0].pedrasJuntas[i].gameObject);
                }
            }
        }
        else
        {
            // On a splittable roll the test is the smaller die;
            // MostrarCasasEmQueAPedraSelecionadaPodeSeMover then shows which amounts the chosen
            // stone may take.
            if (PodeDividirJogada())
            {
                int cMAndar = casasAAndar[0];

                if (casasAAndar[1] < casasAAndar[0])
                {
                    cMAndar = casasAAndar[1];
                }

                //Mostra só pedras que podem ser movidas com o menor dos dados
                for (int i = 0; i < 4; i++)
                {
                    if (player[0].pedras[i].gameObject.activeSelf && player[0].pedras[i].GetCasaRelativa() >= 0 && !player[0].pedras[i].jaMoveuNesteTurno && player[0].pedras[i].GetCasaRelativa() + cMAndar < 124)
                    {
                        player[0].pedras[i].Destacar();
                        player[0].pedras[i].thisCollider.enabled = true;
                        pedrasDestacadas.Add(player[0].pedras[i].gameObject);
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    if (player[0].pedrasJuntas[i].gameObject.activeSelf && player[0].pedrasJuntas[i].GetCasaRelativa() >= 0 && !player[0].pedrasJuntas[i].jaMoveuNesteTurno && player[0].pedrasJuntas[i].GetCasaRelativa() + cMAndar < 124)
                    {
                        player[0].pedrasJuntas[i].Destacar();
                        player[0].pedrasJuntas[i].thisCollider.enabled = true;
                        pedrasDestacadas.Add(player[0].pedrasJuntas[i].gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (player[0].pedras[i].gameObject.activeSelf && player[0].pedras[i].GetCasaRelativa() >= 0 && !player[0].pedras[i].jaMoveuNesteTurno && player[0].pedras[i].GetCasaRelativa() + casasAAndar[0] + casasAAndar[1] < 124)
                    {
                        player[0].pedras[i].Destacar();
                        player[0].pedras[i].thisCollider.enabled = true;
                        pedrasDestacadas.Add(player[0].pedras[i].gameObject);
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    Debug.Log(player[0].pedrasJuntas[i].jaMoveuNesteTurno);
                    if (player[0].pedrasJuntas[i].gameObject.activeSelf && player[0].pedrasJuntas[i].GetCasaRelativa() >= 0 && !player[0].pedrasJuntas[i].jaMoveuNesteTurno && player[0].pedrasJuntas[i].GetCasaRelativa() + casasAAndar[0] + casasAAndar[1] < 124)
                    {
                        player[0].pedrasJuntas[i].Destacar();
                        player[0].pedrasJuntas[i].thisCollider.enabled = true;
                        pedrasDestacadas.Add(player[0].pedrasJuntas[i].gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends the turn of the seat on turn. A group on 124 ends the match for its team and parks
    /// turnPart at 10, a value no branch of CanProcedAction handles. Otherwise the seat's moved
    /// flags are cleared and play passes to the next seat (0, 1, 2, 3, then 0) unless jogaNovamente
    /// keeps the seat.
    /// </summary>
    private void PassarTurno()
    {
        if (VerificaSeJogadorVenceu())
        {
            if (playerTurn == 0 || playerTurn == 2)
            {
                ShowEndWindow(true);
            }
            else
            {
                ShowEndWindow(false);
            }
            turnPart = 10;
        }
        else
        {
            turnPart = 0;

            // The moved flags are cleared for the seat that just played, before playerTurn
            // changes.
            for (int i = 0; i < 4; i++)
            {
                player[playerTurn].pedras[i].jaMoveuNesteTurno = false;
            }

            for (int i = 0; i < 2; i++)
            {
                player[playerTurn].pedrasJuntas[i].jaMoveuNesteTurno = false;
            }

            // jogaNovamente is cleared in the next turnPart 0 step, so one double grants one extra
            // turn.
            if (!player[playerTurn].jogaNovamente)
            {
                playerTurn++;

                if (playerTurn > 3)
                {
                    playerTurn = 0;
                }

                // The paiol highlight follows the new seat; a seat that repeats keeps its
                // highlight.
                DestacaPaiol(playerTurn);
            }

            // The help button shown for seat 0's move is hidden when its turn ends.
            if (mostrandoBotaoHelp)
            {
                EsconderBotaoHelp();
            }
        }
    }

    /// <summary>
    /// Only a group on 124 counts as a win; a single stone there does not.
    /// </summary>
    private bool VerificaSeJogadorVenceu()
    {
        for(int i = 0; i < 2; i++)
        {
            if (player[playerTurn].pedrasJuntas[i].gameObject.activeSelf && player[playerTurn].pedrasJuntas[i].GetCasaRelativa() == 124)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Holds turnPart at 10 for 2.5 s of scaled time, then ends the turn.
    /// </summary>
    private IEnumerator PassarVez()
    {
        yield return new WaitForSeconds(2.5f);
        turnPart = -1;
    }

    /// <summary>
    /// The turn state machine, run only with the gate open. A -1 passes the turn once the camera is
    /// on the board, and 0 then runs for the new seat in the same frame: a skipped seat gets a
    /// message and PassarVez, seat 0 the roll prompt, a CPU seat a two-second pause. 1 lets a CPU
    /// seat roll, while seat 0 rolls by tapping, and 2 runs the move check.
    /// </summary>
    void CanProcedAction()
    {
        if (turnPart == -1 && camScript.focadoNoTabuleiro)
        {
            PassarTurno();
        }

        if (turnPart == 0)
        {
            if(camScript.focadoNoTabuleiro)
            {
                if (player[playerTurn].naoJogaUmturno)
                {
                    if(playerTurn == 0)
                    {
                        StartCoroutine(MostrarMensagemTemporáriaConsole("Você não joga este turno",3));
                    }
                    else
                    {
                        if(playerTurn == 1)
                        {
                            StartCoroutine(MostrarMensagemTemporáriaConsole("O oponente 1 não joga este turno",2));
                        }
                        else
                        {
                            if(playerTurn == 2)
                            {
                                StartCoroutine(MostrarMensagemTemporáriaConsole("O seu aliado não joga este turno",2));
                            }
                            else
                            {
                                if(playerTurn == 3)
                                {
                                    StartCoroutine(MostrarMensagemTemporáriaConsole("O oponente 2 não joga este turno",2));
                                }
                            }
                        }
                    }
                    // The skip is used up; turnPart 10 idles until PassarVez sets -1.
                    player[playerTurn].naoJogaUmturno = false;
                    turnPart = 10;

                    StartCoroutine(PassarVez());
                }
                else
                {
                    // Seat 0: the prompt stays until a tap rolls, and jogaNovamente is cleared now
                    // that the extra turn has begun.
                    if (playerTurn == 0 )
                    {
                        StartCoroutine(MostrarMensagemConsole(Textos.toqueRolarDados));

                        if (player[playerTurn].jogaNovamente)
                        {
                            player[playerTurn].jogaNovamente = false;
                        }

                        turnPart = 1;
                    }
                    else
                    {
                        // Every CPU seat waits two seconds through EsperarUmTempo, which keeps the
                        // gate shut, so its roll in turnPart 1 comes only after that pause.
                        if (playerTurn == 1)
                        {
                            if (!player[playerTurn].jogaNovamente)
                            {
                                StartCoroutine(EsperarUmTempo());
                            }
                            else
                            {
                                StartCoroutine(EsperarUmTempo());
                                player[playerTurn].jogaNovamente = false;
                            }
                        }
                        else
                        {
                            if(playerTurn == 2)
                            {
                                if (!player[playerTurn].jogaNovamente)
                                {
                                    StartCoroutine(EsperarUmTempo());
                                }
                                else
                                {
                                    StartCoroutine(EsperarUmTempo());
                                    player[playerTurn].jogaNovamente = false;
                                }
                            }
                            else
                            {
                                if (playerTurn == 3)
                                {
                                    if (!player[playerTurn].jogaNovamente)
                                    {
                                        StartCoroutine(EsperarUmTempo());
                                    }
                                    else
                                    {
                                        StartCoroutine(EsperarUmTempo());
                                        player[playerTurn].jogaNovamente = false;
                                    }
                                }
                            }
                        }

                        turnPart = 1;
                    }
                }
            }
        }
        else
        {
            if(turnPart == 1)
            {
                // The CPU roll starts only once the camera is back on the board.
                if (playerTurn != 0 && camScript.focadoNoTabuleiro)
                {
                    JogaDados();
                }
            }
            else
            {
                if (turnPart == 2)
                {
                    if (camScript.focadoNoTabuleiro)
                    {
                        VerificaSeHaMovimentosASeremFeitos();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Seat 0's background tap rolls only in turnPart 1 and not while the prompt is still fading
    /// in; it then fades the prompt out.
    /// </summary>
    void TurnPartActionBG()
    {
        if(playerTurn != 0)
        {
            return;
        }

        if (turnPart == 1)
        {
            if (mostrandoMensagemDeConsole)
            {
                return;
            }
            else
            {
                JogaDados();
                StartCoroutine(EsconderMensagemConsole());
            }
        }
    }

    /// <summary>
    /// Shows the help panel for tempo seconds of scaled time and keeps the gate shut meanwhile.
    /// </summary>
    private IEnumerator MostrarHelp(float tempo)
    {
        helpAberto = true;
        helpAnim.Play("ShowHelp");
        yield return new WaitForSeconds(tempo);
        helpAnim.Play("HideHelp");
        helpAberto = false;
    }

    /// <summary>
    /// Turns the last roll into stone exits and steps in casasAAndar, then enters the move phase
    /// with turnPart 2. Both entries are cleared first, so a die used up by an exit stays at 0.
    /// </summary>
    void VerificaAcaoComResultadoDosDados()
    {
        turnPart = 2;

        casasAAndar[0] = 0;
        casasAAndar[1] = 0;

        // A double 6 or double 1 grants another turn. Before the first exit it frees three stones
        // and spends both dice. Later it frees two stones if two or more wait in the paiol (both
        // dice spent), one stone plus one die to move if one waits, and leaves both dice to move
        // if none wait.
        if ((valoresCache[0] == 6 && valoresCache[1] == 6) || (valoresCache[0] == 1 && valoresCache[1] == 1))
        {
            player[playerTurn].jogaNovamente = true;

            if (!houvePrimeiraSaida)
            {
                StartCoroutine(SairComPedra(3));
            }
            else
            {
                if (player[playerTurn].GetPedrasNoPaiol() >= 2)
                {
                    //Sai com pedra
                    StartCoroutine(SairComPedra(2));
                }
                else
                {
                    if (player[playerTurn].GetPedrasNoPaiol() == 1)
                    {
                        StartCoroutine(SairComPedra(1));

                        // Example: a double 1 with one stone waiting frees it and leaves
                        // casasAAndar at 1, 0; a double 6 leaves 6, 0.
                        if (valoresCache[0] != 6)
                        {
                            casasAAndar[0] = valoresCache[0];
                            casasAAndar[1] = 0;
                        }
                        else
                        {
                            casasAAndar[0] = valoresCache[1];
                            casasAAndar[1] = 0;
                        }
                    }
                    else
                    {
                        casasAAndar[0] = valoresCache[0];
                        casasAAndar[1] = valoresCache[1];
                    }
                }
            }

            houvePrimeiraSaida = true;
        }
        else
        {
            // A single 6 frees stones and the other die is kept for moving. Example: 6 and 4 with
            // the paiol not empty frees one stone and leaves 4, 0; the first exit of the match
            // frees two.
            if (valoresCache[0] == 6 || valoresCache[1] == 6)
            {
                if (!houvePrimeiraSaida)
                {
                    StartCoroutine(SairComPedra(2));
                    if (valoresCache[0] != 6)
                    {
                        casasAAndar[0] = valoresCache[0];
                        casasAAndar[1] = 0;
                    }
                    else
                    {
                        casasAAndar[0] = valoresCache[1];
                        casasAAndar[1] = 0;
                    }
                }
                else
                {
                    if (player[playerTurn].GetPedrasNoPaiol() >= 1)
                    {
                        //Sai com pedra
                        StartCoroutine(SairComPedra(1));

                        if (valoresCache[0] != 6)
                        {
                            casasAAndar[0] = valoresCache[0];
                            casasAAndar[1] = 0;
                        }
                        else
                        {
                            casasAAndar[0] = valoresCache[1];
                            casasAAndar[1] = 0;
                        }
                    }
                    else
                    {

                        // Empty paiol: the 6 is moved like any other die.
                        casasAAndar[0] = valoresCache[0];
                        casasAAndar[1] = valoresCache[1];
                    }
                }

                houvePrimeiraSaida = true;
            }
            else
            {
                // No 6 and no double: both dice move.
                casasAAndar[0] = valoresCache[0];
                casasAAndar[1] = valoresCache[1];
            }
        }

        // While SairComPedra runs it returns the camera itself; saindoComPedra is already true
        // here, because that coroutine sets it before its first yield.
        if (!saindoComPedra)
        {
            camScript.FocarNoTabuleiro();
        }
    }

    /// <summary>
    /// Glides the camera to the seat's paiol, waits for the glide, frees the stones, gives them 1.4
    /// s, then glides back to the board and clears saindoComPedra.
    /// </summary>
    IEnumerator SairComPedra(int quantidadePedras)
    {
        saindoComPedra = true;

        camScript.FocarNoPaiol(playerTurn);

        while (camScript.focando)
        {
            yield return null;
        }

        player[playerTurn].SairComPedra(quantidadePedras);

        yield return new WaitForSeconds(1.4f);

        camScript.FocarNoTabuleiro();

        saindoComPedra = false;
    }

    /// <summary>
    /// Fades a message in over about 25 steps of 0.02 s, roughly half a second, and leaves it on
    /// screen; TurnPartActionBG later fades it out. The gate stays shut until the fade-in ends.
    /// </summary>
    IEnumerator MostrarMensagemConsole(string mensagem)
    {
        console.gameObject.SetActive(true);
        mostrandoMensagemDeConsole = true;
        boolCanvasOpened = true;

        Color white = Color.white;
        Color black = Color.black;
        float alpha = 0;

        white.a = alpha;
        black.a = alpha;

        console.color = white;
        consoleOutline.effectColor = black;

        console.text = mensagem;

        while (alpha < 1)
        {
            alpha += 0.04f;
            yield return new WaitForSeconds(0.02f);

            white.a = alpha;
            black.a = alpha;

            console.color = white;
            consoleOutline.effectColor = black;
        }

        boolCanvasOpened = false;
        mostrandoMensagemDeConsole = false;
    }

    /// <summary>
    /// Fades the console out at 0.08 alpha per 0.02 s step, about 13 steps, then hides it.
    /// </summary>
    IEnumerator EsconderMensagemConsole()
    {
        console.gameObject.SetActive(true);

        Color white = Color.white;
        Color black = Color.black;
        float alpha = 1;


        while (alpha > 0)
        {
            alpha -= 0.08f;
            yield return new WaitForSeconds(0.02f);

            white.a = alpha;
            black.a = alpha;

            console.color = white;
            consoleOutline.effectColor = black;
        }

        console.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the message flag to keep the gate shut for two seconds without showing anything.
    /// </summary>
    IEnumerator EsperarUmTempo()
    {
        mostrandoMensagemDeConsole = true;

        yield return new WaitForSeconds(2);

        mostrandoMensagemDeConsole = false;
    }

    /// <summary>
    /// Fades in, holds for 1.5 s, fades out and hides the console, in steps of 0.02 s; the gate
    /// stays shut from start to finish.
    /// </summary>
    IEnumerator MostrarMensagemTemporáriaConsole(string mensagem,float tempo)
    {
        mostrandoMensagemDeConsole = true;
        console.gameObject.SetActive(true);

        Color white = Color.white;
        Color black = Color.black;
        float alpha = 0;

        white.a = alpha;
        black.a = alpha;

        console.color = white;
        consoleOutline.effectColor = black;

        console.text = mensagem;

        while (alpha < 1)
        {
            alpha += 0.04f;
            yield return new WaitForSeconds(0.02f);

            white.a = alpha;
            black.a = alpha;

            console.color = white;
            consoleOutline.effectColor = black;
        }

        yield return new WaitForSeconds(1.5f);

        while (alpha > 0)
        {
            alpha -= 0.04f;
            yield return new WaitForSeconds(0.02f);

            white.a = alpha;
            black.a = alpha;

            console.color = white;
            consoleOutline.effectColor = black;
        }

        yield return new WaitForSeconds(0.05f);

        mostrandoMensagemDeConsole = false;
        console.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts a roll: one die when every stone is on 118 or later, else two. Both faces are reset,
    /// the second to the -1 texture when it is not thrown. ChecaRetornoDados then waits for the
    /// values while the camera glides to the dice.
    /// </summary>
    public void JogaDados()
    {
        bool dadosPodemCair1e6 = !VerificaSeTodasAsPedrasEstaoAMenosDeCincoCasasDoFim();

        MostrarValorDado(1, 0);

        if (dadosPodemCair1e6)
        {
            MostrarValorDado(2, 0);
        }
        else
        {
            MostrarValorDado(2, -1);
        }

        // The coroutine runs up to its first yield right away, so the dice are thrown and
        // dadosRolando is set before the camera call below.
        StartCoroutine(ChecaRetornoDados(dadosPodemCair1e6));
        camScript.FocarNosDados(dadosPodemCair1e6);
    }

    /// <summary>
    /// Throws the dice, gives them 0.3 s, then polls each frame until DadosManager reports settled
    /// values and the camera glide has ended. The values are cached and shown, the game is saved,
    /// and the result is acted on.
    /// </summary>
    private IEnumerator ChecaRetornoDados(bool doisDados)
    {
        dm.RolaDados(doisDados);
        dadosRolando = true;

        yield return new WaitForSeconds(0.3f);
        
        while (!dm.ChecaValoresDefinidos())
        {
            yield return null;
        }

        // The glide to the dice started in JogaDados ends before the camera is sent elsewhere.
        while (camScript.focando)
        {
            yield return null;
        }

        int[] valores = dm.EntregaValores();

        valoresCache[0] = valores[0];
        MostrarValorDado(1, valoresCache[0]);
        if (doisDados)
        {
            valoresCache[1] = valores[1];
            MostrarValorDado(2, valoresCache[1]);
        }
        else
        {
            // Only one die was thrown, so entry 1 becomes 0 and later code sees no second die.
            valoresCache[1] = 0;
        }

        dadosRolando = false;
        SaveCurrentGame();

        VerificaAcaoComResultadoDosDados();
    }

    /// <summary>
    /// Shows and hides the help button while keeping mostrandoBotaoHelp in step, since PassarTurno
    /// reads that flag.
    /// </summary>
    private void MostrarBotaoHelp()
    {
        helpAnim.Play("ShowHelpButton");
        mostrandoBotaoHelp = true;
    }

    private void EsconderBotaoHelp()
    {
        helpAnim.Play("HideHelpButton");
        mostrandoBotaoHelp = false;
    }


    /// <summary>
    /// Nothing is saved until a stone has left a paiol. Inactive stones are skipped, since loading
    /// gives a stone in a group the group's cell; an inactive group is saved as -2, no group. The
    /// "e" flag is written last and marks that a save exists.
    /// </summary>
    private void SaveCurrentGame()
    {
        if (!houvePrimeiraSaida)
        {
            return;
        }

        // Keys: p is the seat on turn, tp the turnPart, cor the colours, c0 and c1 the dice left.
        // Per seat i, stone j uses i + "pc" + j and i + "pb" + j, group j uses i + "pjc" + j and i
        // + "pjb" + j, and member k adds "_" + k. Example: seat 2, stone 3's cell goes under
        // "2pc3".
        EncryptedPlayerPrefs.SetInt("p", playerTurn);
        EncryptedPlayerPrefs.SetInt("tp", turnPart);
        EncryptedPlayerPrefs.SetString("cor", PersistenceScript.colorString);

        EncryptedPlayerPrefs.SetInt("c0", casasAAndar[0]);
        EncryptedPlayerPrefs.SetInt("c1", casasAAndar[1]);

        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (!player[i].pedras[j].gameObject.activeSelf)
                {
                    continue;
                }
                // casaRelativaObjetivo is saved, and loading writes it to both casaRelativa and
                // casaRelativaObjetivo, so a stone caught mid-animation resumes settled on its
                // target cell.
                EncryptedPlayerPrefs.SetInt(i + "pc" + j, player[i].pedras[j].casaRelativaObjetivo);
                EncryptedPlayerPrefs.SetInt(i + "pb" + j, player[i].pedras[j].jaMoveuNesteTurno ? 1 : 0);
            }

            for (int j = 0; j < 2; j++)
            {
                if (!player[i].pedrasJuntas[j].gameObject.activeSelf)
                {
                    // -2 is the load's "no group here", so a group that died or merged stays gone.
                    EncryptedPlayerPrefs.SetInt(i + "pjc" + j, -2);
                    continue;
                }
                EncryptedPlayerPrefs.SetInt(i + "pjc" + j, player[i].pedrasJuntas[j].casaRelativaObjetivo);
                EncryptedPlayerPrefs.SetInt(i + "pjb" + j, player[i].pedrasJuntas[j].jaMoveuNesteTurno ? 1 : 0);

                for (int k = 0; k < 4; k++)
                {
                    // Group members are saved by GameObject name. Loading finds them with
                    // GameObject.Find, so stone names must stay unique. Slots past the last member
                    // hold "null", which loading skips, so an earlier, larger group leaves nothing.
                    EncryptedPlayerPrefs.SetString(i + "pjc" + j + "_" + k, k < player[i].pedrasJuntas[j].pedrasJuntas.Count ? player[i].pedrasJuntas[j].pedrasJuntas[k].name : "null");
                }
            }
        }

        EncryptedPlayerPrefs.SetInt("e", 1);
    }

    /// <summary>
    /// Runs in Start after the paths exist. Unless e equals 1 the scene keeps its initial layout. A
    /// missing seat or turn part wipes the save and reloads the gameplay scene.
    /// </summary>
    private void TryToLoadGame()
    {
        int gameExists = EncryptedPlayerPrefs.GetInt("e", -1);

        if(gameExists != 1)
        {
            return;
        }

        // A save is written only after the first exit, so the flag comes back as true.
        houvePrimeiraSaida = true;

        playerTurn = EncryptedPlayerPrefs.GetInt("p", -1);

        if(playerTurn == -1)
        {
            ClearSavedGame();
            SceneManager.LoadScene("gameplay");
        }

        DestacaPaiol(playerTurn);

        turnPart = EncryptedPlayerPrefs.GetInt("tp", -1);

        if(turnPart == -1)
        {
            ClearSavedGame();
            SceneManager.LoadScene("gameplay");
        }

        casasAAndar[0] = EncryptedPlayerPrefs.GetInt("c0", 0);
        casasAAndar[1] = EncryptedPlayerPrefs.GetInt("c1", 0);

        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                // A missing stone key loads as -1.
                int cRB = EncryptedPlayerPrefs.GetInt(i + "pc" + j, -1);
                player[i].pedras[j].casaRelativa = cRB;
                player[i].pedras[j].casaRelativaObjetivo = cRB;

                player[i].pedras[j].MudarPosicaoInstantaneamente();

                // Any other value, such as a missing key, leaves the flag as it is.
                switch (EncryptedPlayerPrefs.GetInt(i + "pb" + j, -1))
                {
                    case 0:
                        player[i].pedras[j].jaMoveuNesteTurno = false;
                        break;
                    case 1:
                        player[i].pedras[j].jaMoveuNesteTurno = true;
                        break;
                }
            }

            for (int j = 0; j < 2; j++)
            {
                // -2, whether saved or missing, leaves the group inactive.
                int cRBJ = EncryptedPlayerPrefs.GetInt(i + "pjc" + j, -2);
                if (cRBJ == -2)
                {
                    continue;
                }
                player[i].pedrasJuntas[j].gameObject.SetActive(true);

                switch (EncryptedPlayerPrefs.GetInt(i + "pjb" + j, -1))
                {
                    case 0:
                        player[i].pedrasJuntas[j].jaMoveuNesteTurno = false;
                        break;
                    case 1:
                        player[i].pedrasJuntas[j].jaMoveuNesteTurno = true;
                        break;
                }

                for (int k = 0; k < 4; k++)
                {
                    string p = EncryptedPlayerPrefs.GetString(i + "pjc" + j + "_" + k, "null");

                    if (p == "null")
                    {
                        continue;
                    }

                    // Members are found by name in the scene, and each takes the group's cell
                    // before AdicionarPedraNoLoad.
                    GameObject pedra = GameObject.Find(p);
                    pedra.GetComponent<PedraScript>().casaRelativa = cRBJ;
                    player[i].pedrasJuntas[j].AdicionarPedraNoLoad(pedra);
                }

                player[i].pedrasJuntas[j].casaRelativa = cRBJ;
                player[i].pedrasJuntas[j].casaRelativaObjetivo = cRBJ;
                player[i].pedrasJuntas[j].MudarPosicaoInstantaneamente();
            }
        }
    }

    /// <summary>
    /// Wipes all PlayerPrefs, the saved match included, but keeps logado (only when it was 1), popp
    /// and v by reading them first and writing them back afterwards.
    /// </summary>
    private void ClearSavedGame()
    {
        int logado = PlayerPrefs.GetInt("logado", -1);
        int ganhouPeloPopp = EncryptedPlayerPrefs.GetInt("popp", 0);
        int vitorias = EncryptedPlayerPrefs.GetInt("v", 0);

        if(logado == 1)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("logado", 1);
        }
        else
        {
            PlayerPrefs.DeleteAll();
        }

        EncryptedPlayerPrefs.SetInt("popp", ganhouPeloPopp);
        EncryptedPlayerPrefs.SetInt("v", vitorias);
    }

    /// <summary>
    /// Adds one to the victory count in v, starting at 1 when none is stored. When the local user
    /// is signed in it reports the new total through Social.ReportScore, and the callback ignores
    /// the result.
    /// </summary>
    private void AdicionarVitoria()
    {
        int vitorias = EncryptedPlayerPrefs.GetInt("v", -1);

        if(vitorias != -1)
        {
            EncryptedPlayerPrefs.SetInt("v", EncryptedPlayerPrefs.GetInt("v", -1) + 1);

            if (Social.localUser.authenticated)
            {
                Social.ReportScore(EncryptedPlayerPrefs.GetInt("v", -1), "LEADERBOARD_ID", success => { });
            }
        }
        else
        {
            EncryptedPlayerPrefs.SetInt("v", 1);

            if (Social.localUser.authenticated)
            {
                Social.ReportScore(EncryptedPlayerPrefs.GetInt("v", 1), "LEADERBOARD_ID", success => { });
            }
        }
    }
}
