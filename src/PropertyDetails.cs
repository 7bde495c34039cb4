using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class PropertyDetails : MonoBehaviour, IPointerClickHandler {

    public PropType PropertyType;
    private string propName;

    /// <summary>
    /// Also written on the row's own label.
    /// </summary>
    public string Name {
        get { return propName; }
        set {
            propName = value;
            GetComponent<TextMeshProUGUI>().text = value;
        }
    }

    /// <summary>
    /// Shows the selected planet's share of this sphere on the help panel; like PlanetProperties'
    /// handlers, it assumes a planet is selected.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        GameObject model = GameObject.Find("Planet Model");
        Planet p = model.GetComponent<PlanetModel>().GetSelectedPlanet();
        float[] shares = { p.atmo, p.hydro, p.Ice, p.bio };
        model.GetComponent<PlanetProperties>().ShowHelp(Name, string.Format("{0:F1} %", shares[(int)PropertyType] * 100));
    }
}

public enum PropType {
    Atmosphere,
    Hydrosphere,
    Cryosphere,
    Biosphere
}
