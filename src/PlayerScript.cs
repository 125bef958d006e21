/*
 * Manages a player's four stones and two stack objects that merge stones sharing a square. Update
 * waits for the frame in which every stone and stack has stopped its transition, then runs the
 * merge checks once: stack onto stack, loose stone onto stack, and loose stone with loose stone.
 * It also counts the stones still in the paiol and releases them, which are marked by relative
 * square -1.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI; 

public class PlayerScript : MonoBehaviour {

    public bool naoJogaUmturno;
    public bool jogaNovamente;
    public PedraScript[] pedras;
    public PedrasJuntasScript[] pedrasJuntas;
    public List<Transform> pedrasAJuntarem;
    /// <summary>
    /// Holds the previous frame's result, so merging fires only on the change from moving to still.
    /// </summary>
    private bool lastInTransitionState;

    // Update is called once per frame
    void Update() {
        if (lastInTransitionState && !CheckInTransitionState()) {
            VerificaJuntarPedras();
        }
        lastInTransitionState = CheckInTransitionState();
    }

    bool CheckInTransitionState() {
        // The loop counts are fixed, so pedras needs four entries and pedrasJuntas needs two.
        for (int i = 0; i < 4; i++) {
            if (pedras[i].inTransition) {
                return true;
            }
        }
        for (int i = 0; i < 2; i++) {
            if (pedrasJuntas[i].inTransition) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Releases stones from the paiol in array order, up to quantidadePedras. With 0 the count goes
    /// negative and never reaches 0, so every stone still in the paiol leaves.
    /// </summary>
    public void SairComPedra(int quantidadePedras) {
        for (int i = 0; i < pedras.Length; i++) {
            if (pedras[i].GetCasaRelativa() != -1) {
                continue;
            }

            pedras[i].SairDoPaiol();

            quantidadePedras--;

            if (quantidadePedras == 0) {
                break;
            }
        }
    }//SairComPedra

    public int GetPedrasNoPaiol() {
        int cont = 0;
        for (int i = 0; i < pedras.Length; i++) {
            if (pedras[i].GetCasaRelativa() == -1) {
                cont++;
            }
        }

        return cont;
    }//GetPedrasNoPaiol

    /// <summary>
    /// Stacks are merged with each other first, so any loose stones that follow join whichever
    /// stack is left. Loose pairs are checked last.
    /// </summary>
    public void VerificaJuntarPedras() {
        VerificaJuntarPedrasJuntas();
        VerificaJuntarPedrasAPedrasJuntas();
        VerificarJuntarPedraAPedra();
    }//VerificaJuntarPedras

    void VerificaJuntarPedrasJuntas() {
        //Verifica se alguem chegou em alguma Pedra Junta    
        if (!pedrasJuntas[0].gameObject.activeSelf || !pedrasJuntas[1].gameObject.activeSelf || pedrasJuntas[0].GetCasaRelativa() != pedrasJuntas[1].GetCasaRelativa()) {
            return;
        }

        // Moves every stone from the second stack into the first, then empties and hides the
        // second, which leaves pedrasJuntas[0] as the only active stack.
        for (int j = 0; j < pedrasJuntas[1].pedrasJuntas.Count; j++) {
            pedrasJuntas[0].AdicionarPedra(pedrasJuntas[1].pedrasJuntas[j]);
        }
        pedrasJuntas[1].pedrasJuntas.Clear();
        pedrasJuntas[1].gameObject.SetActive(false);
    }//VerificaJuntarPedrasJuntas

    void VerificaJuntarPedrasAPedrasJuntas() {
        for (int i = 0; i < 2; i++) {
            if (!pedrasJuntas[i].gameObject.activeSelf) {
                continue;
            }

            for (int j = 0; j < 4; j++) {
                if (pedras[j].gameObject.activeSelf && pedrasJuntas[i].GetCasaRelativa() == pedras[j].GetCasaRelativa()) {
                    pedrasJuntas[i].AdicionarPedra(pedras[j].gameObject);
                }
            }
        }
    }//VerificaJuntarPedrasAPedrasJuntas

    void VerificarJuntarPedraAPedra() {
        for (int i = 0; i < 4; i++) {
            for (int j = i + 1; j < 4; j++) {
                // Stones at -1 are still in the paiol and must never be stacked, even though they
                // share that value.
                if (pedras[i].gameObject.activeSelf && pedras[j].gameObject.activeSelf && pedras[i].GetCasaRelativa() == pedras[j].GetCasaRelativa() && pedras[i].GetCasaRelativa() != -1 && pedras[j].GetCasaRelativa() != -1) {
                    // Without this check, three stones on one square would add stone 0 twice,
                    // through the pairs (0,1) and (0,2).
                    if (pedrasAJuntarem.IndexOf(pedras[i].transform) == -1)//Se não achar a pedra na lista -> -1
                        pedrasAJuntarem.Add(pedras[i].transform);
                    if (pedrasAJuntarem.IndexOf(pedras[j].transform) == -1)
                        pedrasAJuntarem.Add(pedras[j].transform);
                }//if
            }//for
        }//for

        if (pedrasAJuntarem.Count > 0) {
            // Takes the first inactive stack, or else the second. Every collected stone goes into
            // this one stack, even when the pairs came from different squares.
            PedrasJuntasScript p = !pedrasJuntas[0].gameObject.activeSelf ? pedrasJuntas[0] : pedrasJuntas[1];

            p.gameObject.SetActive(true);
            // The stack copies the first collected stone's transform, so it appears where that
            // stone stood.
            p.transform.position = pedrasAJuntarem[0].position;
            p.transform.rotation = pedrasAJuntarem[0].rotation;
            p.transform.localScale = pedrasAJuntarem[0].localScale;
            for (int i = 0; i < pedrasAJuntarem.Count; i++) {
                p.AdicionarPedra(pedrasAJuntarem[i].gameObject);
            }
            pedrasAJuntarem.Clear();
        }//verifica if
	}//VerificarJuntarPedraAPedra
}//class
