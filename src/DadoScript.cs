/*
 * Launches a physics die from a fixed height with a random impulse and spin, reports that it has
 * stopped once its Rigidbody sleeps, and plays a collision sound that scales with impact speed.
 */
using UnityEngine;

public class DadoScript : MonoBehaviour {
    float forca = 31;
    float torque = 80;
    public float alturaLancamento;
    Vector3 posLancamento;
    Rigidbody rb;

    void Awake() {
        rb = GetComponent<Rigidbody>();
        rb.maxAngularVelocity = 30;
        posLancamento = new Vector3(transform.position.x, alturaLancamento, transform.position.z);
    }

    public void RolaDado() {
        transform.position = posLancamento;
        rb.AddForce(Random.onUnitSphere * forca, ForceMode.Impulse);
        rb.AddTorque(Random.onUnitSphere * torque, ForceMode.Impulse);
    }//RolaDado

    public bool ChecaRolagemAcabou() {
        if (rb.IsSleeping()) {
            return true;
        }

        return false;
    }//ChecaRolagemAcabou

    void OnCollisionEnter(Collision collision) {
        // Only impacts faster than 0.3 make a sound, at volume magnitude/5 clamped to 0.05–1; a
        // hit at 2.5 plays at 0.5, and one at 10 plays at 1.
        if (collision.relativeVelocity.magnitude > 0.3f)
            SoundManager.sManager.PlayDadosSound(Mathf.Clamp(collision.relativeVelocity.magnitude / 5, 0.05f, 1));
    }
}
