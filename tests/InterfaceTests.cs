/*
 * Drives the gameplay scene's interface through Partida's text commands (tap, wait, back, pinch,
 * drag, ad). It checks the outcome on live objects, such as TurnosManager's materials,
 * Time.timeScale and the main camera, and on the log lines gathered in Partida.Saida. Each test
 * calls Partida.Apagar, may then write a save with Partida.Salvar or SalvarGrupo, and only after
 * that calls Partida.Iniciar, whose TurnosManager the asserts read. Timing comes from "wait N"
 * commands and from Partida.Esperar, which takes a condition and a limit in seconds and whose
 * result is asserted true. Every test ends with Partida.SemExcecoes.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>
/// The buttons, windows, camera, sounds, rewarded ad and small scripts, each driven through the
/// host's commands.
/// </summary>
public class InterfaceTests
{
    /// <summary>
    /// Fetches the Animation on a named scene object; the tests use it for BlackFade, whose clips
    /// carry the screen fades and the scene changes.
    /// </summary>
    static Animation Anim(string nome) => Partida.Objeto(nome).GetComponent<Animation>();

    /// <summary>
    /// An object counts as alive only while Engine.Objects still lists it, which lets PecasPequenas
    /// see when a destroyed object is gone.
    /// </summary>
    static bool Vivo(GameObject g) => Engine.Objects.Contains(g);

    /// <summary>1x → 2x → 3x → 1x: Time.timeScale and the button texture.</summary>
    [Fact]
    public void BotaoVelocidadeAlternaUmDoisTresVezes()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(1);
        // Three taps walk the cycle from 1x: the first gives 2, the second 3 and the third wraps
        // back to 1, and the texture name follows as velocidade2x, velocidade3x, velocidade1x.
        foreach (int v in new[] { 2, 3, 1 })
        {
            Partida.Cmd("tap VelocidadeButton");
            Assert.Equal(v, Time.timeScale);
            Assert.Equal("velocidade" + v + "x", tm.velocidadeButtonMat.mainTexture.name);
        }
        Partida.SemExcecoes();
    }

    /// <summary>Muted, a throw is silent; a second tap unmutes.</summary>
    [Fact]
    public void BotaoSomSilenciaOsDadosEReligaOSom()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(9);
        Partida.Cmd("tap SoundButton");
        Assert.False(SoundManager.soundOn);
        Assert.Equal("somDesligado", tm.soundButtonMat.mainTexture.name);

        // The throw comes 3 s in, once the roll prompt is up. Waiting for dado1 to read num1 shows
        // the dice have finished, so the absence of any play line covers the whole throw.
        Partida.Cmd("wait 3", "tap bgCollider");
        Assert.True(Partida.Esperar(() => tm.dado1ValorMat.mainTexture.name == "num1", 15));
        Assert.DoesNotContain(Partida.Saida, l => l.StartsWith("[sound] play"));

        Partida.Cmd("tap SoundButton");
        Assert.True(SoundManager.soundOn);
        Assert.Equal("somLigado", tm.soundButtonMat.mainTexture.name);
        Partida.SemExcecoes();
    }

    /// <summary>Help shows, holds the throw for 5 s, then hides.</summary>
    [Fact]
    public void BotaoHelpMostraBloqueiaEEscondeEmCincoSegundos()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(1);
        // Help is opened 3 s after start, so its 5 s hold runs until about 8 s.
        Partida.Cmd("wait 3", "tap HelpButton");
        Assert.True(tm.helpAnim.IsPlaying("ShowHelp"));

        // At 4.5 s after the help tap the dice texture still reads vazio, so the bgCollider tap
        // during help started no throw, and HideHelp has not begun yet.
        Partida.Cmd("wait 1", "tap bgCollider", "wait 3.5");
        Assert.Equal("vazio", tm.dado1ValorMat.mainTexture.name);
        Assert.False(tm.helpAnim.IsPlaying("HideHelp"));

        // HideHelp must start within the next second, so the hold ends between 4.5 and 5.5 s after
        // the tap; a tap after that does throw and the texture becomes rolando.
        Assert.True(Partida.Esperar(() => tm.helpAnim.IsPlaying("HideHelp"), 1));
        Partida.Cmd("wait 0.5", "tap bgCollider");
        Assert.Equal("rolando", tm.dado1ValorMat.mainTexture.name);
        Partida.SemExcecoes();
    }

    /// <summary>Back opens the exit window; Não gives back the prompt, whether it was fading in or shown.</summary>
    [Fact]
    public void JanelaDeSaidaAbreComVoltarFechaComNaoESaiComSim()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(1);
        // Back is pressed at 0.2 s, while the prompt is still fading in: the window opens, the
        // console hides and BlackFade plays EscurecerTela.
        Partida.Cmd("wait 0.2", "back");
        Assert.True(tm.exitWindow.activeSelf);
        Assert.False(tm.console.gameObject.activeSelf);
        Assert.True(Anim("BlackFade").IsPlaying("EscurecerTela"));

        Partida.Cmd("tap NaoButton");
        Assert.False(tm.exitWindow.activeSelf);
        Assert.True(tm.console.gameObject.activeSelf);
        Assert.True(Anim("BlackFade").IsPlaying("ClarearTela"));

        // The same close 3 s later, with the prompt fully shown, must also give the console back.
        Partida.Cmd("wait 3", "back", "tap NaoButton");
        Assert.True(tm.console.gameObject.activeSelf);

        // Sim loads the menu at once: the load line is logged and Engine.SceneName changes.
        Partida.Cmd("back", "tap SimButton");
        Assert.Contains("[scene] load menu", Partida.Saida);
        Assert.Equal("menu", Engine.SceneName);
        Partida.SemExcecoes();
    }

    /// <summary>After a real win, each end-window button loads its scene through BlackFade's clip event.</summary>
    [Fact]
    public void JanelaDeFimNovoJogoRecarregaEMenuSai()
    {
        // Each tuple is a button, the BlackFade clip it must start, and the scene that is finally
        // loaded; Apagar and Iniciar run inside the loop, once per button.
        foreach (var (botao, clipe, cena) in new[] { ("NovoJogoButton", "LoadGameScene", "gameplay"), ("MenuButton", "LoadMainMenu", "menu") })
        {
            Partida.Apagar();
            Partida.Salvar(0, 0);
            // All four player-0 stones are saved as one group at relative cell 123, one short of
            // the last path index 124, so the throw under Iniciar(9) can finish the match.
            Partida.SalvarGrupo(0, 0, 123, "Pedra1P1", "Pedra2P1", "Pedra3P1", "Pedra4P1");
            TurnosManager tm = Partida.Iniciar(9);
            Partida.Cmd("wait 3", "tap bgCollider");
            Assert.True(Partida.Esperar(() => Partida.Grupo("PedrasJuntas1P1").destaque.activeSelf, 15));
            // Tapping the group and then the first lit cell makes the winning move.
            Partida.Cmd("tap PedrasJuntas1P1", "tap Destaque 0");
            Assert.True(Partida.Esperar(() => tm.endGameWindow.activeSelf, 12));

            Partida.Cmd("tap " + botao);
            Assert.True(Anim("BlackFade").IsPlaying(clipe));
            // Right after the tap exactly one scene-load line is in Saida. Only after 1.1 s is the
            // last one compared with the chosen scene, once the clip has had time to run.
            Assert.Single(Partida.Saida, l => l.StartsWith("[scene] load"));
            Partida.Cmd("wait 1.1");
            Assert.Equal("[scene] load " + cena, Partida.Saida.Last(l => l.StartsWith("[scene] load")));
            Assert.Equal(cena, Engine.SceneName);
            // Pedra1P1 is found only when gameplay was loaded again; after the menu it is absent.
            Assert.Equal(cena == "gameplay", GameObject.Find("Pedra1P1") != null);
            Partida.SemExcecoes();
        }
    }

    /// <summary>Pinch (0.25 per pixel, 7..21) and pan (0.25 per pixel, x ±12, z ±15), done while the prompt fades in.</summary>
    [Fact]
    public void CameraPinchEArrastarLimitados()
    {
        Partida.Apagar();
        Partida.Iniciar(1);
        Camera cam = Camera.main;
        // The size starts at 21. Pinch 20 gives 21 - 20 × 0.25 = 16. Pinch 200 would give 16 - 50
        // and stops at 7. Pinch -200 would give 57 and stops at 21.
        Partida.Cmd("pinch 20");
        Assert.Equal(16f, cam.orthographicSize, 3);
        Partida.Cmd("pinch 200");
        Assert.Equal(7f, cam.orthographicSize, 3);
        Partida.Cmd("pinch -200");
        Assert.Equal(21f, cam.orthographicSize, 3);

        // The camera starts at x 0, z 0 and moves against the drag: drag 20 -8 gives x = -5 and z
        // = 2. The next drag would reach x -30, z -23 and is clamped to -12, -15. The last would
        // reach 38, 35 and is clamped to 12, 15. Height stays 40.
        Partida.Cmd("drag 20 -8");
        Assert.Equal(new Vector3(-5, 40, 2), cam.transform.position);
        Partida.Cmd("drag 100 100");
        Assert.Equal(new Vector3(-12, 40, -15), cam.transform.position);
        Partida.Cmd("drag -200 -200");
        Assert.Equal(new Vector3(12, 40, 15), cam.transform.position);
        Partida.SemExcecoes();
    }

    /// <summary>Dice impacts by speed; a stone leaving the paiol slides with sound; muted, a move is silent.</summary>
    [Fact]
    public void SonsDosDadosPelaVelocidadeEDeslizarSoComSom()
    {
        Partida.Apagar();
        // With Pedra1P1 saved at 10, the throw under Iniciar(13) takes Pedra2P1 out of the paiol,
        // and that is when the sliding sound must play.
        Partida.Salvar(0, 0, ("0pc0", 10));
        Partida.Iniciar(13);
        Partida.Cmd("wait 3", "tap bgCollider");
        PedraScript saindo = Partida.Pedra("Pedra2P1"), pedra = Partida.Pedra("Pedra1P1");
        Assert.True(Partida.Esperar(() => saindo.inTransition, 15));
        Assert.Contains(Partida.Saida, l => l.StartsWith("[sound] play SomPedraDeslizando"));
        // Dice lines end like "(volume 1.00, pitch 1.70)". The text between "volume " and the
        // comma is parsed with InvariantCulture, so the dot reads as a decimal point under any
        // locale.
        float[] volumes = Partida.Saida.Where(l => l.StartsWith("[sound] play SomDado"))
            .Select(l => float.Parse(l.Split("volume ")[1].Split(',')[0], CultureInfo.InvariantCulture)).ToArray();
        Assert.All(volumes, v => Assert.InRange(v, 0.05f, 1f));
        // More than one distinct volume shows the volume varies with impact speed instead of being
        // fixed.
        Assert.True(volumes.Distinct().Count() > 1);

        Assert.True(Partida.Esperar(() => pedra.destaque.activeSelf, 15));
        // Once Pedra1P1 can be moved, the last line naming the slide sound must be its stop.
        Assert.Equal("[sound] stop SomPedraDeslizando", Partida.Saida.Last(l => l.Contains("SomPedraDeslizando")));
        Partida.Cmd("tap SoundButton");
        // n marks where the muted part of Saida begins, so only the output of the move after it is
        // searched.
        int n = Partida.Saida.Count;
        Partida.Cmd("tap Pedra1P1", "tap Destaque 0", "wait 0.05");
        // 0.05 s after the cell is chosen the stone is already moving, so the silence check below
        // covers a real move.
        Assert.True(pedra.inTransition);
        Assert.True(Partida.Esperar(() => !pedra.inTransition, 10));
        Assert.DoesNotContain(Partida.Saida.Skip(n), l => l.StartsWith("[sound] play"));
        Partida.SemExcecoes();
    }

    /// <summary>Finished after Reward_UI initialized the ad network; Failed before.</summary>
    [Fact]
    public void AnuncioPremiadoTrataFinishedEFailed()
    {
        Partida.Apagar();
        Partida.Iniciar(1);
        Partida.Cmd("ad");
        Assert.Contains("[ad] show rewardedVideo", Partida.Saida);
        Assert.Contains("[log] Video completed - Offer a reward to the player", Partida.Saida);

        // isInitialized has an internal setter.
        typeof(Advertisement).GetProperty("isInitialized").SetValue(null, false);
        // Clearing Saida keeps the first ad's show line from satisfying the asserts for the
        // second.
        Partida.Saida.Clear();
        Partida.Cmd("ad");
        Assert.Contains("[ad] show rewardedVideo", Partida.Saida);
        Assert.Contains("[error] Video failed to show", Partida.Saida);
        Partida.SemExcecoes();
    }

    /// <summary>FontSize, HelpText, DesactiveSelf, the dice labels, HighLightScript, AutodestroyInSeconds.</summary>
    [Fact]
    public void PecasPequenas()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0, ("0pc0", 10));
        TurnosManager tm = Partida.Iniciar(9);
        GameObject splash = Partida.Objeto("Splash");
        Partida.Cmd("wait 0.1");
        // Integer division: a 1080-pixel screen gives 54.
        Assert.Equal(Screen.height / 20, tm.helpText.fontSize);
        Assert.Equal(new Vector3(0.5f, 0.5f, 0), tm.helpText.transform.position);
        // Splash is still shown at 0.1 s and gone by 1.6 s.
        Assert.True(splash.activeSelf);
        Partida.Cmd("wait 1.5");
        Assert.False(splash.activeSelf);

        // After the throw at 3.1 s and 0.5 s of rolling, each dice label's pixelOffset must equal
        // its die's screen position from the main camera, with z dropped.
        Partida.Cmd("wait 1.5", "tap bgCollider", "wait 0.5");
        Camera cam = Camera.main;
        foreach (int i in new[] { 1, 2 })
        {
            Vector3 p = cam.WorldToScreenPoint(Partida.Objeto("Dado" + i).transform.position);
            Assert.Equal(new Vector2(p.x, p.y), (i == 1 ? tm.valorDado1Text : tm.valorDado2Text).pixelOffset);
        }

        Assert.True(Partida.Esperar(() => Partida.Pedra("Pedra1P1").destaque.activeSelf, 15));
        Partida.Cmd("tap Pedra1P1");
        Renderer casa = Engine.Objects.First(o => o.name == "Destaque" && o.activeInHierarchy).GetComponent<Renderer>();
        // Two samples of the lit cell's texture offset, taken 0.3 s apart, must differ by 0.2 to
        // 0.4, so the texture scrolls at about one unit per second.
        Partida.Cmd("wait 0.3");
        float x = casa.material.GetTextureOffset("_MainTex").x;
        Partida.Cmd("wait 0.3");
        Assert.InRange(casa.material.GetTextureOffset("_MainTex").x - x, 0.2f, 0.4f);

        GameObject fogos = Object.Instantiate(tm.fireworksPrefab);
        // The fireworks instance must still exist at 7.9 s and be gone by 8.1 s.
        Partida.Cmd("wait 7.9");
        Assert.True(Vivo(fogos));
        Partida.Cmd("wait 0.2");
        Assert.False(Vivo(fogos));
        Partida.SemExcecoes();
    }
}
