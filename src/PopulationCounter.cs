/*
 * Each frame adds Growth times the frame's seconds to the population and writes it on the
 * population label. When the population reaches Capacity, it stops, posts a message and calls
 * EndGame on the PlanetModel of its own object, once, since ended stays set.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Counts the home world's population in billions; the round ends when it reaches the capacity.
/// </summary>
public class PopulationCounter : MonoBehaviour {

    public float Population = 1;
    public float Capacity = 2;
    /// <summary>
    /// At 0.001 a second the default climb from 1 to 2 billion takes 1000 seconds, and each SpeedUp
    /// makes it ten times faster.
    /// </summary>
    public float Growth = 0.001f;
    private TextMeshProUGUI populationLabel;
    private TextMeshProUGUI messageLabel;
    private bool ended;

    void Start () {
        populationLabel = GameObject.Find("Population Label").GetComponent<TextMeshProUGUI>();
        messageLabel = GameObject.Find("Message Label").GetComponent<TextMeshProUGUI>();
    }

    void Update () {
        if (ended) {
            return;
        }
        Population += Growth * Time.deltaTime;
        populationLabel.text = string.Format("Population {0:F2} of {1:F2} billion", Population, Capacity);
        if (Population >= Capacity) {
            ended = true;
            Message("The home world is full");
            GetComponent<PlanetModel>().EndGame();
        }
    }

    public void SpeedUp() {
        Growth *= 10;
    }

    public void Win() {
        Capacity += 0.5f;
        Message("Planet delivered");
    }

    public void Message(string text) {
        messageLabel.text = text;
    }
}
