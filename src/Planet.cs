/*
 * A planet holds water, air and life shares, a size kept in its scale, a tilt, and an orbit
 * distance that decides how much water is frozen. Start finds the PlanetModel, draws a name and a
 * noise seed, and queues a noise-only request, then a level-2 one through Deselect. Select queues
 * level 0 flagged true, and changing the orbit or running Timewarp calls it. Both generators are
 * coroutines that yield once per row; GenerateTexture paints from the noise field that
 * GenerateNoiseTexture stores.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class Planet : MonoBehaviour, IPointerClickHandler {

    public float hydro;
    public float atmo;
    public float bio;
    public string Name;
    private PlanetModel model;
    private float axialTilt;
    private float orbitDistance = 100;
    private int seed;
    private float[] noise;

    void Start () {
        model = GameObject.Find("Planet Model").GetComponent<PlanetModel>();
        Name = "Planet " + Random.Range(100, 1000);
        seed = Random.Range(0, int.MaxValue);
        model.AddRenderQueue(new RenderRequest { p = this, mipLevel = 0, noiseOnly = true }, false);
        Deselect();
    }

    public void OnPointerClick(PointerEventData eventData) {
        model.ShowPlanet(this);
    }

    public float Size {
        get { return transform.localScale.x; }
        set { transform.localScale = new Vector3(value, value, value); }
    }

    public float Volume {
        get { return Size * Size * Size; }
        set { Size = Mathf.Pow(value, 1f / 3f); }
    }

    public float AxialTilt {
        get { return axialTilt; }
        set {
            axialTilt = value;
            transform.localEulerAngles = new Vector3(0, 0, value);
        }
    }

    public float OrbitDistance {
        get { return orbitDistance; }
        set {
            orbitDistance = value;
            Select();
        }
    }

    /// <summary>
    /// The frozen share of the surface: no ice within 100, all water frozen from 1000.
    /// </summary>
    public float Ice {
        // For example, at an orbit of 100 the log is 2, so nothing is frozen; at 316 half the
        // water is frozen; from 1000 all of it is. Orbits closer than 100 clamp to no ice.
        get { return hydro * Mathf.Clamp01(Mathf.Log10(orbitDistance) - 2); }
    }

    public void Select() {
        model.AddRenderQueue(new RenderRequest { p = this, mipLevel = 0 }, true);
    }

    public void Deselect() {
        model.AddRenderQueue(new RenderRequest { p = this, mipLevel = 2 }, false);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Teleport() {
        model.RemovePlanet(this);
    }

    /// <summary>
    /// Life moves half-way towards what the liquid water and the air can carry.
    /// </summary>
    public void Timewarp() {
        // For example, with hydro 0.6, atmo 0.2 and no ice, the target is min(0.6, 0.2) = 0.2, so
        // bio goes 0, 0.1, 0.15 over two calls. With all water frozen, the target is 0.
        bio = Mathf.Lerp(bio, Mathf.Clamp01(System.Math.Min(hydro - Ice, atmo)), 0.5f);
        Select();
    }

    /// <summary>
    /// The same heights for the same planet each time.
    /// </summary>
    public IEnumerator GenerateNoiseTexture(int mipLevel) {
        int size = 256 >> mipLevel;
        System.Random random = new System.Random(seed);
        float[] heights = new float[size * size];
        for (int y = 0; y < size; y++) {
            for (int x = 0; x < size; x++) {
                heights[y * size + x] = (float)random.NextDouble();
            }
            yield return null;
        }
        noise = heights;
    }

    /// <summary>
    /// Ice, liquid water, life and bare rock by height, so the share of each colour follows the planet.
    /// </summary>
    public IEnumerator GenerateTexture(int mipLevel) {
        if (noise == null) {
            yield return GenerateNoiseTexture(0);
        }
        int size = 256 >> mipLevel;
        float ice = Ice;
        Texture2D tex = new Texture2D(size, size);
        for (int y = 0; y < size; y++) {
            for (int x = 0; x < size; x++) {
                // The noise is 256 wide at any level, so level 2 (64 pixels) samples every fourth
                // value each way: pixel (x, y) reads noise (4x, 4y).
                float h = noise[(y << mipLevel) * 256 + (x << mipLevel)];
                Color c = Color.grey;
                // Heights are uniform in [0, 1), so about Ice of the pixels turn white, hydro
                // minus Ice blue, bio green and the rest grey. For example, hydro 0.3 with no ice
                // gives about 30 % blue.
                if (h < ice) {
                    c = Color.white;
                } else if (h < hydro) {
                    c = Color.blue;
                } else if (h < hydro + bio) {
                    c = Color.green;
                }
                tex.SetPixel(x, y, c);
            }
            yield return null;
        }
        tex.Apply();
        GetComponent<Renderer>().material.mainTexture = tex;
    }
}
