using UnityEngine;

/// <summary>
/// Um movimento que o CPU avalia: a pedra, quantas casas anda, quantas pedras morrem com ele e
/// quantas casas faltarão ao time depois dele.
/// </summary>
public class MovimentoMatar {
    public GameObject pedra;
    public int qtdeCasasMover;
    public int qtdePedrasVaoMorrer;
    public int casasQueFaltarao;
}//class
