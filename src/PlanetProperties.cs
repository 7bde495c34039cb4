/*
 * Binds the property UI to the planet selected in PlanetModel. Slider handlers write tilt and
 * orbit distance onto that planet, and ShowInfo copies its values back into the sliders before
 * swinging the details panel in. visPanel remembers the last panel shown so that Close can swing
 * it out again. Close(true) also retracts the property panel, which PlanetModel relies on when
 * returning to inventory or ending the game.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlanetProperties : MonoBehaviour {

    PlanetModel model;
    private GameObject visPanel;
    private GameObject details;
    private GameObject help;

	public PlanetProperties() {
    }

    // Use this for initialization
    void Start () {
        model = GameObject.Find("Planet Model").GetComponent<PlanetModel>();
        details = GameObject.Find("Details Panel");
        help = GameObject.Find("Help Panel");
    }
    
    // Update is called once per frame
    void Update () {
    }

    public void SetAxialTilt(GameObject obj) {
        float tilt = obj.GetComponent<Slider>().value;
        // Requires a selected planet, because GetSelectedPlanet returns null after
        // ShowInventory(true).
        model.GetSelectedPlanet().AxialTilt = tilt;
    }
    public void SetOrbitDistance(GameObject obj) {
        // The slider works on a log10 scale: a value of 2 gives distance 100, and ShowInfo inverts
        // this with Log10.
        float d = Mathf.Pow(10f, obj.GetComponent<Slider>().value);
        model.GetSelectedPlanet().OrbitDistance = d;

    }

    public void ShowHelp(string title, string details) {
        // Labels are matched by GameObject name, so a renamed label keeps its old text.
        TextMeshProUGUI[] texts = help.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI t in texts) {
            if (t.gameObject.name.Equals("Help Title Label")) {
                t.text = title;
            }
            if (t.gameObject.name.Equals("Details Label")) {
                t.text = details;
            }
        }
        ShowPanel(help);
    }

    public void Timewarp()
    {
        model.GetSelectedPlanet().Timewarp();
    }

    public void ShowInfo() {
        Slider[] sliders = details.GetComponentsInChildren<Slider>();
        foreach (Slider slider in sliders) {
            if (slider.gameObject.name.Equals("Tilt Slider")) {
                slider.value = model.GetSelectedPlanet().AxialTilt;
            }
            if (slider.gameObject.name.Equals("Orbit Slider")) {
                float d = model.GetSelectedPlanet().OrbitDistance;
                slider.value = Mathf.Log10(d);
            }
        }
        ShowPanel(details);
    }

    public void ShowPanel(GameObject show) {
        // A panel without MoveTo is still recorded as visPanel, and the property panel is still
        // pushed aside.
        MoveTo mt = show.GetComponent<MoveTo>();
        if (mt != null) {
            mt.TargetPosition = new Vector3(-75, -375, 0);
            mt.TargetRotation = new Vector3(0, 35, 0);
            mt.StartMove();
        }
        visPanel = show;

        RectTransform rt = GameObject.Find("Property Panel").GetComponent<RectTransform>();
        mt = rt.gameObject.GetComponent<MoveTo>();
        mt.TargetPosition = new Vector3(300, -50, 0);
        mt.TargetRotation = new Vector3(0, 60, 0);
        mt.StartMove();
    }

    public void Close(bool all) {
        if (visPanel != null) {
            MoveTo mt = visPanel.GetComponent<MoveTo>();
            mt.TargetPosition = new Vector3(100, -375, 0);
            mt.TargetRotation = new Vector3(0, -135, 0);
            mt.StartMove();
        }
        RectTransform rt = GameObject.Find("Property Panel").GetComponent<RectTransform>();
        // Close(true) sends the property panel off to (100, -50) turned 135°. Close(false) returns
        // it to the pose ShowPlanet uses. visPanel is not cleared, so a later Close moves the same
        // panel out again.
        if (all) {
            MoveTo mt2 = rt.gameObject.GetComponent<MoveTo>();
            mt2.TargetPosition = new Vector3(100, -50, 0);
            mt2.TargetRotation = new Vector3(0, 135, 0);
            mt2.StartMove();
        }
        else {
            MoveTo mt2 = rt.gameObject.GetComponent<MoveTo>();
            mt2.TargetPosition = new Vector3(-50, -50, 0);
            mt2.TargetRotation = new Vector3(0, 35, 0);
            mt2.StartMove();
        }
    }
}
