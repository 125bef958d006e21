using UnityEngine;
using System.Collections;

/// <summary>
/// One stone of a player. casaRelativa -1 is the paiol; the others are indices of the player's
/// path in TurnosManager.caminhoPlayers. Every change of cell passes through inTransition, since
/// PlayerScript merges the stones on the frame where the last transition ends.
/// </summary>
public class PedraScript : MonoBehaviour {

    public int player;
    public int casaRelativa = -1;
    public int casaRelativaObjetivo = -1;
    public bool inTransition;
    public bool jaMoveuNesteTurno;
    public Collider thisCollider;
    public GameObject destaque;

    Vector3 posicaoPaiol;
    float velocidade = 15f;

    void Awake() {
        // Its place in the paiol is where the scene put the stone.
        posicaoPaiol = transform.position;
        if (thisCollider == null) {
            thisCollider = GetComponent<Collider>();
        }
        thisCollider.enabled = false;
    }

    public int GetCasaRelativa() {
        return casaRelativa;
    }//GetCasaRelativa

    public int GetCasaReal() {
        if (casaRelativa < 0) {
            return -1;
        }

        return TurnosManager.caminhoPlayers[player][casaRelativa].GetSiblingIndex();
    }//GetCasaReal

    public void SairDoPaiol() {
        casaRelativaObjetivo = 0;
        StartCoroutine(Deslizar(null));
    }//SairDoPaiol

    public void MoveAnimation(int casas) {
        MoveWithKilling(casas, null);
    }//MoveAnimation

    public void MoveWithKilling(int casas, GameObject matar) {
        jaMoveuNesteTurno = true;
        casaRelativaObjetivo = casaRelativa + casas;
        StartCoroutine(Deslizar(matar));
    }//MoveWithKilling

    /// <summary>
    /// Moves cell by cell up to casaRelativaObjetivo, keeping its own height.
    /// </summary>
    IEnumerator Deslizar(GameObject matar) {
        inTransition = true;

        if (matar == null) {
            SoundManager.sManager.PlayPedraDeslizando();
        }
        else {
            SoundManager.sManager.PlayPedraDeslizandoParaMatar();
        }

        while (casaRelativa < casaRelativaObjetivo) {
            casaRelativa++;
            Vector3 destino = PosicaoNaCasa();

            while (transform.position != destino) {
                transform.position = Vector3.MoveTowards(transform.position, destino, velocidade * Time.deltaTime);
                yield return null;
            }
        }

        SoundManager.sManager.StopPedraDeslizando();
        Chegar(matar);
        inTransition = false;
    }//Deslizar

    protected virtual void Chegar(GameObject matar) {
        if (matar != null) {
            matar.SendMessage("Morrer", true);
        }

        // Relative cell 0 is only reached by leaving the paiol.
        if (casaRelativa == 0) {
            GameObject.Find("GameManager").SendMessage("VerificaSeAlgumaPedraMorreAposSaidaPaiol");
        }

        if (casaRelativa == 79 || casaRelativa == 91 || casaRelativa == 103 || casaRelativa == 115) {
            SoundManager.sManager.PlayCaveira();
            GameObject.Find("GameManager").SendMessage("PenalizaPlayerComUmTurnoSemJogar", player);
            Morrer(false);
        }
    }//Chegar

    Vector3 PosicaoNaCasa() {
        Transform casa = TurnosManager.caminhoPlayers[player][casaRelativa];
        return new Vector3(casa.position.x, transform.position.y, casa.position.z);
    }//PosicaoNaCasa

    public virtual void Morrer(bool mortaPorPedra) {
        if (mortaPorPedra) {
            SoundManager.sManager.PlayPedraMatando();
        }

        casaRelativa = -1;
        casaRelativaObjetivo = -1;
        inTransition = false;
        transform.position = posicaoPaiol;
    }//Morrer

    public virtual void MudarPosicaoInstantaneamente() {
        if (casaRelativa < 0) {
            transform.position = posicaoPaiol;
        }
        else {
            transform.position = PosicaoNaCasa();
        }
    }//MudarPosicaoInstantaneamente

    public void Destacar() {
        destaque.SetActive(true);
    }//Destacar

    public void TirarDestaque() {
        destaque.SetActive(false);
        thisCollider.enabled = false;
    }//TirarDestaque
}//class
