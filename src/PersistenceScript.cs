/// <summary>
/// What the menu hands to the gameplay scene: the chosen table and the four players' colours, in
/// the order 0 (you), 1, 2 (ally) and 3.
/// </summary>
public class PersistenceScript {
    public static int mesaNum = 0;
    public static string[] coresOrdenadas = { "preto", "verde", "azul", "vermelho" };
    public static string colorString = string.Join(",", coresOrdenadas);
}//class
