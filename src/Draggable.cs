/*
 * Hands a drop on its object to the PlanetModel on "Planet Model": AcceptDrag decides whether the
 * dragged Draggable may land here, and only then does Drag act.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IDropHandler {

    public bool TargetOnly;

    public void OnDrop(PointerEventData eventData) {
        PlanetModel model = GameObject.Find("Planet Model").GetComponent<PlanetModel>();
        Draggable dragged = eventData.pointerDrag.GetComponent<Draggable>();
        if (model.AcceptDrag(dragged, this)) {
            model.Drag(dragged, this);
        }
    }
}
