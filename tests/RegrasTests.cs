using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Partida;

/// <summary>
/// The turn rules, called on a started scene. Pieces are placed through a saved match:
/// "1pc0=10" puts player 1's first stone on its relative cell 10, "0pjc0=54:2,3,4" puts a stack of
/// player 0's stones 2, 3 and 4 in stack slot 0 on cell 54; other keys ("c0", "0pb1", "v") go as
/// they are. The saved turn part is 10, which keeps the turn loop still. With no pieces (null)
/// nothing is saved: a new match, player 0 prompted and the loop waiting for a tap.
/// </summary>
public class RegrasTests
{
    static TurnosManager Comecar(int vez, string pecas)
    {
        Apagar();
        if (pecas != null)
        {
            var chaves = new List<(string, int)>();
            foreach (string t in pecas.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = t.Split('=', ':');
                if (kv.Length == 3)
                {
                    int p = kv[0][0] - '0';
                    SalvarGrupo(p, kv[0][4] - '0', int.Parse(kv[1]), kv[2].Split(',').Select(n => "Pedra" + n + "P" + (p + 1)).ToArray());
                }
                else
                {
                    chaves.Add((kv[0], int.Parse(kv[1])));
                }
            }
            Salvar(vez, 10, chaves.ToArray());
        }
        return Iniciar(1);
    }

    static bool Quieto(TurnosManager tm) => !Campo<bool>(tm, "saindoComPedra") && !(bool)Chamar(tm, "VerifyPedraInTrasition");

    static int[] Dados(TurnosManager tm) => Campo<int[]>(tm, "casasAAndar");

    // What a roll releases: dice, after the match's first exit?, stones already out of the
    // paiol, stones that leave, dice left to move, plays again.
    [Theory]
    [InlineData(6, 6, false, 0, 3, 0, 0, true)]
    [InlineData(1, 1, false, 0, 3, 0, 0, true)]
    [InlineData(6, 6, true, 2, 2, 0, 0, true)]
    [InlineData(6, 6, true, 3, 1, 6, 0, true)]
    [InlineData(1, 1, true, 3, 1, 1, 0, true)]
    [InlineData(6, 6, true, 4, 0, 6, 6, true)]
    [InlineData(2, 6, false, 0, 2, 2, 0, false)]
    [InlineData(6, 3, true, 3, 1, 3, 0, false)]
    [InlineData(3, 6, true, 4, 0, 3, 6, false)]
    [InlineData(4, 2, false, 0, 0, 4, 2, false)]
    public void RolagemLiberaPedras(int d1, int d2, bool depois, int fora, int saem, int c0, int c1, bool denovo)
    {
        string pecas = depois ? string.Join(" ", Enumerable.Range(0, fora).Select(j => "0pc" + j + "=" + (10 * j + 10))) : null;
        TurnosManager tm = Comecar(0, pecas);
        Campo<int[]>(tm, "valoresCache")[0] = d1;
        Campo<int[]>(tm, "valoresCache")[1] = d2;

        Chamar(tm, "VerificaAcaoComResultadoDosDados");
        Definir(tm, "turnPart", 10);

        Assert.Equal(new[] { c0, c1 }, Dados(tm));
        Assert.Equal(denovo, tm.player[0].jogaNovamente);
        Assert.True(Esperar(() => Quieto(tm), 10));
        Assert.Equal(fora + saem, 4 - tm.player[0].GetPedrasNoPaiol());
        Assert.Equal(depois || saem > 0, Campo<bool>(tm, "houvePrimeiraSaida"));
    }

    // A roll splits only with a 6 or 1 1, two free pieces, one for each die, all below 124,
    // and not once one die is spent (0): after the first half only the other die is left.
    [Theory]
    [InlineData(6, 3, true, "0pc0=10 0pc1=20")]
    [InlineData(1, 1, true, "0pc0=10 0pjc0=20:2,3")]
    [InlineData(5, 3, false, "0pc0=10 0pc1=20")]
    [InlineData(6, 3, false, "0pc0=10")]
    [InlineData(6, 3, false, "0pc0=10 0pc1=20 0pb1=1")]
    [InlineData(6, 3, true, "0pc0=120 0pc1=50")]
    [InlineData(6, 3, false, "0pc0=119 0pc1=121")]
    [InlineData(6, 2, false, "0pc0=50 0pc1=122")]
    [InlineData(6, 0, false, "0pc0=10 0pc1=20 0pc2=120")]
    public void PodeDividir(int d1, int d2, bool pode, string pecas)
    {
        TurnosManager tm = Comecar(0, pecas + " c0=" + d1 + " c1=" + d2);
        Assert.Equal(pode, (bool)Chamar(tm, "PodeDividirJogada"));
    }

    // The cells lit for stone 1 (at 10) with 6 and 3: the sum, and each die alone only when
    // another stone can play the other die.
    [Theory]
    [InlineData("0pc1=20 0pc2=30 0pc3=40", "13 16 19")]
    [InlineData("0pc1=118 0pc2=119 0pc3=120", "16 19")]
    [InlineData("0pc1=121 0pc2=122 0pc3=123", "19")]
    public void CasasOferecidas(string outras, string acesas)
    {
        TurnosManager tm = Comecar(0, "0pc0=10 c0=6 c1=3 " + outras);
        tm.pedraSelecionada = tm.player[0].pedras[0].gameObject;
        Chamar(tm, "MostrarCasasEmQueAPedraSelecionadaPodeSeMover");
        var lit = Enumerable.Range(0, 125).Where(r => TurnosManager.caminhoPlayers[0][r].GetChild(0).gameObject.activeSelf);
        Assert.Equal(acesas, string.Join(" ", lit));
    }

    // The CPU's choice: which piece moves and where to (its target cell).
    [Theory]
    // a lone stone takes both dice
    [InlineData(1, 4, 2, "1pc0=10", "Pedra1P2", 16)]
    // a capture wins, the largest stack first: player 0's stack on grid 34 (player 1's 16) and
    // stone on grid 54 (player 1's 36)
    [InlineData(1, 4, 2, "1pc0=50 1pc1=10 1pc2=30 0pc0=54 0pjc0=34:2,3,4", "Pedra2P2", 16)]
    // the skull cells 79, 91, 103 and 115 are avoided
    [InlineData(1, 4, 2, "1pc0=73 1pc1=85 1pc2=97 1pc3=10", "Pedra4P2", 16)]
    [InlineData(1, 4, 2, "1pc0=109 1pc1=10", "Pedra2P2", 16)]
    // the ally's cell is avoided: player 3's stone on grid 34, player 0's on grid 52
    [InlineData(1, 4, 2, "1pc0=10 1pc1=30 3pc0=52", "Pedra2P2", 36)]
    [InlineData(2, 4, 2, "2pc0=10 2pc1=30 0pc0=52", "Pedra2P3", 36)]
    // split roll: 10's three moves meet the ally, 73 + 6 is a skull
    [InlineData(1, 6, 3, "1pc0=10 1pc1=73 3pc0=49 3pc1=52 3pc2=55", "Pedra2P2", 76)]
    // every move loses: the cheapest loss, 73 onto the skull 79 (the stone goes home)
    [InlineData(1, 4, 2, "1pc0=97 1pc1=85 1pc2=73 1pc3=10 3pc0=52", "Pedra3P2", -1)]
    // with two stones in its paiol, the own loss costs more than meeting the ally on 16
    [InlineData(1, 4, 2, "1pc0=73 1pc1=10 3pc0=52", "Pedra2P2", 16)]
    public void EscolhaDoCpu(int vez, int d1, int d2, string pecas, string pedra, int alvo)
    {
        TurnosManager tm = Comecar(vez, pecas + " c0=" + d1 + " c1=" + d2);
        Chamar(tm, "CpuMovementDecision");
        Assert.True(Esperar(() => Quieto(tm), 20));
        Assert.Equal(alvo, Objeto(pedra).GetComponent<PedraScript>().casaRelativaObjetivo);
    }

    // Merges when the mover arrives on cell 10: two stones, a stone into a stack, a stack
    // into a stack.
    [Theory]
    [InlineData("0pc0=8 0pc1=10", "Pedra1P1", "Pedra1P1 Pedra2P1")]
    [InlineData("0pc0=8 0pjc0=10:2,3", "Pedra1P1", "Pedra2P1 Pedra3P1 Pedra1P1")]
    [InlineData("0pjc0=10:1,2 0pjc1=8:3,4", "PedrasJuntas2P1", "Pedra1P1 Pedra2P1 Pedra3P1 Pedra4P1")]
    public void Juntar(string pecas, string quem, string membros)
    {
        TurnosManager tm = Comecar(0, pecas);
        Objeto(quem).SendMessage("MoveAnimation", 2);
        Assert.True(Esperar(() => Quieto(tm)));
        Engine.Frame(); // the merge runs on the frame after the last move ends

        PedrasJuntasScript[] g = tm.player[0].pedrasJuntas;
        List<GameObject> m = g[0].pedrasJuntas;
        Assert.Equal(membros, string.Join(" ", m.Select(o => o.name)));
        Assert.True(g[0].gameObject.activeSelf);
        Assert.False(g[1].gameObject.activeSelf);
        Assert.Equal(10, g[0].GetCasaRelativa());
        Assert.All(m, o => Assert.False(o.activeSelf));
        Assert.All(m, o => Assert.Equal(10, o.GetComponent<PedraScript>().casaRelativa));
        Assert.Same(g[0].spritePedrasJuntas[m.Count - 2], g[0].GetComponent<SpriteRenderer>().sprite);
    }

    [Fact]
    public void GrupoMorreTodasVoltamAoPaiol()
    {
        TurnosManager tm = Comecar(0, "0pjc0=40:1,2,3 0pc3=20");
        PedrasJuntasScript g = tm.player[0].pedrasJuntas[0];
        g.Morrer(true);

        Vector3 paiol = Objeto("Paiol0").transform.position;
        for (int j = 0; j < 3; j++)
        {
            PedraScript p = tm.player[0].pedras[j];
            Assert.True(p.gameObject.activeSelf);
            Assert.Equal(-1, p.casaRelativa);
            Assert.True(new Vector2(p.transform.position.x - paiol.x, p.transform.position.z - paiol.z).magnitude < 1.2f);
        }
        Assert.Equal(20, tm.player[0].pedras[3].casaRelativa);
        Assert.False(g.gameObject.activeSelf);
        Assert.Empty(g.pedrasJuntas);
    }

    // A match with stacks in both slots, saved and started again.
    // A stack that merged into another, or died, is not restored; a smaller stack in its slot
    // restores only its own stones.
    [Fact]
    public void SalvarNaoRestauraGrupoQueSumiu()
    {
        TurnosManager tm = Comecar(0, "0pjc0=10:1,2 0pjc1=8:3,4");
        Objeto("PedrasJuntas2P1").SendMessage("MoveAnimation", 2);
        Assert.True(Esperar(() => !tm.player[0].pedrasJuntas[1].gameObject.activeSelf, 5));
        Chamar(tm, "SaveCurrentGame");
        tm = Iniciar(1);
        Assert.False(tm.player[0].pedrasJuntas[1].gameObject.activeSelf);
        Assert.Equal(4, tm.player[0].pedrasJuntas[0].pedrasJuntas.Count);

        tm.player[0].pedrasJuntas[0].Morrer(true);
        foreach (int j in new[] { 0, 1 })
        {
            tm.player[0].pedras[j].casaRelativa = tm.player[0].pedras[j].casaRelativaObjetivo = 20;
        }
        tm.player[0].VerificaJuntarPedras();
        Chamar(tm, "SaveCurrentGame");
        tm = Iniciar(1);
        Assert.Equal("Pedra1P1 Pedra2P1", string.Join(" ", tm.player[0].pedrasJuntas[0].pedrasJuntas.Select(o => o.name)));
        Assert.Equal(-1, tm.player[0].pedras[2].casaRelativa);
        SemExcecoes();
    }

    [Fact]
    public void SalvaERestauraGrupos()
    {
        TurnosManager tm = Comecar(0, null);
        Definir(tm, "houvePrimeiraSaida", true);
        foreach (var (p, j, casa) in new[] { (0, 0, 10), (0, 1, 10), (2, 0, 15) })
        {
            tm.player[p].pedras[j].casaRelativa = tm.player[p].pedras[j].casaRelativaObjetivo = casa;
        }
        tm.player[0].VerificaJuntarPedras();
        foreach (int j in new[] { 2, 3 })
        {
            tm.player[0].pedras[j].casaRelativa = tm.player[0].pedras[j].casaRelativaObjetivo = 30;
        }
        tm.player[0].VerificaJuntarPedras();
        Dados(tm)[0] = 5;
        Chamar(tm, "SaveCurrentGame");

        tm = Iniciar(1);
        PedrasJuntasScript[] g = tm.player[0].pedrasJuntas;
        Assert.Equal("10 Pedra1P1 Pedra2P1", g[0].casaRelativa + " " + string.Join(" ", g[0].pedrasJuntas.Select(o => o.name)));
        Assert.Equal("30 Pedra3P1 Pedra4P1", g[1].casaRelativa + " " + string.Join(" ", g[1].pedrasJuntas.Select(o => o.name)));
        Assert.True(g[0].gameObject.activeSelf && g[1].gameObject.activeSelf);
        Assert.Equal(15, tm.player[2].pedras[0].casaRelativa);
        Assert.Equal(-1, tm.player[2].pedras[1].casaRelativa);
        Assert.False(tm.player[2].pedrasJuntas[0].gameObject.activeSelf);
        Assert.Equal(new[] { 5, 0 }, Dados(tm));
        Assert.Equal(1, Campo<int>(tm, "turnPart"));
        Assert.False(Disse("SomJuntarPedras"));
    }

    [Fact]
    public void LimparMantemVitoriasELogin()
    {
        TurnosManager tm = Comecar(0, "0pc0=10 v=4 popp=1");
        PlayerPrefs.SetInt("logado", 1);
        Chamar(tm, "ClearSavedGame");

        Assert.Equal(4, EncryptedPlayerPrefs.GetInt("v", 0));
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("popp", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("logado", 0));
        Assert.Equal(-1, EncryptedPlayerPrefs.GetInt("e", -1));
        Assert.Equal(-1, EncryptedPlayerPrefs.GetInt("0pc0", -1));
    }

    // A stack at 124 ends the match: players 0 and 2 win, 1 and 3 lose.
    [Theory]
    [InlineData(0, true)]
    [InlineData(2, true)]
    [InlineData(1, false)]
    [InlineData(3, false)]
    public void FimDaPartida(int vez, bool ganhou)
    {
        TurnosManager tm = Comecar(vez, vez + "pjc0=124:1,2 " + vez + "pc2=50 v=2");
        Chamar(tm, "PassarTurno");

        Assert.Equal(ganhou ? "Você e seu aliado venceram!" : "Os seus oponentes venceram!", tm.endGameWindowText.text);
        Assert.Equal(ganhou ? 3 : 2, EncryptedPlayerPrefs.GetInt("v", 0));
        Assert.Equal(ganhou, Disse("[social] report score 3 to LEADERBOARD_ID"));
        Assert.Equal(ganhou, Disse("[social]"));
        Assert.Equal(-1, EncryptedPlayerPrefs.GetInt("e", -1));
        Engine.Run(7);
        Assert.True(tm.endGameWindow.activeSelf);
        Assert.Equal(ganhou, Engine.Objects.Any(o => o.name == "Fireworks(Clone)"));
        Assert.Equal(ganhou, Disse("play SomFogosArtificio"));
        Assert.Equal(!ganhou, Disse("play SomPerder"));
        Assert.Equal(10, Campo<int>(tm, "turnPart"));
    }
}
