/*
 * Sits on a child trigger of a die. While that trigger touches an object tagged Tabuleiro and the
 * die is asleep, it reports the opposite face to DadosManager under the parent's name.
 */
using UnityEngine;

public class DadoValorScript : MonoBehaviour {
    public int valor = 1;

    int valorOposto;
    DadoScript ds;
    string nome;
    DadosManager dm;

    void Awake() {
        // The face touching the board is the bottom one, so face 1 reports 6.
        valorOposto = 7 - valor;
        ds = transform.parent.GetComponent<DadoScript>();
        nome = transform.parent.name;
        dm = GameObject.Find("GameManager").GetComponent<DadosManager>();
    }

    void OnTriggerStay(Collider other) {
        if (other.tag != "Tabuleiro") {
            return;
        }

        if (ds.ChecaRolagemAcabou())
            dm.DefineValor(nome, valorOposto);

    }//Trigger
}
