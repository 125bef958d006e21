/*
 * Builds the gameplay scene in code and registers it, with an empty menu, under Engine scene
 * names. Engine.LoadScene runs the builder while building is set, so components added here are
 * awoken only after the whole scene exists. BuildGameplay creates the objects the game scripts
 * expect and wires them into fields of TurnosManager, DadosManager, SoundManager, CameraZoomScript
 * and the players, using SetPrivate where a field is private. Board geometry comes from a few
 * fixed tables: CellPosition maps each of the 152 Grid children to a point around BoardCentre, and
 * Ring walks a square ring corner by corner. Small helpers make the repeated shapes: tappable
 * layer-8 objects, highlights, buttons with idle and touched clips, and pieces with a hidden
 * highlight child.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes that Unity would load, built in code. Art is blank: textures, sprites and materials
/// are named placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Centre of the board: the middle of the four paiols that CameraZoomScript glides to.
    /// </summary>
    static readonly Vector2 BoardCentre = new Vector2(-10.225f, -0.09f);

    /// <summary>
    /// Per player: the paiol (CameraZoomScript.FocarNoPaiolCoRoutine), the board corner it faces,
    /// and the direction of the ring's side that starts at that corner.
    /// </summary>
    static readonly Vector2[] Paiols = { new Vector2(7.12f, -17.29f), new Vector2(7.12f, 17.11f), new Vector2(-27.57f, 17.11f), new Vector2(-27.57f, -17.29f) };
    /// <summary>
    /// Corners and Sides are indexed together: corner k scaled by a half-size is where side k of a
    /// ring begins, and Sides[k] runs along it, so (1,-1) goes with up and (1,1) with left, and so
    /// on round the square.
    /// </summary>
    static readonly Vector2[] Corners = { new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, -1) };
    static readonly Vector2[] Sides = { Vector2.up, Vector2.left, Vector2.down, Vector2.right };

    /// <summary>
    /// Colour names by player index, used only to name sprites.
    /// </summary>
    static readonly string[] Colours = { "preto", "verde", "azul", "vermelho" };

    public static void Register()
    {
        // Registering only stores the builder; nothing is built until Engine.LoadScene is called
        // with this name.
        Engine.RegisterScene("gameplay", BuildGameplay);
        // The menu's code is not part of this project.
        Engine.RegisterScene("menu", () => { });
    }

    static void BuildGameplay()
    {
        // The three managers share this object, and Commands.Show finds the board through this
        // exact name.
        GameObject gameManager = new GameObject("GameManager");
        TurnosManager tm = gameManager.AddComponent<TurnosManager>();
        DadosManager dm = gameManager.AddComponent<DadosManager>();
        SoundManager sm = gameManager.AddComponent<SoundManager>();
        // Each sound is an AudioSource on its own child of GameManager, named after the sound.
        sm.dados = new[] { Sound(gameManager, "SomDado1"), Sound(gameManager, "SomDado2"), Sound(gameManager, "SomDado3") };
        sm.pedraDeslizando = Sound(gameManager, "SomPedraDeslizando");
        sm.pedraMatando = Sound(gameManager, "SomPedraMatando");
        sm.fogosArtificio = Sound(gameManager, "SomFogosArtificio");
        sm.caveira = Sound(gameManager, "SomCaveira");
        sm.perder = Sound(gameManager, "SomPerder");
        sm.juntarPedras = Sound(gameManager, "SomJuntarPedras");

        // Looking down: screen right is +x, screen up is +z. Its children stay on screen:
        // local x is world x, local y is world z, local z is down.
        GameObject camObject = Obj("Main Camera", null, new Vector3(0, 40, 0));
        // The MainCamera tag is what makes this camera Camera.main, which Commands uses to turn
        // world positions into touch pixels.
        camObject.tag = "MainCamera";
        // A 90-degree turn about x points the camera straight down.
        camObject.transform.rotation = Quaternion.Euler(90, 0, 0);
        Camera cam = camObject.AddComponent<Camera>();
        cam.orthographic = true;
        // An orthographic size of 21 shows 42 world units from the bottom of the screen to the
        // top.
        cam.orthographicSize = 21;
        CameraZoomScript camScript = camObject.AddComponent<CameraZoomScript>();
        // Smaller local z is nearer the camera: the splash (1) covers the windows (4), the windows
        // cover the buttons (5), and the fireworks background (10) lies behind them all.
        Transform ui = camObject.transform;
        tm.mainCamCam = cam;
        tm.camScript = camScript;

        GameObject mesa = Obj("Mesa", null, Vector3.zero);
        // The collider is a slab 74 by 42 whose top face is at y 0, the plane where the dice rest.
        mesa.tag = "Tabuleiro";
        tm.mesaRenderer = mesa.AddComponent<MeshRenderer>();
        tm.mesasMateriais = new[] { new Material { name = "mesa0" } };
        BoxCollider mesaCollider = mesa.AddComponent<BoxCollider>();
        mesaCollider.center = new Vector3(0, -1, 0);
        mesaCollider.size = new Vector3(74, 2, 42);

        // This tappable box sits below the board and every piece and reaches far past the screen's
        // edges.
        Tappable(Obj("bgCollider", null, new Vector3(0, -3, 0)), new Vector3(200, 1, 200));

        GameObject grid = new GameObject("Grid");
        Material destaqueMat = new Material { name = "destaque" };
        // CellPosition places each child by its index, so the order of creation fixes which index
        // is which cell.
        for (int i = 0; i < 152; i++)
        {
            GameObject cell = Obj("Casa" + i, grid.transform, CellPosition(i));
            // Above the stones: a lit cell where a stone stands is tapped as the cell.
            GameObject destaque = Obj("Destaque", cell.transform, new Vector3(0, 0.6f, 0));
            Tappable(destaque, new Vector3(1.2f, 0.1f, 1.2f));
            Highlight(destaque, destaqueMat);
            // Cell highlights start inactive; Commands.Show lists the active ones as taps.
            destaque.SetActive(false);
        }

        // Buttons along the right edge of the screen.
        Material helpMat = new Material { name = "help" };
        Button("HelpButton", ui, new Vector3(33, 15, 5), helpMat);
        // Each button material starts on the first texture of its list; TurnosManager receives
        // both the list and the material.
        tm.velocidadeButtonTexs = Textures("velocidade1x", "velocidade2x", "velocidade3x");
        tm.velocidadeButtonMat = new Material { name = "velocidade", mainTexture = tm.velocidadeButtonTexs[0] };
        Button("VelocidadeButton", ui, new Vector3(33, 9, 5), tm.velocidadeButtonMat);
        tm.soundButtonTexs = Textures("somLigado", "somDesligado");
        tm.soundButtonMat = new Material { name = "som", mainTexture = tm.soundButtonTexs[0] };
        Button("SoundButton", ui, new Vector3(33, 3, 5), tm.soundButtonMat);
        tm.voltarButton = Button("VoltarButton", ui, new Vector3(33, -15, 5), new Material { name = "voltar" });

        GameObject help = new GameObject("help");
        Animation helpAnim = help.AddComponent<Animation>();
        // AddClip makes clips that are empty apart from their length and at most one end event, so
        // these animations only take time.
        AddClip(helpAnim, "ShowHelp", 0.3f);
        AddClip(helpAnim, "HideHelp", 0.3f);
        AddClip(helpAnim, "ShowHelpButton", 0.3f);
        AddClip(helpAnim, "HideHelpButton", 0.3f);
        tm.helpAnim = helpAnim;
        tm.helpText = help.AddComponent<GUIText>();
        tm.helpText.text = Textos.toqueRolarDados;
        help.AddComponent<HelpText>();
        // FontSize keeps its GUIText in a private field, which is set here by reflection.
        SetPrivate(help.AddComponent<FontSize>(), "_guiText", tm.helpText);

        GameObject console = new GameObject("console");
        tm.console = console.AddComponent<Text>();
        tm.consoleOutline = console.AddComponent<Outline>();
        // The console starts inactive, and Commands.Show prints it only while it is active.
        console.SetActive(false);

        // The two arrays are parallel and follow player index order 0..3.
        string[] playerTexts = { "Você", "Oponente 1", "Aliado", "Oponente 2" };
        string[] playerTextNames = { "TextoVoce", "TextoOponente1", "TextoAliado", "TextoOponente2" };
        tm.textosPlayers = new Text[4];
        for (int i = 0; i < 4; i++)
        {
            tm.textosPlayers[i] = new GameObject(playerTextNames[i]).AddComponent<Text>();
            tm.textosPlayers[i].text = playerTexts[i];
        }

        Material windowButtonMat = new Material { name = "botaoJanela" };
        GameObject exitWindow = Obj("exitWindow", ui, new Vector3(0, 0, 4));
        exitWindow.AddComponent<GUIText>().text = "Deseja sair do jogo?";
        Button("SimButton", exitWindow.transform, new Vector3(-5, -4, 0), windowButtonMat);
        Button("NaoButton", exitWindow.transform, new Vector3(5, -4, 0), windowButtonMat);
        // Each window is built with its buttons and then hidden as a whole, since deactivating the
        // parent also takes its children out of the hierarchy.
        exitWindow.SetActive(false);
        tm.exitWindow = exitWindow;

        GameObject endGameWindow = Obj("endGameWindow", ui, new Vector3(0, 0, 4));
        AddClip(endGameWindow.AddComponent<Animation>(), "ShowEndGameWindow", 0.5f);
        tm.endGameWindowText = Obj("EndGameText", endGameWindow.transform, new Vector3(0, 4, 0)).AddComponent<GUIText>();
        Button("NovoJogoButton", endGameWindow.transform, new Vector3(-5, -4, 0), windowButtonMat);
        Button("MenuButton", endGameWindow.transform, new Vector3(5, -4, 0), windowButtonMat);
        endGameWindow.SetActive(false);
        tm.endGameWindow = endGameWindow;

        GameObject blackFade = new GameObject("BlackFade");
        blackFade.AddComponent<BlackFade>();
        Animation fade = blackFade.AddComponent<Animation>();
        // ClarearTela is the default clip. Each Load clip ends with an event calling the named
        // method, so LoadMainMenu calls LoadMainMenuScene after 1 s.
        fade.clip = AddClip(fade, "ClarearTela", 0.5f);
        AddClip(fade, "EscurecerTela", 0.5f);
        AddClip(fade, "LoadGameScene", 1f, "LoadGameScene");
        AddClip(fade, "LoadMainMenu", 1f, "LoadMainMenuScene");

        GameObject fireworksBackground = Obj("fireWorksBlackBackground", ui, new Vector3(0, 0, 10));
        fireworksBackground.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "fundoPreto", color = Color.black };
        fireworksBackground.SetActive(false);
        tm.fireWorksBlackBackground = fireworksBackground;
        // CreatePrefab makes an asset outside the scene, so this object is never activated itself
        // and serves only as something to clone.
        GameObject fireworks = Engine.CreatePrefab("Fireworks");
        fireworks.AddComponent<AutodestroyInSeconds>();
        tm.fireworksPrefab = fireworks;

        tm.spritesPaiois = new Sprite[4];
        tm.spriteRendererPaiois = new SpriteRenderer[4];
        tm.paiolDestaques = new GameObject[4];
        Material paiolDestaqueMat = new Material { name = "paiolDestaque" };
        // Everything here is indexed by player: the paiol's sprite renderer at height 0.1, with
        // its highlight just above it at 0.15.
        for (int p = 0; p < 4; p++)
        {
            tm.spritesPaiois[p] = new Sprite { name = "paiol_" + Colours[p] };
            tm.spriteRendererPaiois[p] = Obj("Paiol" + p, null, OnBoard(Paiols[p], 0.1f)).AddComponent<SpriteRenderer>();
            GameObject paiolDestaque = Obj("PaiolDestaque" + p, null, OnBoard(Paiols[p], 0.15f));
            Highlight(paiolDestaque, paiolDestaqueMat);
            // Player 0 starts a new match, so the scene starts with its paiol lit.
            paiolDestaque.SetActive(p == 0);
            tm.paiolDestaques[p] = paiolDestaque;
        }

        // Four sprites per colour: a single stone, then stacks of 2, 3 and 4.
        tm.spritesPedras = new Sprite[16];
        // i / 4 picks the colour and i % 4 + 1 the count, so i = 6 gives "pedra_verde_3".
        for (int i = 0; i < 16; i++)
        {
            tm.spritesPedras[i] = new Sprite { name = "pedra_" + Colours[i / 4] + "_" + (i % 4 + 1) };
        }

        // Offsets of a player's four stones around its paiol, 0.8 units each way.
        Vector2[] paiolPlaces = { new Vector2(-0.8f, -0.8f), new Vector2(0.8f, -0.8f), new Vector2(-0.8f, 0.8f), new Vector2(0.8f, 0.8f) };
        tm.spriteRendererPedras = new SpriteRenderer[16];
        tm.player = new PlayerScript[4];
        for (int p = 0; p < 4; p++)
        {
            GameObject playerObject = new GameObject("Player" + p);
            PlayerScript ps = playerObject.AddComponent<PlayerScript>();
            ps.pedras = new PedraScript[4];
            ps.pedrasJuntas = new PedrasJuntasScript[2];
            ps.pedrasAJuntarem = new List<Transform>();
            tm.player[p] = ps;

            for (int j = 0; j < 4; j++)
            {
                // Names are one-based: player index 1, stone index 2 becomes Pedra3P2, tagged
                // PedraP2, and its renderer goes in slot p * 4 + j = 6.
                GameObject stone = Piece("Pedra" + (j + 1) + "P" + (p + 1), "PedraP" + (p + 1), playerObject.transform, OnBoard(Paiols[p] + paiolPlaces[j], 0.3f));
                tm.spriteRendererPedras[p * 4 + j] = stone.GetComponent<SpriteRenderer>();
                ps.pedras[j] = stone.AddComponent<PedraScript>();
                // Child 0 is the DestaquePedra highlight that Piece creates as the only child.
                ps.pedras[j].destaque = stone.transform.GetChild(0).gameObject;
            }

            for (int k = 0; k < 2; k++)
            {
                // Two stacks per player wait inactive at the paiol until stones are merged into
                // them.
                GameObject stack = Piece("PedrasJuntas" + (k + 1) + "P" + (p + 1), "PedraP" + (p + 1) + "Junta", playerObject.transform, OnBoard(Paiols[p], 0.3f));
                ps.pedrasJuntas[k] = stack.AddComponent<PedrasJuntasScript>();
                ps.pedrasJuntas[k].destaque = stack.transform.GetChild(0).gameObject;
                stack.SetActive(false);
            }
        }

        // Dice: valor v on the face whose touching the board shows 7 - v on top.
        Vector3[] faces = { Vector3.up, Vector3.right, Vector3.forward, Vector3.back, Vector3.left, Vector3.down };
        GameObject[] dados = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            // The dice start either side of the origin, half a unit up, so each unit cube rests on
            // the board top at y 0.
            GameObject dado = Obj("Dado" + (i + 1), null, new Vector3(i == 0 ? -2 : 2, 0.5f, 0));
            // DadoScript throws with an impulse of 31: at mass 5 a die leaves at 6.2 units/s at most,
            // stays well below the camera and rests within a few seconds.
            dado.AddComponent<Rigidbody>().mass = 5;
            dado.AddComponent<BoxCollider>().size = Vector3.one;
            dado.AddComponent<DadoScript>().alturaLancamento = 5;
            for (int v = 1; v <= 6; v++)
            {
                // Opposite faces sum to 7: up 1 and down 6, right 2 and left 5, forward 3 and back
                // 4.
                GameObject face = Obj("Face" + v, dado.transform, faces[v - 1] * 0.5f);
                BoxCollider faceCollider = face.AddComponent<BoxCollider>();
                faceCollider.isTrigger = true;
                faceCollider.size = new Vector3(0.2f, 0.2f, 0.2f);
                face.AddComponent<DadoValorScript>().valor = v;
            }
            dados[i] = dado;
        }
        dm.dados = dados;
        camScript.dados = new[] { dados[0].transform, dados[1].transform };

        tm.valorDado1Text = DiceLabel("ValorDado1Text", dados[0].transform, cam);
        tm.valorDado2Text = DiceLabel("ValorDado2Text", dados[1].transform, cam);
        // Indices 0..5 hold faces 1..6, index 6 is "rolando" and index 7 is "vazio", which both
        // readouts show at start.
        tm.numsTexs = Textures("num1", "num2", "num3", "num4", "num5", "num6", "rolando", "vazio");
        tm.dado1ValorMat = new Material { name = "valorDado1", mainTexture = tm.numsTexs[7] };
        tm.dado2ValorMat = new Material { name = "valorDado2", mainTexture = tm.numsTexs[7] };
        Obj("ValorDado1", ui, new Vector3(27, -9, 5)).AddComponent<MeshRenderer>().sharedMaterial = tm.dado1ValorMat;
        Obj("ValorDado2", ui, new Vector3(33, -9, 5)).AddComponent<MeshRenderer>().sharedMaterial = tm.dado2ValorMat;

        GameObject reward = Obj("RewardButton", ui, new Vector3(-33, -15, 5));
        reward.AddComponent<Reward_UI>();
        reward.AddComponent<UnityAdd_controller>();

        GameObject splash = Obj("Splash", ui, new Vector3(0, 0, 1));
        splash.AddComponent<DesactiveSelf>();
        Animation splashAnim = splash.AddComponent<Animation>();
        // The splash clip calls InstantDesactiveSelf when it ends at 1.5 s.
        splashAnim.clip = AddClip(splashAnim, "Splash", 1.5f, "InstantDesactiveSelf");
    }

    /// <summary>
    /// Grid child i: 0..71 the outer ring (players start at its corners 0, 18, 36, 54), 73..119 and
    /// 129 the inner ring (entered at its corners 73, 85, 97, 109), and on each player's diagonal the
    /// entry cell between the rings (72, 127, 128, 126) and the final stretch toward the centre
    /// (120.., 136.., 130.., 142.., then 148..151).
    /// </summary>
    static Vector3 CellPosition(int i)
    {
        // Both tables are indexed by player, like Corners.
        int[] entries = { 72, 127, 128, 126 };
        int[] stretches = { 120, 136, 130, 142 };
        Vector2 p = Vector2.zero;

        if (i < 72)
        {
            // The outer ring has 18 cells a side around half-size 15, about 1.67 units apart. Cell
            // 0 is at corner (15, -15) from the centre and cell 18 at (15, 15).
            p = Ring(i, 18, 15f);
        }
        else if (i >= 73 && i <= 119)
        {
            // The inner ring has 12 cells a side around half-size 10, offset by 73, so index 119
            // is ring cell 46.
            p = Ring(i - 73, 12, 10f);
        }
        else if (i == 129)
        {
            // Cell 129 takes the inner ring's last place, 47, which comes right after 119.
            p = Ring(47, 12, 10f);
        }
        else if (i >= 148)
        {
            // Cells 148..151 sit 1.25 units out on the four diagonals, one per player, just inside
            // each final stretch.
            p = Corners[i - 148] * 1.25f;
        }
        else
        {
            for (int k = 0; k < 4; k++)
            {
                if (i == entries[k])
                {
                    // The entry cell lies 12.5 along its diagonal, between the outer ring's corner
                    // at 15 and the inner ring's corner at 10.
                    p = Corners[k] * 12.5f;
                }
                else if (i >= stretches[k] && i < stretches[k] + 6)
                {
                    // Stretch cells step inward from the inner corner by 1.25 each. For player 0,
                    // cell 120 is at 8.75 along the diagonal and 125 at 2.5, and then 148 follows
                    // at 1.25.
                    p = Corners[k] * (10f - 1.25f * (i - stretches[k] + 1));
                }
            }
        }

        // The offset is moved onto BoardCentre and laid on the board plane at height 0.
        return OnBoard(BoardCentre + p, 0f);
    }

    /// <summary>
    /// Cell k of a square ring of perSide cells a side, from corner 0, counter-clockwise on screen.
    /// </summary>
    static Vector2 Ring(int k, int perSide, float half)
    {
        // side is the quarter of the ring that k falls in, and the cell moves from that corner
        // along Sides[side] in steps of 2 * half / perSide. For k = 20, perSide 18 and half 15:
        // side 1, corner (15, 15), then 2 steps of 1.67 to the left, giving (11.67, 15).
        int side = k / perSide;
        return Corners[side] * half + Sides[side] * (k % perSide * 2f * half / perSide);
    }

    static Vector3 OnBoard(Vector2 p, float y)
    {
        // 2D x stays world x, 2D y becomes world z, and y is the height.
        return new Vector3(p.x, y, p.y);
    }

    static GameObject Obj(string name, Transform parent, Vector3 localPosition)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
        {
            // worldPositionStays is false, so the local position set next stays relative to the
            // parent.
            g.transform.SetParent(parent, false);
        }
        g.transform.localPosition = localPosition;
        return g;
    }

    /// <summary>
    /// On layer 8, the only one TurnosManager's raycast sees.
    /// </summary>
    static void Tappable(GameObject g, Vector3 size)
    {
        g.layer = 8;
        BoxCollider c = g.AddComponent<BoxCollider>();
        // As a trigger, the box takes part in no collisions.
        c.isTrigger = true;
        c.size = size;
    }

    static void Highlight(GameObject g, Material material)
    {
        g.AddComponent<MeshRenderer>().sharedMaterial = material;
        HighLightScript h = g.AddComponent<HighLightScript>();
        h.Speed = 1;
        h.OffsetLoop = 1;
    }

    static GameObject Button(string name, Transform parent, Vector3 localPosition, Material material)
    {
        GameObject b = Obj(name, parent, localPosition);
        // Buttons are 4 by 4 targets, larger than pieces and cells, which are 1.2 by 1.2.
        Tappable(b, new Vector3(4, 4, 1));
        b.AddComponent<MeshRenderer>().sharedMaterial = material;
        Animation a = b.AddComponent<Animation>();
        // ButtonIdle is the default clip, and ButtonTouched is added alongside it.
        a.clip = AddClip(a, "ButtonIdle", 0.2f);
        AddClip(a, "ButtonTouched", 0.2f);
        return b;
    }

    /// <summary>
    /// A stone or stack: a tappable sprite with an inactive highlight child "DestaquePedra".
    /// </summary>
    static GameObject Piece(string name, string tag, Transform parent, Vector3 position)
    {
        GameObject g = Obj(name, parent, position);
        g.tag = tag;
        Tappable(g, new Vector3(1.2f, 0.2f, 1.2f));
        g.AddComponent<SpriteRenderer>();
        // The highlight sits just below its piece's sprite.
        GameObject destaque = Obj("DestaquePedra", g.transform, new Vector3(0, -0.05f, 0));
        destaque.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "destaquePedra" };
        destaque.SetActive(false);
        return g;
    }

    static GUIText DiceLabel(string name, Transform dado, Camera cam)
    {
        GameObject g = new GameObject(name);
        GUIText text = g.AddComponent<GUIText>();
        // The follower gets the die through a public field, while the camera and the label go into
        // two private fields.
        TresDtoGUITextPosDynamic follow = g.AddComponent<TresDtoGUITextPosDynamic>();
        follow.gameObjectReference = dado;
        SetPrivate(follow, "_mainCamera", cam);
        SetPrivate(follow, "_guiText", text);
        return text;
    }

    static AudioSource Sound(GameObject owner, string name)
    {
        return Obj(name, owner.transform, Vector3.zero).AddComponent<AudioSource>();
    }

    static Texture[] Textures(params string[] names)
    {
        Texture[] t = new Texture[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            t[i] = new Texture { name = names[i] };
        }
        return t;
    }

    static AnimationClip AddClip(Animation a, string name, float length, string eventName = null)
    {
        // An optional event named eventName fires at the very end of the clip.
        AnimationClip clip = new AnimationClip { length = length };
        if (eventName != null)
        {
            clip.AddEvent(new AnimationEvent { functionName = eventName, time = length });
        }
        a.AddClip(clip, name);
        return clip;
    }

    /// <summary>
    /// Sets a private [SerializeField], as Unity's inspector would.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
    {
        // GetField gives null for a name that does not exist, so a misspelt field throws here
        // while the scene is being built.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}
