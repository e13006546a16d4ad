/*
 * Builds the whole main menu at runtime. Start creates a camera, two directional lights with fog,
 * a ground backdrop, an overlay canvas with PLAY and QUIT buttons, and ambient audio. Update then
 * runs a parade in which one zombie at a time walks across the view and is replaced after a short
 * random pause, and it also triggers occasional snarl sounds on a separate 2D source. PLAY resets
 * the run data held by GameManager and loads the shooter scene, and QUIT exits the application.
 * Props are kept in a list so OnDestroy can remove them, and both the props and the parade read
 * terrain height, so the backdrop must be built before they spawn.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to any GameObject in MainMenuScene.
/// Generates the ground plane, camera, lighting, and UI canvas at runtime.
/// PLAY button loads ShooterScene.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    // ================================================================
    //  INSPECTOR
    // ================================================================
    private const string ShooterSceneName = "ShooterScene";

    /// <summary>
    /// One entry is picked at random for each spawn; a null or empty array leaves the parade idle.
    /// </summary>
    [Header("Zombie Parade")]
    [SerializeField] private GameObject[] zombiePrefabs;
    /// <summary>
    /// When set, this replaces the controller on the first Animator found in each spawned zombie;
    /// when null, the prefab's own controller stays.
    /// </summary>
    [SerializeField] private RuntimeAnimatorController zombieAnimatorController;
    /// <summary>
    /// Units per second along the zombie's facing. A crossing runs from x = ±8 to past |x| = 9,
    /// which is 17 units, about 14 seconds at 1.2.
    /// </summary>
    [SerializeField] private float zombieWalkSpeed = 1.2f;

    /// <summary>
    /// When a sprite is assigned, BuildUI shows it as the title; otherwise it falls back to a bold
    /// TextMeshPro title.
    /// </summary>
    [Header("Title")]
    [SerializeField] private Sprite titleImage;

    // ================================================================
    //  RUNTIME STATE
    // ================================================================
    private Camera menuCamera;
    /// <summary>
    /// The single zombie on screen, or null between crossings; Update moves it and destroys it at
    /// the edge.
    /// </summary>
    private GameObject currentZombie;
    private Animator currentAnimator;
    /// <summary>
    /// Counts seconds only while no zombie walks, and is reset to 0 only when a zombie leaves, so
    /// it does not advance during a crossing.
    /// </summary>
    private float zombieTimer;
    /// <summary>
    /// True from SpawnZombie until the zombie passes zombieMaxX. Update also checks currentZombie,
    /// so a zombie destroyed elsewhere drops Update into the spawn branch.
    /// </summary>
    private bool zombieWalking;
    /// <summary>
    /// Wait before the next spawn: 1 s for the first zombie, then a fresh 2–4 s after each
    /// crossing.
    /// </summary>
    private float nextSpawnDelay;
    /// <summary>
    /// Absolute x beyond which the walking zombie is removed. It is set to 9 in Start, one unit
    /// past the ±8 spawn points, so a zombie always starts inside the bound.
    /// </summary>
    private float zombieMaxX;
    /// <summary>
    /// Whichever title element BuildUI creates is stored here; the other stays null.
    /// </summary>
    private Image titleImageUI;
    private TextMeshProUGUI titleTextUI;

    /// <summary>
    /// Looping 2D source for the forest ambience; it plays only when the clip resource loads.
    /// </summary>
    private AudioSource ambientSource;
    /// <summary>
    /// A separate non-looping source lets snarls play over the ambience; its pitch and volume are
    /// re-randomised for each snarl.
    /// </summary>
    private AudioSource zombieSnarlSource;
    /// <summary>
    /// May hold null entries for clips that failed to load; UpdateZombieSnarls draws around them.
    /// </summary>
    private AudioClip[] zombieSnarlClips;
    /// <summary>
    /// Time.time at which the next snarl may start.
    /// </summary>
    private float nextSnarlTime;
    /// <summary>
    /// Every prop created by SpawnProp, kept so OnDestroy can destroy them.
    /// </summary>
    private readonly List<GameObject> spawnedProps = new List<GameObject>();

    private void Start()
    {
        // Cursor state and time scale are global and outlive a scene load. The pause screen sets
        // time scale to 0 and Resume locks the cursor, so both are restored here.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        Time.timeScale = 1f;

        // Order matters here. The camera carries the AudioListener, and the backdrop must exist
        // before anything samples Terrain.activeTerrain for height.
        SetupCamera();
        SetupLighting();
        SetupForestBackdrop();
        BuildUI();
        SetupAmbientAudio();

        // The parade starts only from Update, so the first zombie appears about one second after
        // Start.
        zombieMaxX = 9f;
        nextSpawnDelay = 1f;
    }

    private void Update()
    {
        // Two phases: while a zombie walks, it is moved and tested against the edge; otherwise the
        // spawn timer runs.
        if (zombieWalking && currentZombie != null)
        {
            // Movement follows the facing set at spawn, which is level, so y never changes.
            // Scaling by deltaTime keeps the speed frame-rate independent and halts the walk when
            // time scale is 0.
            currentZombie.transform.position += currentZombie.transform.forward * zombieWalkSpeed * Time.deltaTime;

            // Only x is tested, because the walk runs purely along ±x. For example, a zombie that
            // starts at x = 8 facing -x is removed on the first frame its x drops below -9.
            if (Mathf.Abs(currentZombie.transform.position.x) > zombieMaxX)
            {
                Destroy(currentZombie);
                currentZombie = null;
                zombieWalking = false;
                // The next zombie waits 2–4 s, and zombieTimer restarts from 0 to count that wait.
                nextSpawnDelay = Random.Range(2f, 4f);
                zombieTimer = 0f;
            }
        }
        else
        {
            // If SpawnZombie returns without creating a zombie (no prefabs), the timer stays past
            // the delay and a spawn is attempted every frame.
            zombieTimer += Time.deltaTime;
            if (zombieTimer >= nextSpawnDelay)
            {
                SpawnZombie();
            }
        }

        // Snarls are checked every frame, whatever the parade state.
        UpdateZombieSnarls();
    }

    // ================================================================
    //  CAMERA & LIGHTING
    // ================================================================
    private void SetupCamera()
    {
        // The camera sits 8 units behind and 2.5 above the origin, pitched 8 degrees down toward
        // the walking lane at z -1 to 2.
        GameObject camObj = new GameObject("MenuCamera");
        menuCamera = camObj.AddComponent<Camera>();
        // Clears to a solid colour with no skybox, so this colour shows wherever nothing is drawn.
        menuCamera.clearFlags = CameraClearFlags.SolidColor;
        menuCamera.backgroundColor = new Color(0.45f, 0.58f, 0.65f);
        menuCamera.fieldOfView = 50f;
        menuCamera.transform.position = new Vector3(0, 2.5f, -8f);
        menuCamera.transform.rotation = Quaternion.Euler(8, 0, 0);
        // The AudioListener lives on the camera so the 2D ambient and snarl sources are heard.
        camObj.AddComponent<AudioListener>();
    }

    private void SetupLighting()
    {
        // A warm key light, plus a weaker cool fill from another direction so faces turned away
        // from the key light are not left black.
        GameObject sunObj = new GameObject("MenuLight");
        Light sun = sunObj.AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.color = new Color(1f, 0.95f, 0.9f);
        sun.intensity = 1.2f;
        sunObj.transform.rotation = Quaternion.Euler(30, -30, 0);

        GameObject fillObj = new GameObject("FillLight");
        Light fill = fillObj.AddComponent<Light>();
        fill.type = LightType.Directional;
        fill.color = new Color(0.3f, 0.4f, 0.5f);
        fill.intensity = 0.5f;
        fillObj.transform.rotation = Quaternion.Euler(-15, 120, 0);

        // Linear fog fades geometry toward green-grey between 15 and 50 units from the camera;
        // flat ambient lighting lifts all surfaces evenly.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogColor = new Color(0.55f, 0.65f, 0.6f);
        RenderSettings.fogStartDistance = 15f;
        RenderSettings.fogEndDistance = 50f;
        RenderSettings.ambientMode = AmbientMode.Flat;
        RenderSettings.ambientLight = new Color(0.6f, 0.6f, 0.65f);
    }

    // ================================================================
    //  FOREST BACKDROP
    // ================================================================
    private void SetupForestBackdrop()
    {
        // Try importing outdoor terrain sample if available.
        var terrainData = Resources.Load<TerrainData>(""); // no specific asset yet
        // With terrain data, the backdrop is a Terrain that SpawnProp and SpawnZombie can find
        // through Terrain.activeTerrain. Otherwise a flat plane sits at y = 0, and their heights
        // default to 0.
        if (terrainData != null)
        {
            GameObject terrainObj = Terrain.CreateTerrainGameObject(terrainData);
            terrainObj.name = "MenuTerrain";
            // A terrain's origin is its corner, so it is shifted by -100 on x and z and lowered 1
            // unit.
            terrainObj.transform.position = new Vector3(-100, -1f, -100);
            TerrainCollider terrainCollider = terrainObj.GetComponent<TerrainCollider>();
            if (terrainCollider != null)
            {
                // The terrain keeps its visuals but takes part in no collisions.
                terrainCollider.enabled = false;
            }
        }
        else
        {
            // Fallback flat plane visual.
            GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Plane);
            ground.name = "Ground";
            ground.transform.position = Vector3.zero;
            // Unity's plane primitive is 10×10 units, so a scale of 10 covers 100×100 units
            // centred on the origin.
            ground.transform.localScale = new Vector3(10, 1, 10);

            Renderer groundRenderer = ground.GetComponent<Renderer>();
            // A new URP Lit material with smoothness 0 gives a matte green ground.
            Material groundMat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            groundMat.color = new Color(0.22f, 0.42f, 0.15f);
            groundMat.SetFloat("_Smoothness", 0f);
            groundRenderer.sharedMaterial = groundMat;
        }

        // Load and scatter props
        LoadAndScatterProps();
    }

    private void LoadAndScatterProps()
    {
        List<GameObject> trees = new List<GameObject>();
        List<GameObject> bushes = new List<GameObject>();
        List<GameObject> grass = new List<GameObject>();

        if (trees.Count == 0) { return; }
        // Seeds Unity's shared random generator, so the scatter layout repeats every run. This
        // also resets the sequence that later Random calls draw from.
        Random.InitState(12345);

        // Treeline in background
        for (int i = 0; i < 20; i++)
        {
            // Far treeline: 20 trees across x ±18, 10–20 units beyond the origin, scaled 1.5–3.
            float x = Random.Range(-18f, 18f);
            float z = Random.Range(10f, 20f);
            float scale = Random.Range(1.5f, 3.0f);
            SpawnProp(trees, new Vector3(x, 0f, z), scale);
        }

        // Mid-distance trees
        for (int i = 0; i < 12; i++)
        {
            // Middle band of 12 trees at z 5–10.
            float x = Random.Range(-16f, 16f);
            float z = Random.Range(5f, 10f);
            float scale = Random.Range(1.2f, 2.5f);
            SpawnProp(trees, new Vector3(x, 0f, z), scale);
        }

        // Trees along sides
        for (int i = 0; i < 8; i++)
        {
            // Each side tree picks a side with a coin flip, then an x within 7–14 units of centre,
            // so x between -7 and 7 stays free of side trees.
            float x = Random.value > 0.5f ? Random.Range(-14f, -7f) : Random.Range(7f, 14f);
            float z = Random.Range(-2f, 8f);
            float scale = Random.Range(1.0f, 2.2f);
            SpawnProp(trees, new Vector3(x, 0f, z), scale);
        }

        // Accent trees in foreground/sides
        SpawnProp(trees, new Vector3(-8f, 0f, -3f), 2.0f);
        SpawnProp(trees, new Vector3(8f, 0f, -2f), 1.8f);
        SpawnProp(trees, new Vector3(-10f, 0f, 0f), 1.5f);
        SpawnProp(trees, new Vector3(10f, 0f, 1f), 1.6f);

        // Bushes
        if (bushes.Count > 0)
        {
            // Ten bushes in the near field, at x ±8 and z -1 to 8.
            for (int i = 0; i < 10; i++)
            {
                float x = Random.Range(-8f, 8f);
                float z = Random.Range(-1f, 8f);
                float scale = Random.Range(0.5f, 1.5f);
                SpawnProp(bushes, new Vector3(x, 0f, z), scale);
            }
        }

        // Grass clumps
        if (grass.Count > 0)
        {
            // Eighty grass clumps spread over x ±14 and z -3 to 16, passed with removeColliders
            // set.
            for (int i = 0; i < 80; i++)
            {
                float x = Random.Range(-14f, 14f);
                float z = Random.Range(-3f, 16f);
                float scale = Random.Range(0.5f, 1.2f);
                SpawnProp(grass, new Vector3(x, 0f, z), scale, true);
            }
        }
    }

    /// <summary>
    /// Instantiates one random prefab from the list at the given x and z, resting on the terrain
    /// surface when a terrain exists, with a random yaw and a uniform scale. Returns quietly on an
    /// empty list or a null entry.
    /// </summary>
    private void SpawnProp(List<GameObject> prefabs, Vector3 position, float scale, bool removeColliders = false)
    {
        if (prefabs.Count == 0) { return; }
        GameObject prop = prefabs[Random.Range(0, prefabs.Count)];
        if (prop == null) { return; }
        float terrainHeight = 0f;
        Terrain terrain = Terrain.activeTerrain;
        if (terrain != null)
        {
            // SampleHeight is relative to the terrain's own position, so the terrain's y is added.
            // For example, a terrain at y = -1 with a sampled height of 0.3 puts the prop at y =
            // -0.7.
            terrainHeight = terrain.SampleHeight(position) + terrain.transform.position.y;
        }
        Vector3 pos = new Vector3(position.x, terrainHeight, position.z);
        Quaternion rot = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
        GameObject instance = Object.Instantiate(prop, pos, rot);
        instance.transform.localScale = Vector3.one * scale;
        // Colliders on every prop are destroyed, including those on inactive children.
        foreach (var collider in instance.GetComponentsInChildren<Collider>(true))
        {
            Object.Destroy(collider);
        }
        // Recorded so OnDestroy can remove it.
        spawnedProps.Add(instance);
    }

    // ================================================================
    //  AMBIENT AUDIO
    // ================================================================
    private void SetupAmbientAudio()
    {
        // Ambient forest loop
        GameObject ambientObj = new GameObject("AmbientAudio");
        // Parented to this object, so the audio objects are destroyed along with the controller's
        // GameObject.
        ambientObj.transform.SetParent(transform);
        ambientSource = ambientObj.AddComponent<AudioSource>();
        ambientSource.loop = true;
        ambientSource.volume = 0.35f;
        // A spatialBlend of 0 makes the source fully 2D, so its volume does not depend on where
        // the listener is.
        ambientSource.spatialBlend = 0f;
        ambientSource.playOnAwake = false;

        // Loaded by Resources path. When the clip is missing, the source keeps no clip and a
        // ProceduralForestAmbience component is added to the same object instead.
        AudioClip forestClip = Resources.Load<AudioClip>("Audio/ambient_forest_loop");
        if (forestClip != null)
        {
            ambientSource.clip = forestClip;
            ambientSource.Play();
        }
        else
        {
            ambientObj.AddComponent<ProceduralForestAmbience>();
        }

        // Zombie snarl source
        GameObject snarlObj = new GameObject("ZombieSnarlAudio");
        snarlObj.transform.SetParent(transform);
        zombieSnarlSource = snarlObj.AddComponent<AudioSource>();
        zombieSnarlSource.loop = false;
        zombieSnarlSource.spatialBlend = 0f;
        zombieSnarlSource.playOnAwake = false;
        zombieSnarlSource.volume = 0.25f;

        // Five candidate clips; any that fail to load stay null in the array.
        zombieSnarlClips = new AudioClip[]
        {
            Resources.Load<AudioClip>("Audio/sfx_boss_roar"),
            Resources.Load<AudioClip>("Audio/sfx_zombie_death"),
            Resources.Load<AudioClip>("Audio/sfx_zombie_snarl_1"),
            Resources.Load<AudioClip>("Audio/sfx_zombie_snarl_2"),
            Resources.Load<AudioClip>("Audio/sfx_zombie_snarl_3"),
        };

        // The first snarl comes 8–15 s after the menu opens.
        nextSnarlTime = Time.time + Random.Range(8f, 15f);
    }

    private void UpdateZombieSnarls()
    {
        // Does nothing until SetupAmbientAudio has run.
        if (zombieSnarlSource == null || zombieSnarlClips == null) { return; }
        // Snarls never overlap: a new one is considered only after the current clip stops.
        if (zombieSnarlSource.isPlaying) { return; }

        if (Time.time >= nextSnarlTime)
        {
            AudioClip clip = null;
            // Makes up to 10 random draws to land on a loaded clip. If every draw hits a null
            // entry, this slot is skipped.
            for (int attempt = 0; attempt < 10 && clip == null; attempt++)
            {
                clip = zombieSnarlClips[Random.Range(0, zombieSnarlClips.Length)];
            }
            if (clip != null)
            {
                zombieSnarlSource.clip = clip;
                // A pitch of 0.6–1.1 and a volume of 0.15–0.35 make repeated clips sound
                // different.
                zombieSnarlSource.pitch = Random.Range(0.6f, 1.1f);
                zombieSnarlSource.volume = Random.Range(0.15f, 0.35f);
                zombieSnarlSource.Play();
            }
            // The next attempt is rescheduled 10–25 s out, whether or not a clip played.
            nextSnarlTime = Time.time + Random.Range(10f, 25f);
        }
    }

    // ================================================================
    //  ZOMBIE HORDE
    // ================================================================
    private void SpawnZombie()
    {
        // With no prefabs, this returns without setting zombieWalking, so Update keeps retrying.
        if (zombiePrefabs == null || zombiePrefabs.Length == 0)
        {
            return;
        }

        // A coin flip sets the direction, and both ends share one random z in -1 to 2, so the path
        // runs parallel to the x axis.
        bool leftToRight = Random.value > 0.5f;
        Vector3 startPos = leftToRight ? new Vector3(-8, 0, 0) : new Vector3(8, 0, 0);
        Vector3 endPos = leftToRight ? new Vector3(8, 0, 0) : new Vector3(-8, 0, 0);
        float randomZ = Random.Range(-1.0f, 2.0f);
        startPos.z = randomZ;
        endPos.z = randomZ;
        Terrain terrain = Terrain.activeTerrain;
        if (terrain != null)
        {
            // Only the start height follows the terrain; the zombie keeps this y for its whole
            // walk.
            startPos.y = terrain.SampleHeight(startPos) + terrain.transform.position.y;
        }
        GameObject prefab = zombiePrefabs[Random.Range(0, zombiePrefabs.Length)];
        currentZombie = Instantiate(prefab, startPos, Quaternion.identity);
        currentZombie.name = "MenuZombie";

        // endPos has y = 0 while startPos may not, so y is zeroed after normalising to keep the
        // facing level. The length check keeps a zero vector out of LookRotation.
        Vector3 walkDir = (endPos - startPos).normalized;
        walkDir.y = 0;
        if (walkDir.sqrMagnitude > 0.001f)
        {
            currentZombie.transform.rotation = Quaternion.LookRotation(walkDir);
        }

        // Only the first Animator found in the hierarchy gets the menu controller.
        currentAnimator = currentZombie.GetComponentInChildren<Animator>();
        if (currentAnimator != null && zombieAnimatorController != null)
        {
            currentAnimator.runtimeAnimatorController = zombieAnimatorController;
        }

        // The parade figure has all its colliders removed; this call skips inactive children.
        Collider[] colliders = currentZombie.GetComponentsInChildren<Collider>();
        foreach (var col in colliders)
        {
            Destroy(col);
        }

        // Hands the zombie over to the walking branch of Update.
        zombieWalking = true;
    }

    // ================================================================
    //  UI (built at runtime from script)
    // ================================================================
    private void BuildUI()
    {
        // ---- Canvas ----
        GameObject canvasObj = new GameObject("MenuCanvas");
        // Overlay canvas drawn above the 3D view; a sorting order of 10 puts it over overlay
        // canvases with a lower order.
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 10;

        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        // All layout numbers below are in 1920×1080 reference pixels, and a match of 0.5 weighs
        // width and height scaling equally.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        // Lets the buttons receive pointer clicks.
        canvasObj.AddComponent<GraphicRaycaster>();

        // EventSystem
        if (FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            // Created only when the scene has none, so no second EventSystem appears. It uses the
            // Input System UI module to match the Input System used for input.
            GameObject es = new GameObject("EventSystem");
            es.AddComponent<UnityEngine.EventSystems.EventSystem>();
            es.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }

        // ---- Title Image or Text ----
        if (titleImage != null)
        {
            // Sprite title pinned to the top centre, 20 reference pixels down, in a 950×320 box
            // with its aspect preserved.
            GameObject titleObj = new GameObject("TitleImage");
            titleObj.transform.SetParent(canvasObj.transform, false);
            titleImageUI = titleObj.AddComponent<Image>();
            titleImageUI.sprite = titleImage;
            titleImageUI.preserveAspect = true;

            RectTransform rt = titleObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 1f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0, -20);
            rt.sizeDelta = new Vector2(950, 320);
        }
        else
        {
            // Fallback: displaying "ZOMBIE PLINKO" text
            GameObject titleObj = new GameObject("TitleText");
            // Fallback title text, top-centred 40 pixels down in an 1100×180 box, red with a dark
            // outline and no wrapping.
            titleObj.transform.SetParent(canvasObj.transform, false);
            titleTextUI = titleObj.AddComponent<TextMeshProUGUI>();
            titleTextUI.text = "ZOMBIE PLINKO";
            titleTextUI.fontSize = 110;
            titleTextUI.fontStyle = FontStyles.Bold;
            titleTextUI.color = new Color(0.9f, 0.15f, 0.1f);
            titleTextUI.alignment = TextAlignmentOptions.Center;
            titleTextUI.enableWordWrapping = false;
            titleTextUI.outlineWidth = 0.2f;
            titleTextUI.outlineColor = new Color(0f, 0f, 0f, 0.8f);

            RectTransform rt = titleObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 1f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0, -40);
            rt.sizeDelta = new Vector2(1100, 180);
        }

        // Buttons are placed relative to the screen centre: PLAY at y -80 and QUIT one spacing
        // lower, at -150.
        float buttonsY = -80;
        float buttonSpacing = 70;

        CreateMenuButton(canvasObj.transform, "PlayButton", "PLAY", buttonsY, () => OnPlayClicked());
        CreateMenuButton(canvasObj.transform, "QuitButton", "QUIT", buttonsY - buttonSpacing, () => OnQuitClicked());

        // Hint text
        GameObject hintObj = new GameObject("HintText");
        // Controls reference anchored at the bottom centre, 15 pixels up.
        hintObj.transform.SetParent(canvasObj.transform, false);
        TextMeshProUGUI hint = hintObj.AddComponent<TextMeshProUGUI>();
        hint.text = "WASD - Move  |  Shift - Sprint  |  Ctrl - Slide  |  Space - Jump  |  R - Reload";
        hint.fontSize = 14;
        hint.color = new Color(0.8f, 0.8f, 0.8f, 0.6f);
        hint.alignment = TextAlignmentOptions.Center;
        RectTransform hintRT = hintObj.GetComponent<RectTransform>();
        hintRT.anchorMin = new Vector2(0.5f, 0f);
        hintRT.anchorMax = new Vector2(0.5f, 0f);
        hintRT.pivot = new Vector2(0.5f, 0f);
        hintRT.anchoredPosition = new Vector2(0, 15);
        hintRT.sizeDelta = new Vector2(800, 30);
    }

    /// <summary>
    /// Builds one button: a dark background Image, a Button with red hover and press colours that
    /// calls onClick, a 300×55 rect centred horizontally at yPos from the screen centre, and a bold
    /// white label child.
    /// </summary>
    private void CreateMenuButton(Transform parent, string name, string label, float yPos, UnityEngine.Events.UnityAction onClick)
    {
        GameObject buttonObj = new GameObject(name);
        buttonObj.transform.SetParent(parent, false);
        Image bg = buttonObj.AddComponent<Image>();
        bg.color = new Color(0.15f, 0.12f, 0.1f, 0.85f);

        Button button = buttonObj.AddComponent<Button>();
        // ColorBlock is a struct, so it is edited as a copy and must be assigned back; without
        // that assignment the colours would not change.
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.15f, 0.12f, 0.1f, 0.85f);
        colors.highlightedColor = new Color(0.8f, 0.15f, 0.1f, 0.95f);
        colors.pressedColor = new Color(0.6f, 0.1f, 0.05f, 1f);
        // The selected state looks like hover, so keyboard or gamepad focus stays visible.
        colors.selectedColor = colors.highlightedColor;
        button.colors = colors;
        button.onClick.AddListener(onClick);

        RectTransform rt = buttonObj.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(0, yPos);
        rt.sizeDelta = new Vector2(300, 55);

        GameObject labelObj = new GameObject("Label");
        labelObj.transform.SetParent(buttonObj.transform, false);
        TextMeshProUGUI labelText = labelObj.AddComponent<TextMeshProUGUI>();
        labelText.text = label;
        labelText.fontSize = 30;
        labelText.color = Color.white;
        labelText.alignment = TextAlignmentOptions.Center;
        labelText.fontStyle = FontStyles.Bold;

        RectTransform labelRT = labelObj.GetComponent<RectTransform>();
        // Anchors at 0 and 1 with zero offsets stretch the label to fill the button's rect
        // exactly.
        labelRT.anchorMin = Vector2.zero;
        labelRT.anchorMax = Vector2.one;
        labelRT.offsetMin = Vector2.zero;
        labelRT.offsetMax = Vector2.zero;
    }

    private void OnPlayClicked()
    {
        // Clears the previous run's data when a GameManager and its run data exist; the scene
        // loads either way.
        GameManager manager = GameManager.Instance;
        if (manager != null)
        {
            RunData data = manager.GetRunData();
            if (data != null)
            {
                data.ResetRun();
            }
        }
        // Loads the scene by name, so it must be listed in the build settings.
        SceneManager.LoadScene(ShooterSceneName);
    }

    private void OnQuitClicked()
    {
        // Exits a built player; the call has no effect in the editor.
        Application.Quit();
    }

    private void OnDestroy()
    {
        // A prop may already have been destroyed elsewhere, and Unity's null comparison skips
        // those.
        foreach (GameObject prop in spawnedProps)
        {
            if (prop != null)
            {
                Destroy(prop);
            }
        }
        spawnedProps.Clear();
    }
}
