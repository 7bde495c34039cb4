/*
 * Data only: an asteroid's ice and rock amounts, with no behaviour.
 */
using UnityEngine;

public class Asteroid : MonoBehaviour {

    public float ice;
    public float rock;
}
