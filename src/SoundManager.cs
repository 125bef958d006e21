/*
 * Holds the scene's audio sources behind a static instance that is set in Awake, so other scripts
 * reach it through SoundManager.sManager without a reference. If several exist, the last one to
 * wake is used. Every Play method returns early when the static soundOn is false.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
    public static SoundManager sManager;
    public static bool soundOn = true;

    public AudioSource[] dados;
    public AudioSource pedraDeslizando;
    public AudioSource pedraMatando;
    public AudioSource fogosArtificio;
    public AudioSource caveira;
    public AudioSource perder;
    public AudioSource juntarPedras;

    void Awake() {
        sManager = this;
    }

    public void PlayDadosSound(float v) {
        if (!soundOn) {
            return;
        }

        // Random.Range with int arguments excludes the upper bound, so the index falls within
        // dados.
        int i = Random.Range(0, dados.Length);
        dados[i].volume = v;
        dados[i].Play();
    }//PlayDadosSound

    public void PlayPedraMatando() {
        if (!soundOn) {
            return;
        }

        pedraMatando.Play();
    }//PlayPedraMatando

    public void PlayJuntarPedras() {
        if (!soundOn) {
            return;
        }

        juntarPedras.Play();
    }//PlayJuntarPedras

    public void PlayPerder() {
        if (!soundOn) {
            return;
        }

        perder.Play();
    }//PlayPerder

    public void PlayCaveira() {
        if (!soundOn) {
            return;
        }

        caveira.Play();
    }//PlayCaveira

    public void PlayFogosArtificio() {
        if (!soundOn) {
            return;
        }

        fogosArtificio.Play();
    }//PlayFogosArtificio

    public void PlayPedraDeslizando() {
        if (!soundOn) {
            return;
        }

        // Both sliding methods share one source and set the pitch each time, because the kill
        // variant leaves it at 1.7.
        pedraDeslizando.pitch = 1f;
        pedraDeslizando.Play();
    }

    public void PlayPedraDeslizandoParaMatar() {
        if (!soundOn) {
            return;
        }

        pedraDeslizando.pitch = 1.7f;
        pedraDeslizando.Play();
    }

    public void StopPedraDeslizando() {
        // Has no soundOn check, so a slide that started before sound was turned off can still be
        // stopped.
        pedraDeslizando.Stop();
    }
}
