/*
 * Static Portuguese prompt strings for turn messages. naoJogaUmTurno holds the same text as
 * vezDoCPU.
 */
using UnityEngine;

public class Textos {
    public static string toqueRolarDados = "Sua vez\nToque na tela para rolar os dados";
    public static string movaUmaPedra = "Mova uma de suas pedras.\nToque em uma pedra que já saiu do paiol,\ne em seguida, na casa para qual deseja move-la.";
    public static string movaUmaPedraConsole = "Mova uma de suas pedras.";
    public static string vezDoCPU = "Vez do CPU ";
    public static string naoJogaUmTurno = "Vez do CPU ";
}
