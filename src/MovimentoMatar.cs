using UnityEngine;

/// <summary>
/// A move the CPU weighs: the stone, how many cells it moves, how many stones die with it and how
/// many cells the team will have left after it.
/// </summary>
public class MovimentoMatar {
    public GameObject pedra;
    public int qtdeCasasMover;
    public int qtdePedrasVaoMorrer;
    public int casasQueFaltarao;
}//class
