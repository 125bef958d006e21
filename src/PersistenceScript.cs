/// <summary>
/// O que o menu entrega à cena de jogo: a mesa escolhida e as cores dos quatro jogadores, na ordem
/// 0 (você), 1, 2 (aliado) e 3.
/// </summary>
public class PersistenceScript {
    public static int mesaNum = 0;
    public static string[] coresOrdenadas = { "preto", "verde", "azul", "vermelho" };
    public static string colorString = string.Join(",", coresOrdenadas);
}//class
