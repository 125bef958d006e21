/*
 * Tracks one or two dice. RolaDados activates and launches them, DadoValorScript callbacks feed
 * DefineValor by die name, and ChecaValoresDefinidos turns true once every rolled die has
 * reported. EntregaValores then returns both stored values, and the second keeps its last value
 * when only one die was rolled.
 */
using UnityEngine;

public class DadosManager : MonoBehaviour {
    public GameObject[] dados;
    int valorDado1;
    int valorDado2;
    bool doisDados;
    bool valoresDefinidos;
    bool valor1Definido;
    bool valor2Definido;

    void Start() {
        for (int i = 0; i < dados.Length; i++) {
            dados[i].SetActive(false);
        }
    }

    public void RolaDados(bool dD) {
        doisDados = dD;

        // The flags are cleared before launching, so only reports that arrive after this call
        // complete the roll.
        valoresDefinidos = false;
        valor1Definido = false;
        valor2Definido = false;
        if (doisDados) {
            for (int i = 0; i < dados.Length; i++) {
                dados[i].SetActive(true);
            }
        }
        else {
            // Single-die mode indexes 0 and 1 directly, so dados needs at least two entries.
            dados[0].SetActive(true);
            dados[1].SetActive(false);
        }

        foreach (GameObject dado in dados) {
            if (dado.activeSelf)
                dado.GetComponent<DadoScript>().RolaDado();
        }
    }//RolaDados

    public int[] EntregaValores() {
        int[] valores = new int[2];

        valores[0] = valorDado1;
        valores[1] = valorDado2;

        return valores;
    }

    public void DefineValor(string nome, int val) {
        switch (nome) {
            // Names other than Dado1 and Dado2 are ignored and change no flag.
            default:
                break;
            case "Dado1":
                valorDado1 = val;
                valor1Definido = true;
                break;
            case "Dado2":
                valorDado2 = val;
                valor2Definido = true;
                break;
        }//Switch

        // With two dice both flags are needed, and with one only Dado1 counts. A resting die
        // reports again on every trigger stay, which rewrites the same value.
        if ((doisDados && valor1Definido && valor2Definido) || (!doisDados && valor1Definido))
            valoresDefinidos = true;
    }//DefineValor

    public bool ChecaValoresDefinidos() {
        return valoresDefinidos;
    }//ChecaValoresDefinidos

    public void Output(string saida) {
        Debug.Log(string.Format("[DadosManager] console {0}",saida));
    }//Output
}
