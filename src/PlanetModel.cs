/*
 * Runs a planet-and-asteroid game scene. Start builds four detail rows from one template, spawns a
 * starting planet and three asteroids, and starts a coroutine that drains a queue of
 * texture-render requests one at a time. Play hides the menu, switches to the inventory layout and
 * schedules repeated spawns. Layout methods tween the camera, panels and bodies through MoveTo
 * components. Drag handlers turn drops into asteroid impacts, planet mergers or order deliveries,
 * and each of these ends by focusing a planet through ShowPlanet, which shares the selectedPlanet
 * state with ShowInventory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class PlanetModel : MonoBehaviour {

    public Camera RenderCamera;
    public GameObject PlanetTemplate;
    public GameObject AsteroidTemplate;
    public Sprite[] Arrows;
    /// <summary>
    /// List order sets each planet's layout slot, because the layout methods derive x from the
    /// index.
    /// </summary>
    private List<Planet> planets;
    private List<Asteroid> asteroids;
    private Planet selectedPlanet;

    /// <summary>
    /// Created lazily by AddRenderQueue, so it can still be null when ProcessRenderQueue first
    /// polls it.
    /// </summary>
    private Queue<RenderRequest> renderQueue;

    private GameObject ord;
    private GameObject inv;

	public PlanetModel() {
    }
    
    // Use this for initialization
    void Start () {
        // GameObject.Find returns only active objects, so both panels are looked up before being
        // deactivated, and the references are kept for later toggling.
        ord = GameObject.Find("Orders Panel");
        inv = GameObject.Find("Inventory Panel");

        inv.SetActive(false);
        ord.SetActive(false);

        // The template itself becomes the Atmosphere row, and three clones under the same parent
        // add Hydrosphere, Cryosphere and Biosphere, giving four rows.
        GameObject dt = GameObject.Find("Details Template");
        PropertyDetails details = dt.GetComponent<PropertyDetails>();
        details.Name = "Atmosphere";
        details.PropertyType = PropType.Atmosphere;

        details = Object.Instantiate(dt, dt.transform.parent).GetComponent<PropertyDetails>();
        details.Name = "Hydrosphere";
        details.PropertyType = PropType.Hydrosphere;

        details = Object.Instantiate(dt, dt.transform.parent).GetComponent<PropertyDetails>();
        details.Name = "Cryosphere";
        details.PropertyType = PropType.Cryosphere;

        details = Object.Instantiate(dt, dt.transform.parent).GetComponent<PropertyDetails>();
        details.Name = "Biosphere";
        details.PropertyType = PropType.Biosphere;

        planets = new List<Planet>();

        // Starts before any request exists, and the loop simply idles one frame at a time until
        // AddRenderQueue supplies work.
        StartCoroutine(ProcessRenderQueue());
        
        GameObject go = Object.Instantiate(PlanetTemplate);
        Planet planet = go.GetComponent<Planet>();
        planet.Size = Random.Range(3f, 8f);
        // x = -40 is slot 0 of the inventory layout, which is 20 * (0 - 2).
        go.transform.Translate(-40, 0, 0);
        planets.Add(planet);

        asteroids = new List<Asteroid>();
        for (int i = 0; i < 3; i++) {
            GameObject ago = Object.Instantiate(AsteroidTemplate);
            Asteroid asteroid = ago.GetComponent<Asteroid>();
            // Asteroid i lands at 20 * (i - 2), so the three asteroids sit at -40, -20 and 0.
            ago.transform.Translate(20*(i-2), 0, 0);
            asteroids.Add(asteroid);
        }
        // The three copies were made while the template was active, so they stay active after it
        // is hidden.
        AsteroidTemplate.SetActive(false);
    }
    
    // Update is called once per frame
    void Update () {

    }

    public void Play() {
        // Hiding the template means later Instantiate copies start inactive, which is why
        // NewPlanet activates each copy.
        PlanetTemplate.SetActive(false);
        ShowInventory(true);
        GameObject obj = GameObject.Find("Main Menu Canvas");
        obj.SetActive(false);
        // InvokeRepeating calls by method name, so renaming NewPlanet or NewAsteroid stops
        // spawning without an error. Planets arrive every 40 s and asteroids every 20 s, each
        // starting after one interval.
        InvokeRepeating("NewPlanet", 40, 40);
        InvokeRepeating("NewAsteroid", 20, 20);
        GetComponent<PopulationCounter>().SpeedUp();
    }

    public void NewPlanet() {
        // The cap of five matches the five inventory slots (x = -40 to 40). New planets wait at x
        // = 200 until the next layout call moves them.
        if (planets.Count < 5) {
            GameObject go = Object.Instantiate(PlanetTemplate);
            Planet planet = go.GetComponent<Planet>();
            planet.Size = Random.Range(3f, 8f);
            go.transform.Translate(200, 0, 0);
            go.SetActive(true);
            planets.Add(planet);
        }
    }

    /// <summary>
    /// Capped at five asteroids. The template was deactivated in Start, so the copies made here
    /// are activated, as NewPlanet does.
    /// </summary>
    public void NewAsteroid() {
        if (asteroids.Count < 5) {
            GameObject ago = Object.Instantiate(AsteroidTemplate);
            Asteroid asteroid = ago.GetComponent<Asteroid>();
            ago.transform.Translate(200, 0, 0);
            ago.SetActive(true);
            asteroids.Add(asteroid);
        }
    }

    public void Exit() {
        Application.Quit();
    }

    public void ShowInventory(bool show) {
        // The orders and inventory panels are mutually exclusive.
        ord.SetActive(!show);
        inv.SetActive(show);
        // Returning to inventory clears the selection so that ShowPlanet will not treat the next
        // pick as a repeat.
        if (show) {
            if (selectedPlanet != null) {
                selectedPlanet.Deselect();
                selectedPlanet = null;
            }

            RectTransform rt = GameObject.Find("Property Panel").GetComponent<RectTransform>();
            GetComponent<PlanetProperties>().Close(true);

            MoveTo mt = RenderCamera.GetComponent<MoveTo>();
            mt.TargetPosition = new Vector3(-20, -20, -150);
            mt.TargetRotation = new Vector3(0, 0, 0);
            mt.StartMove();
            // With center 2, index 0 goes to -40 and index 4 to 40. For example, three planets sit
            // at -40, -20 and 0, and the asteroids use the same x slots 20 units lower.
            int center = 2;
            for (int i = 0; i < planets.Count; i++) {
                float x = 20 * (i-center);
                Planet p = planets[i];
                mt = p.GetComponent<MoveTo>();
                // A MoveTo is added on demand to any body that lacks one.
                if (mt == null) {
                    mt = p.gameObject.AddComponent<MoveTo>();
                }
                mt.TargetPosition = new Vector3(x, 0, 0);
                mt.Duration = 1.5f;
                mt.StartMove();
            }
            for (int i = 0; i < asteroids.Count; i++) {
                float x = 20 * (i-center);
                Asteroid a = asteroids[i];
                mt = a.GetComponent<MoveTo>();
                if (mt == null) {
                    mt = a.gameObject.AddComponent<MoveTo>();
                }
                mt.TargetPosition = new Vector3(x, -20, 0);
                mt.Duration = 1.5f;
                mt.StartMove();
            }
        }

    }

    public void ShowPlanet(Planet p)
    {
        // Picking the already selected planet returns early, so the layout is not rerun.
        if (selectedPlanet == p)
        {
            return;
        }
        if (selectedPlanet != null)
        {
            selectedPlanet.Deselect();
        }
        selectedPlanet = p;
        p.Select();
            // Passing false only swaps to the orders panel and skips the branch that would clear
            // selectedPlanet.
            ShowInventory(false);
        RectTransform rt = GameObject.Find("Property Panel").GetComponent<RectTransform>();
            MoveTo mt = rt.gameObject.GetComponent<MoveTo>();
            mt.TargetPosition = new Vector3(-50, -50, 0);
            mt.TargetRotation = new Vector3(0, 35, 0);
            mt.StartMove();

            mt = RenderCamera.GetComponent<MoveTo>();
            mt.TargetPosition = new Vector3(0, 0, -32);
            mt.TargetRotation = new Vector3(0, 0, 0);
            mt.StartMove();

            // Centering on p's index puts p at x = 0 with neighbours 50 apart. For example, with p
            // at index 1 of 3 the positions are -50, 0 and 50. Every planet except p is given Hide
            // as its move-completion callback.
            int center = planets.IndexOf(p);
            for (int i = 0; i < planets.Count; i++) {
                float x = 50 * (i-center);
                Planet pl = planets[i];
                mt = pl.GetComponent<MoveTo>();
                if (mt == null) {
                    mt = pl.gameObject.AddComponent<MoveTo>();
                }
                mt.TargetPosition = new Vector3(x, 0, 0);
                mt.Duration = 1.5f;
                if (pl == p) {
                    mt.StartMove();
                }
                else {
                    mt.StartMove(pl.Hide);
                }
            }

            // The on-screen name label follows the newly selected planet.
            TextMeshProUGUI label = GameObject.Find("Name Label").GetComponent<TextMeshProUGUI>();
            label.text = p.Name;
        }

    public void ShowPlanetMover()
    {
        MoveTo mt = RenderCamera.GetComponent<MoveTo>();
        mt.TargetPosition = new Vector3(-300, 0, 0);
        mt.TargetRotation = new Vector3(0, 107, 0);
        mt.StartMove();
    }

    public Planet GetSelectedPlanet() {
        return selectedPlanet;
    }

    /// <summary>
    /// A flush rebuilds the queue as r followed only by the previously queued noise-only requests,
    /// in their old order. For example, [N1, F1, N2] becomes [r, N1, N2]. Reusing r as the loop
    /// variable does not alter the enqueued copy, because RenderRequest is a struct.
    /// </summary>
    public void AddRenderQueue(RenderRequest r, bool flush)
    {
        if (renderQueue == null)
        {
            renderQueue = new Queue<RenderRequest>();
        }
        if (flush)
        {
            Queue<RenderRequest> tmp = new Queue<RenderRequest>();
            tmp.Enqueue(r);
            while (renderQueue.Count > 0)
            {
                r = renderQueue.Dequeue();
                if (r.noiseOnly)
                {
                    tmp.Enqueue(r);
                }
            }
            renderQueue = tmp;
        }
        else
        {
            renderQueue.Enqueue(r);
        }
    }

    /// <summary>
    /// At most one request is handled per pass. The result of the Generate call is yielded, so
    /// Unity waits on it when it is a nested coroutine or yield instruction, and the trailing yield
    /// adds a frame before the next request. The loop runs until the component stops its
    /// coroutines.
    /// </summary>
    public IEnumerator ProcessRenderQueue()
    {
        while (true)
        {
            if (renderQueue != null && renderQueue.Count > 0)
            {
                RenderRequest r = renderQueue.Dequeue();
                if (r.noiseOnly)
                {
                    yield return r.p.GenerateNoiseTexture(r.mipLevel);
                }
                else
                {
                    yield return r.p.GenerateTexture(r.mipLevel);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Accepts exactly the cases Drag acts on: a planet onto a TargetOnly target or onto another
    /// planet, and an asteroid onto a planet. Everything else is rejected.
    /// </summary>
    public bool AcceptDrag(Draggable from, Draggable target) {
        Planet fromPlanet = from.gameObject.GetComponent<Planet>();
        if (fromPlanet != null)
        {
            if (target.TargetOnly)
            {
                return true;
            }
            Planet targetPlanet = target.gameObject.GetComponent<Planet>();
            if (targetPlanet != null) {
                return true;
            }
        }
        Asteroid asteroid = from.gameObject.GetComponent<Asteroid>();
        if (asteroid != null) {
            Planet targetPlanet = target.gameObject.GetComponent<Planet>();
            if (targetPlanet != null) {
                return true;
            }
        }
        return false;    
    }

    public void Drag(Draggable from, Draggable target)
    {
        Planet fromPlanet = from.gameObject.GetComponent<Planet>();
        if (fromPlanet != null)
        {
            if (target.TargetOnly)
            {
                DeliverPlanet(fromPlanet, target);
            }

            Planet targetPlanet = target.gameObject.GetComponent<Planet>();
            if (targetPlanet != null)
            {
                CollidePlanets(fromPlanet, targetPlanet);
            }
        }
        // The asteroid check is independent of the planet branch above.
        Asteroid asteroid = from.gameObject.GetComponent<Asteroid>();
        if (asteroid != null)
        {
            Planet targetPlanet = target.gameObject.GetComponent<Planet>();
            if (targetPlanet != null)
            {
                CollideAsteroid(targetPlanet, asteroid);
            }
        }
    }

    /// <summary>
    /// Removing from the list first keeps the layout loops from touching an object whose
    /// destruction is pending until frame end.
    /// </summary>
    public void RemovePlanet(Planet p) {
            planets.Remove(p);
            Object.Destroy(p.gameObject);
    }

    private void CollideAsteroid(Planet p, Asteroid a) {
        // Ice feeds the hydrosphere and rock the atmosphere, and the message shows both ×100 as
        // percentages. For example, ice 0.05 reads "+5.0 % Water". The impact always wipes the
        // biosphere.
        p.hydro += a.ice;
        GetComponent<PopulationCounter>().Message(string.Format("Gained +{0:F1} % Water, +{1:F1} % Air", 
            a.ice*100, a.rock*100));
        p.atmo += a.rock;
        p.bio = 0;
        asteroids.Remove(a);
        Object.Destroy(a.gameObject);
        // If p is already selected, ShowPlanet returns at once and the layout stays as it was.
        ShowPlanet(p);
    }

    private void CollidePlanets(Planet planet, Planet p) {
        // Lerp at 0.5 is a plain average; for example, hydro 0.2 and 0.6 give 0.4. Volumes add,
        // and the dragged planet is removed while the target survives.
        p.hydro = Mathf.Lerp(p.hydro, planet.hydro, 0.5f);
        p.atmo = Mathf.Lerp(p.atmo, planet.atmo, 0.5f);
        p.Volume = p.Volume + planet.Volume;
        p.bio = 0;
        GetComponent<PopulationCounter>().Message("Biosphere destroyed");
        RemovePlanet(planet);
        ShowPlanet(p);
    }

    private void DeliverPlanet(Planet p, Draggable target) {
        ShowPlanet(p);
        Order order = target.gameObject.GetComponent<Order>();
        // On success the player wins, the planet teleports, the order object is destroyed and a
        // replacement planet is spawned at once, subject to NewPlanet's cap of five.
        if (order != null && order.Accept(p)) {
            GetComponent<PopulationCounter>().Win();
            p.Teleport();
            Object.Destroy(order.gameObject);
            NewPlanet();
        } else {
            GetComponent<PopulationCounter>().Message("Planet is not to specification");
        }
    }


	public void EndGame() {
        GetComponent<PlanetProperties>().Close(true);
        // Invoke by name reloads the scene after 10 s.
        Invoke("Reload",10f);
	}
	public void Reload() {
        // Reloading the active scene by build index resets every object and all game state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}
}

/// <summary>
/// A texture job: noiseOnly selects GenerateNoiseTexture over GenerateTexture, and mipLevel is
/// passed to either one.
/// </summary>
public struct RenderRequest {
    public Planet p;
    public int mipLevel;
    public bool noiseOnly;
}
