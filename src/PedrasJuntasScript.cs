/*
 * Stands for merged stones as one piece: a PedraScript subclass that keeps its members as hidden
 * GameObjects. Adding a stone takes over its owner and, outside loading, its cell, and swaps the
 * stack sprite by count. On arrival each member's cell is synced before the base arrival runs; on
 * death each member is shown and killed alone, then the list is cleared and the stack hidden.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A player's merged stones: moves and dies as a single stone. The stones in the list stay hidden
/// and follow the group's cell.
/// </summary>
public class PedrasJuntasScript : PedraScript {

    public List<GameObject> pedrasJuntas = new List<GameObject>();
    /// <summary>
    /// Sprites for 2, 3 and 4 stones.
    /// </summary>
    public Sprite[] spritePedrasJuntas = new Sprite[3];

    public void AdicionarPedra(GameObject pedra) {
        // The stack takes the added stone's cell as both its current and target cell.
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
            // Two stones use sprite 0, three use sprite 1 and four use sprite 2; a single stone
            // keeps the current sprite.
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
            // Members always die with false, whatever argument the stack received.
            pedrasJuntas[i].GetComponent<PedraScript>().Morrer(false);
        }
        pedrasJuntas.Clear();
        gameObject.SetActive(false);
    }//Morrer
}//class
