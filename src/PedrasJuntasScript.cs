using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pedras juntas de um jogador: anda e morre como uma pedra só. As pedras da lista ficam
/// escondidas e acompanham a casa do grupo.
/// </summary>
public class PedrasJuntasScript : PedraScript {

    public List<GameObject> pedrasJuntas = new List<GameObject>();
    /// <summary>
    /// Sprites para 2, 3 e 4 pedras.
    /// </summary>
    public Sprite[] spritePedrasJuntas = new Sprite[3];

    public void AdicionarPedra(GameObject pedra) {
        casaRelativa = pedra.GetComponent<PedraScript>().casaRelativa;
        casaRelativaObjetivo = casaRelativa;
        AdicionarPedraNoLoad(pedra);

        if (pedrasJuntas.Count > 1) {
            SoundManager.sManager.PlayJuntarPedras();
        }
    }//AdicionarPedra

    public void AdicionarPedraNoLoad(GameObject pedra) {
        player = pedra.GetComponent<PedraScript>().player;
        pedrasJuntas.Add(pedra);
        pedra.SetActive(false);

        if (pedrasJuntas.Count > 1) {
            GetComponent<SpriteRenderer>().sprite = spritePedrasJuntas[pedrasJuntas.Count - 2];
        }
    }//AdicionarPedraNoLoad

    protected override void Chegar(GameObject matar) {
        for (int i = 0; i < pedrasJuntas.Count; i++) {
            PedraScript p = pedrasJuntas[i].GetComponent<PedraScript>();
            p.casaRelativa = casaRelativa;
            p.casaRelativaObjetivo = casaRelativa;
        }

        base.Chegar(matar);
    }//Chegar

    public override void Morrer(bool mortaPorPedra) {
        base.Morrer(mortaPorPedra);

        for (int i = 0; i < pedrasJuntas.Count; i++) {
            pedrasJuntas[i].SetActive(true);
            pedrasJuntas[i].GetComponent<PedraScript>().Morrer(false);
        }
        pedrasJuntas.Clear();
        gameObject.SetActive(false);
    }//Morrer
}//class
