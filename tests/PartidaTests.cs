/*
 * Plays whole matches on the gameplay scene through Partida's commands: the start, the throw,
 * stone selection and lit target cells, CPU turns, capture, grouping, the Caveira cell, the win,
 * and saving and restoring a match. Tests that need a position write it with Partida.Salvar and
 * SalvarGrupo between Partida.Apagar and Partida.Iniciar. The results are then read from
 * TurnosManager, PedraScript and PedrasJuntasScript fields, from private fields through
 * Partida.Campo, and from log lines through Partida.Disse. Destaque turns a relative cell of
 * player 0 into the index that "tap Destaque K" expects, and RolarEMover chains a throw, a stone
 * tap and a cell tap into one move.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Whole matches, played through the host's commands on the gameplay scene.
/// </summary>
public class PartidaTests
{
    /// <summary>
    /// The "tap Destaque K" index of the lit cell at player 0's relative cell rel.
    /// </summary>
    static int Destaque(int rel)
    {
        // The object looked up is the cell's first child. IndexOf over the active Destaque
        // objects, in Engine.Objects order, gives its K, or -1 when that cell is not lit.
        GameObject casa = TurnosManager.caminhoPlayers[0][rel].GetChild(0).gameObject;
        return Engine.Objects.Where(o => o.name == "Destaque" && o.activeInHierarchy).ToList().IndexOf(casa);
    }

    /// <summary>
    /// Throws the dice on player 0's turn and moves the stone by the sum of the dice.
    /// </summary>
    static void RolarEMover(string pedra, int rel)
    {
        Partida.Cmd("wait 3", "tap bgCollider");
        // The stone's collider turning on marks that the throw has settled and the stone can be
        // picked; up to 20 s is allowed.
        Assert.True(Partida.Esperar(() => Partida.Objeto(pedra).GetComponent<Collider>().enabled, 20));
        Partida.Cmd("tap " + pedra);
        // Destaque is computed after the stone tap, since only then are its target cells lit; the
        // 3 s wait lets the move finish.
        Partida.Cmd("tap Destaque " + Destaque(rel), "wait 3");
    }

    [Fact]
    public void Inicio_MontaTabuleiroCaminhosECoresEPedeARolagem()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(1);
        Partida.Cmd("wait 3");

        Assert.True(tm.console.gameObject.activeSelf);
        Assert.Equal(Textos.toqueRolarDados, tm.console.text);
        // Only the first paiol highlight is on, because player 0 begins.
        Assert.Equal(new[] { true, false, false, false }, tm.paiolDestaques.Select(d => d.activeSelf));
        Transform grid = GameObject.Find("Grid").transform;
        // Every player's path has 125 cells, relative 0 to 124; the Fim test wins on 124.
        Assert.All(TurnosManager.caminhoPlayers, c => Assert.Equal(125, c.Count));
        Assert.Same(grid.GetChild(18), TurnosManager.caminhoPlayers[1][0]);
        Assert.Same(grid.GetChild(151), TurnosManager.caminhoPlayers[3][124]);
        // Object names count players from 1 and the code counts from 0, so Pedra2P2 belongs to
        // player 1.
        Assert.Equal(1, Partida.Pedra("Pedra2P2").player);
        Assert.Same(tm.spritesPedras[4], Partida.Objeto("Pedra2P2").GetComponent<SpriteRenderer>().sprite);
        Assert.Same(tm.spritesPedras[13], Partida.Grupo("PedrasJuntas1P4").spritePedrasJuntas[0]);
        Partida.SemExcecoes();
    }

    [Fact]
    public void Rolagem_CameraSegueOsDados_DuploSeisSoltaTresPedrasEJogaDeNovo()
    {
        Partida.Apagar();
        TurnosManager tm = Partida.Iniciar(1);
        Camera cam = tm.mainCamCam;
        Partida.Cmd("wait 3", "tap bgCollider");

        // The camera first zooms below 2.2 and follows the dice to about x 7.12, z -17.29. After
        // the prompt returns it is back above 20.8.
        Assert.True(Partida.Esperar(() => cam.orthographicSize < 2.2f, 10));
        Assert.True(Partida.Esperar(() => Mathf.Abs(cam.transform.position.x - 7.12f) < 0.3f && Mathf.Abs(cam.transform.position.z + 17.29f) < 0.3f, 20));
        Assert.True(Partida.Esperar(() => tm.console.gameObject.activeSelf && tm.console.text == Textos.toqueRolarDados, 20));

        Assert.Equal("num6", tm.dado1ValorMat.mainTexture.name);
        Assert.Equal("num6", tm.dado2ValorMat.mainTexture.name);
        // Two sixes release three stones into one group on relative cell 0, and playerTurn stays 0
        // because a double six throws again.
        Assert.Equal(3, Partida.Grupo("PedrasJuntas1P1").pedrasJuntas.Count);
        Assert.Equal(0, Partida.Grupo("PedrasJuntas1P1").GetCasaRelativa());
        Assert.Equal(0, Partida.Campo<int>(tm, "playerTurn"));
        Assert.True(cam.orthographicSize > 20.8f);
        Partida.SemExcecoes();
    }

    [Fact]
    public void Mover_TocarPedraAcendeCasas_DeNovoApaga_RolagemDivididaDaDoisMovimentos()
    {
        Partida.Apagar();
        // Under Iniciar(16), tapping the stone at 10 lights 18, 16 and 12, that is +8, +6 and +2,
        // which fits dice of 6 and 2.
        Partida.Salvar(0, 0, ("0pc0", 10), ("0pc1", 20), ("0pc2", 30), ("0pc3", 40));
        TurnosManager tm = Partida.Iniciar(16);
        Partida.Cmd("wait 3", "tap bgCollider");
        Assert.True(Partida.Esperar(() => Partida.Objeto("Pedra1P1").GetComponent<Collider>().enabled, 20));

        Partida.Cmd("tap Pedra1P1");
        Assert.True(Destaque(18) >= 0 && Destaque(16) >= 0 && Destaque(12) >= 0);
        // A second tap on the same stone turns every highlight off.
        Partida.Cmd("tap Pedra1P1");
        Assert.DoesNotContain(Engine.Objects, o => o.name == "Destaque" && o.activeInHierarchy);

        Partida.Cmd("tap Pedra1P1");
        // Taking 16 uses the 6: Pedra1P1 locks, and Pedra2P1 takes the remaining 2 from 20 to 22,
        // after which the turn passes to player 1.
        Partida.Cmd("tap Destaque " + Destaque(16), "wait 3");
        Assert.Equal(16, Partida.Pedra("Pedra1P1").casaRelativa);
        Assert.True(Partida.Esperar(() => Partida.Objeto("Pedra2P1").GetComponent<Collider>().enabled, 5));
        Assert.False(Partida.Pedra("Pedra1P1").thisCollider.enabled);

        Partida.Cmd("tap Pedra2P1");
        Partida.Cmd("tap Destaque " + Destaque(22), "wait 3");
        Assert.Equal(22, Partida.Pedra("Pedra2P1").casaRelativa);
        Assert.True(Partida.Esperar(() => Partida.Campo<int>(tm, "playerTurn") == 1, 5));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Cpu_JogaSozinhoEAVezVoltaAoJogador()
    {
        Partida.Apagar();
        Partida.Salvar(1, 0, ("1pc0", 5), ("2pc0", 5), ("3pc0", 5));
        TurnosManager tm = Partida.Iniciar(3);

        // With no tap at all the CPUs play. Pedra1P2 goes from the saved 5 to 8 before the turn
        // reaches 2, and the roll prompt returns to the human within 60 s, after players 2 and 3
        // have logged.
        Assert.True(Partida.Esperar(() => Partida.Campo<int>(tm, "playerTurn") == 2, 30));
        Assert.Equal(8, Partida.Pedra("Pedra1P2").casaRelativa);
        Assert.True(Partida.Disse("[log] CPU 1:"));
        Assert.True(Partida.Esperar(() => tm.console.gameObject.activeSelf && tm.console.text == Textos.toqueRolarDados, 60));
        Assert.True(Partida.Disse("[log] CPU 2:") && Partida.Disse("[log] CPU 3:"));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Captura_CairNoGrupoAdversarioMandaTodoOGrupoParaCasa()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0, ("0pc0", 10));
        Partida.SalvarGrupo(1, 0, 67, "Pedra1P2", "Pedra2P2");
        Partida.Iniciar(3);
        // The group's relative 67 is real cell 13, the same cell as player 0's relative 13.
        Assert.Equal(13, Partida.Grupo("PedrasJuntas1P2").GetCasaReal());

        RolarEMover("Pedra1P1", 13);

        Assert.Equal(13, Partida.Pedra("Pedra1P1").casaRelativa);
        // The whole group is captured: its object hides, Pedra1P2 is back at -1 and Pedra2P2 shows
        // again as a single stone.
        Assert.False(Partida.Objeto("PedrasJuntas1P2").activeSelf);
        Assert.Equal(-1, Partida.Pedra("Pedra1P2").casaRelativa);
        Assert.True(Partida.Objeto("Pedra2P2").activeSelf);
        Assert.True(Partida.Disse("[sound] play SomPedraDeslizando (volume 1.00, pitch 1.70)"));
        Assert.True(Partida.Disse("[sound] play SomPedraMatando"));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Captura_SairDoPaiolNaPedraAdversariaMandaElaParaCasa()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0, ("0pc0", 5), ("1pc0", 54));
        Partida.Iniciar(1);
        // Player 1's relative 54 is real cell 0, where player 0's stones leave the paiol.
        Assert.Equal(0, Partida.Pedra("Pedra1P2").GetCasaReal());

        Partida.Cmd("wait 3", "tap bgCollider");
        // Leaving the paiol onto that cell sends Pedra1P2 to -1 without any stone tap.
        Assert.True(Partida.Esperar(() => Partida.Grupo("PedrasJuntas1P1").pedrasJuntas.Count == 2, 20));
        Assert.Equal(-1, Partida.Pedra("Pedra1P2").casaRelativa);
        Assert.True(Partida.Disse("[sound] play SomPedraMatando"));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Grupo_PedraQueChegaNoGrupoEntraNele()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0, ("0pc0", 10));
        // A group of two waits at 13, exactly where Pedra1P1 lands from 10.
        Partida.SalvarGrupo(0, 0, 13, "Pedra2P1", "Pedra3P1");
        TurnosManager tm = Partida.Iniciar(3);

        RolarEMover("Pedra1P1", 13);

        PedrasJuntasScript grupo = Partida.Grupo("PedrasJuntas1P1");
        Assert.Equal(3, grupo.pedrasJuntas.Count);
        Assert.False(Partida.Objeto("Pedra1P1").activeSelf);
        // Holding three stones, the group takes spritesPedras[2].
        Assert.Same(tm.spritesPedras[2], grupo.GetComponent<SpriteRenderer>().sprite);
        Assert.True(Partida.Disse("[sound] play SomJuntarPedras"));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Caveira_PedraVoltaAoPaiolEJogadorPerdeUmaVez()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0, ("0pc0", 76));
        TurnosManager tm = Partida.Iniciar(3);

        // Moving from 76 to 79 lands on the Caveira cell. The stone returns to -1 and
        // naoJogaUmturno is set, and up to 90 s is allowed for the other turns before player 0 is
        // told it skips; the turn then goes to player 1.
        RolarEMover("Pedra1P1", 79);

        Assert.Equal(-1, Partida.Pedra("Pedra1P1").casaRelativa);
        Assert.True(Partida.Disse("[sound] play SomCaveira"));
        Assert.True(tm.player[0].naoJogaUmturno);
        Assert.True(Partida.Esperar(() => tm.console.text == "Você não joga este turno", 90));
        Assert.True(Partida.Esperar(() => Partida.Campo<int>(tm, "playerTurn") == 1, 10));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Fim_GrupoQueChegaEm124VenceComFogosEContaAVitoria()
    {
        Partida.Apagar();
        Partida.Salvar(0, 0);
        Partida.SalvarGrupo(0, 0, 123, "Pedra1P1", "Pedra2P1", "Pedra3P1", "Pedra4P1");
        TurnosManager tm = Partida.Iniciar(9);

        RolarEMover("PedrasJuntas1P1", 124);

        Assert.True(Partida.Esperar(() => tm.endGameWindow.activeSelf, 15));
        Assert.Equal("Você e seu aliado venceram!", tm.endGameWindowText.text);
        Assert.True(Partida.Disse("[sound] play SomFogosArtificio"));
        // The win adds 1 under v and reports that score. No value is left under e, which the save
        // test shows holding 1 during a match.
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("v", 0));
        Assert.True(Partida.Disse("[social] report score 1 to LEADERBOARD_ID"));
        Assert.Equal(-1, EncryptedPlayerPrefs.GetInt("e", -1));
        Partida.SemExcecoes();
    }

    [Fact]
    public void Salvar_AposRolagem_VoltarSalvaESai_ProximoInicioRestaura()
    {
        Partida.Apagar();
        Partida.Iniciar(1);
        // Two throws 15 s apart, then 10 s more; by then e holds 1.
        Partida.Cmd("wait 3", "tap bgCollider", "wait 15", "tap bgCollider", "wait 10");
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("e", -1));

        Partida.Cmd("tap VoltarButton");
        Assert.True(Partida.Disse("[scene] load menu"));

        // A new Iniciar reads the save: the four stones form one group on path cell 0, casasAAndar
        // returns as {1, 0}, and the group can be picked within 5 s.
        TurnosManager tm = Partida.Iniciar(2);
        PedrasJuntasScript grupo = Partida.Grupo("PedrasJuntas1P1");
        Assert.True(grupo.gameObject.activeSelf);
        Assert.Equal(new[] { "Pedra1P1", "Pedra2P1", "Pedra3P1", "Pedra4P1" }, grupo.pedrasJuntas.Select(p => p.name));
        Assert.Equal(TurnosManager.caminhoPlayers[0][0].position.x, grupo.transform.position.x, 3);
        Assert.Equal(new[] { 1, 0 }, Partida.Campo<int[]>(tm, "casasAAndar"));
        Assert.True(Partida.Esperar(() => grupo.thisCollider.enabled, 5));
        Partida.SemExcecoes();
    }
}
