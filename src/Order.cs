using UnityEngine;
using TMPro;

/// <summary>
/// The least shares of water, air and life that a delivered planet must have.
/// </summary>
public class Order : MonoBehaviour {

    public float Water;
    public float Air;
    public float Life;

    void Start () {
        GetComponent<TextMeshProUGUI>().text = string.Format("Water {0:F0} %, Air {1:F0} %, Life {2:F0} %",
            Water*100, Air*100, Life*100);
    }

    public bool Accept(Planet p) {
        return p.hydro >= Water && p.atmo >= Air && p.bio >= Life;
    }
}
