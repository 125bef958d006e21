using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the gameplay scene as the host does, with its own PlayerPrefs file, and drives it with
/// the host's commands. Seeds and their first throw (two dice): 1 → 6 6, 2 → 4 4, 3 → 2 1,
/// 9 → 1 2, 13 → 1 6, 16 → 6 2, 40 → 6 4.
/// </summary>
static class Partida
{
    public static readonly List<string> Saida = new List<string>();
    static readonly string arquivo = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + ".txt");
    const BindingFlags Todos = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static Partida()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", arquivo);
        Scenes.Register();
    }

    /// <summary>
    /// No saved match, no win count: PlayerPrefs as on a new phone.
    /// </summary>
    public static void Apagar()
    {
        File.Delete(arquivo);
        Engine.Reset();
    }

    /// <summary>
    /// A saved match, in the keys TurnosManager.SaveCurrentGame writes: whose turn, its phase, and
    /// keys such as "0pc1" (player 0's second stone) with their values.
    /// </summary>
    public static void Salvar(int vez, int parte, params (string chave, int valor)[] chaves)
    {
        EncryptedPlayerPrefs.SetInt("p", vez);
        EncryptedPlayerPrefs.SetInt("tp", parte);
        foreach (var (chave, valor) in chaves)
        {
            EncryptedPlayerPrefs.SetInt(chave, valor);
        }
        EncryptedPlayerPrefs.SetInt("e", 1);
    }

    /// <summary>
    /// A saved stack of player p in slot j, at cell casa, holding the named stones.
    /// </summary>
    public static void SalvarGrupo(int p, int j, int casa, params string[] pedras)
    {
        EncryptedPlayerPrefs.SetInt(p + "pjc" + j, casa);
        for (int k = 0; k < pedras.Length; k++)
        {
            EncryptedPlayerPrefs.SetString(p + "pjc" + j + "_" + k, pedras[k]);
        }
    }

    /// <summary>
    /// Loads the gameplay scene and runs its first frame, where the scripts Start (and a saved
    /// match is restored).
    /// </summary>
    public static TurnosManager Iniciar(int seed)
    {
        Engine.Reset();
        Saida.Clear();
        Engine.Output = Saida.Add;
        SoundManager.soundOn = true;
        UnityEngine.Random.InitState(seed);
        Engine.LoadScene("gameplay");
        Engine.Frame();
        return Tm;
    }

    public static TurnosManager Tm => GameObject.Find("GameManager").GetComponent<TurnosManager>();

    public static void Cmd(params string[] linhas)
    {
        foreach (string linha in linhas)
        {
            Commands.Run(linha);
        }
    }

    /// <summary>
    /// Runs frames until the condition holds, at most the given game seconds.
    /// </summary>
    public static bool Esperar(Func<bool> condicao, float segundos = 60f)
    {
        for (float t = 0; t < segundos; t += 0.1f)
        {
            if (condicao())
            {
                return true;
            }
            Engine.Run(0.1f);
        }
        return condicao();
    }

    public static GameObject Objeto(string nome) => Engine.Objects.First(o => o.name == nome);

    public static PedraScript Pedra(string nome) => Objeto(nome).GetComponent<PedraScript>();

    public static PedrasJuntasScript Grupo(string nome) => Objeto(nome).GetComponent<PedrasJuntasScript>();

    public static T Campo<T>(object o, string nome) => (T)o.GetType().GetField(nome, Todos).GetValue(o);

    public static void Definir(object o, string nome, object valor) => o.GetType().GetField(nome, Todos).SetValue(o, valor);

    public static object Chamar(object o, string nome, params object[] args) => o.GetType().GetMethod(nome, Todos).Invoke(o, args);

    public static bool Disse(string texto) => Saida.Any(l => l.Contains(texto));

    public static void SemExcecoes() => Assert.DoesNotContain(Saida, l => l.StartsWith("[exception]"));
}
