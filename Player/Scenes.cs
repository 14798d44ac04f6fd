/*
 * Builds the two scenes' object trees in code. Register ties each scene name to its builder. Setup
 * creates the managers, default materials and level list. PlayScene creates the ball, camera, road
 * chunk prefab with its gate, perfect zone and coin prefabs, and the canvas with every
 * controller's fields and button listeners filled in. Node, Label and ButtonNode make UI objects
 * placed by offset from their parent, and Child makes plain objects for particles and renderers.
 * Names matter: ButtonNode loads each sprite by the object name, and Program finds buttons and the
 * canvas by name.
 */
using Dreamteck.Splines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The objects that the scenes Setup and PlayScene hold, with their inspector values and button
/// wiring, built as the Unity player would load them. The canvas works in screen pixels
/// (1080 x 1920, origin at the bottom left).
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("Setup", Setup);
        Engine.RegisterScene("PlayScene", PlayScene);
    }

    /// <summary>
    /// The object has a RectTransform from the start. SetParent with false keeps local values, and
    /// the position is set after parenting, so x and y are always relative to the parent. A null
    /// parent makes a root object, as for the Canvas and the skin button prefab.
    /// </summary>
    static GameObject Node(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, float x, float y, string text, bool active = true)
    {
        Text t = Node(name, parent, x, y, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button ButtonNode(string name, Transform parent, float x, float y, UnityAction onClick, bool active = true)
    {
        GameObject go = Node(name, parent, x, y, active);
        // The sprite is loaded from UI/ plus the object name, so renaming a button also changes
        // which sprite it gets.
        go.AddComponent<Image>().sprite = Resources.Load<Sprite>("UI/" + name);
        Button b = go.AddComponent<Button>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// Unlike Node, this makes a plain Transform object at the parent's origin, for particle
    /// systems and renderers on the ball or a gate.
    /// </summary>
    static T Child<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static void Setup()
    {
        new GameObject("Setup").AddComponent<Setup>();
        ChallengeManager cm = new GameObject("ChallengeManager").AddComponent<ChallengeManager>();
        cm.nullMaterial = Resources.Load<Material>("Null");
        cm.defaultBall = Resources.Load<Material>("Balls/default_ball");
        cm.defaultRoad = Resources.Load<Material>("Roads/default_road");
        cm.defaultGlass = Resources.Load<Material>("Glass/default_glass");
        new GameObject("Purchaser").AddComponent<Purchaser>();
        new GameObject("LocalizationManager").AddComponent<LocalizationManager>().font = new Font { name = "Default" };
        LevelManager levels = new GameObject("LevelManager").AddComponent<LevelManager>();
        // Twenty-five levels named "1" to "25" with descriptions "level_1" to "level_25". None
        // starts completed, so LevelManager.GetNumberCompleted begins at 0.
        for (int i = 1; i <= 25; i++)
            levels.levels.Add(new Level { name = i.ToString(), description = "level_" + i });
    }

    public static void PlayScene()
    {
        Material roadMat = new Material("Road"), glassMat = new Material("Glass") { color = new Color(0.6f, 0.9f, 1f, 0.5f) };

        // The ball, its sphere, particles and shadow.
        GameObject ball = new GameObject("Ball");
        ball.transform.position = new Vector3(0, -1.3f, 1);
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>().radius = 0.5f;
        PlayerController pc = ball.AddComponent<PlayerController>();
        pc.playerSphere = new GameObject("Sphere");
        pc.playerSphere.AddComponent<MeshRenderer>().sharedMaterial = new Material("Ball");
        pc.perfectParticles = Child<ParticleSystem>("PerfectParticles", ball.transform);
        pc.perfectHitParticles = Child<ParticleSystem>("PerfectHitParticles", ball.transform);
        pc.leftSkid = Child<ParticleSystem>("LeftSkid", ball.transform);
        pc.rightSkid = Child<ParticleSystem>("RightSkid", ball.transform);
        pc.landingSparks = Child<ParticleSystem>("LandingSparks", ball.transform);
        pc.flyingSparks = Child<ParticleSystem>("FlyingSparks", ball.transform);
        pc.debugObj = new GameObject("Debug");
        pc.fakeShadow = new GameObject("Shadow");
        pc.fakeShadow.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Shadow");

        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        // With the ball at (0, -1.3, 1) and the camera at (0, 5, -6), CameraController.Start keeps
        // an offset of (0, 6.3, -7), above and behind the ball.
        camera.transform.position = new Vector3(0, 5, -6);
        camera.transform.rotation = Quaternion.Euler(30, 0, 0);
        camera.AddComponent<Camera>().backgroundColor = new Color(0.55f, 0.8f, 0.95f);
        camera.AddComponent<CameraController>().target = ball.transform;

        GameObject ring = new GameObject("BoostRing");
        ring.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Ring");
        pc.boostRing = ring.AddComponent<RingAnimate>();
        pc.boostRing.duration = 0.4f;
        pc.boostRing.size = 6;

        SkinMatController skinMats = new GameObject("SkinMatController").AddComponent<SkinMatController>();
        // The road material is list entry 0 and the glass material is glassMat, the same instances
        // that the chunk renderer and both gate panes use. Describe reads the road and gate
        // textures from these two.
        skinMats.materials = new System.Collections.Generic.List<Material> { roadMat };
        skinMats.glassMat = glassMat;

        // Road chunk prefab with its gate, perfect zone and coin prefabs.
        GameObject gate = new GameObject("Gate") { tag = "BreakableGlass" };
        BoxCollider gateBox = gate.AddComponent<BoxCollider>();
        // The box is 4 wide, 3 tall and 0.4 deep, centred 1.5 up, so it spans y 0 to 3 from the
        // gate's origin, which SplineController puts on a road point. It is solid, not a trigger.
        gateBox.center = new Vector3(0, 1.5f, 0);
        gateBox.size = new Vector3(4, 3, 0.4f);
        gate.AddComponent<Checkpoint>();
        Child<MeshRenderer>("GlassLeft", gate.transform).sharedMaterial = glassMat;
        Child<MeshRenderer>("GlassRight", gate.transform).sharedMaterial = glassMat;
        Engine.Prefab(gate);
        GameObject zone = new GameObject("PerfectZone") { tag = "perfectzone" };
        BoxCollider zoneBox = zone.AddComponent<BoxCollider>();
        // The perfect zone is a trigger 1 wide and 1.6 tall, centred 0.8 up so it spans y 0 to
        // 1.6. It is placed at each gate's spot and rotation, so it covers only the middle quarter
        // of the gate's 4-unit width.
        zoneBox.isTrigger = true;
        zoneBox.center = new Vector3(0, 0.8f, 0);
        zoneBox.size = new Vector3(1, 1.6f, 0.4f);
        Engine.Prefab(zone);
        GameObject coin = new GameObject("Coin") { tag = "Currency" };
        coin.AddComponent<SphereCollider>().isTrigger = true;
        coin.AddComponent<MeshRenderer>().sharedMaterial = new Material("Coin");
        coin.AddComponent<CurrencySpin>();
        Engine.Prefab(coin);
        GameObject chunk = new GameObject("SplineChunk") { layer = LayerMask.NameToLayer("spline") };
        SplineController sc = chunk.AddComponent<SplineController>();
        // InitializePoints fetches the computer again from its own object whenever sc belongs to
        // another object.
        sc.sc = chunk.AddComponent<SplineComputer>();
        chunk.AddComponent<PathGenerator>();
        chunk.AddComponent<MeshRenderer>().sharedMaterial = roadMat;
        chunk.AddComponent<MeshCollider>();
        sc.gatePrefab = gate;
        sc.perfectZonePrefab = zone;
        sc.coinPrefab = coin;
        Engine.Prefab(chunk);

        // The canvas.
        Transform canvas = Node("Canvas", null).transform;
        GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
        SkinMenuController skins = new GameObject("SkinMenuController").AddComponent<SkinMenuController>();
        SettingsController settings = new GameObject("SettingsController").AddComponent<SettingsController>();
        RateController rate = new GameObject("RateController").AddComponent<RateController>();
        gm.player = ball;
        gm.splineChunk = chunk;
        gm.matController = skinMats;
        gm.scoreText = Label("Score", canvas, 540, 1750, "0");
        gm.deathOverlay = Node("DeathOverlay", canvas, 540, 960).AddComponent<Image>();
        // The death overlay starts as fully transparent red, so the dump lists it with alpha 0.00
        // and no sprite.
        gm.deathOverlay.color = new Color(1, 0, 0, 0);
        gm.scorePopupText = Label("ScorePopup", canvas, 540, 1550, "");
        gm.perfectPopupText = Label("PerfectPopup", canvas, 540, 1450, "");
        new GameObject("FeverManager").AddComponent<FeverManager>().feverBar = Node("FeverBar", canvas, 540, 1650).AddComponent<Image>();
        gm.currencyDisplay = (RectTransform)Label("CurrencyDisplay", canvas, 900, 150, "0").transform;

        // The tutorial button at screen centre starts the game. Its spinner is built active and
        // its "TAP TO START" text inactive.
        gm.tutorial = ButtonNode("Tutorial", canvas, 540, 960, gm.StartGame).gameObject;
        gm.StartGameLoadSpinner = Node("StartGameLoadSpinner", gm.tutorial.transform, 0, -300);
        gm.StartGameLoadSpinner.AddComponent<Image>().sprite = Resources.Load<Sprite>("UI/Spinner");
        gm.StartGameLoadSpinner.AddComponent<Spinner>();
        gm.StartGameText = Label("StartGameText", gm.tutorial.transform, 0, -300, "TAP TO START", false).gameObject;

        // Canvas positions are pixels and children are offsets from their parent. The popup sits
        // at the screen centre (540, 960), so Retry at (0, -200) lands at (540, 760) and
        // Leaderboard at (240, 560).
        gm.gameOverPopup = Node("GameOverPopup", canvas, 540, 960);
        Label("GameOverTitle", gm.gameOverPopup.transform, 0, 500, "GAME OVER");
        gm.gameOverScoreText = Label("GameOverScore", gm.gameOverPopup.transform, 0, 350, "0");
        gm.bestScoreText = Label("BestScore", gm.gameOverPopup.transform, 0, 250, "0");
        ButtonNode("Retry", gm.gameOverPopup.transform, 0, -200, gm.Retry);
        ButtonNode("Leaderboard", gm.gameOverPopup.transform, -300, -400, gm.Leaderboard);
        gm.EndGameLoadSpinner = Node("EndGameLoadSpinner", gm.gameOverPopup.transform, 0, -600, false);
        gm.EndGameLoadSpinner.AddComponent<Spinner>();
        gm.EndGameText = Label("EndGameText", gm.gameOverPopup.transform, 0, -600, "", false).gameObject;

        // The continue prompt is a child of the game-over popup, so it can show only while that
        // popup is active, and it starts hidden.
        gm.continuePrompt = Node("ContinuePrompt", gm.gameOverPopup.transform, 0, 0, false);
        Label("ContinueTitle", gm.continuePrompt.transform, 0, 100, "CONTINUE?");
        ButtonNode("Continue", gm.continuePrompt.transform, 0, 0, gm.Continue);
        // NoThanks gets two listeners in turn: ContinueSkipOrTimeout, then one that hides the
        // continue prompt.
        ButtonNode("NoThanks", gm.continuePrompt.transform, 0, -150, gm.ContinueSkipOrTimeout).onClick.AddListener(() => gm.continuePrompt.SetActive(false));
        gm.continueOverlay = ButtonNode("ContinueOverlay", canvas, 540, 960, gm.ContinueGame, false).gameObject;
        Label("ContinueText", gm.continueOverlay.transform, 0, -300, "TAP TO CONTINUE");

        // The RemoveAds component is added after its button exists. ButtonNode therefore gets no
        // listener, and PurchaseRemoveAds is wired on the next line once the component is there.
        // Restore uses the same component.
        RemoveAds removeAds = ButtonNode("RemoveAds", canvas, 150, 1750, null).gameObject.AddComponent<RemoveAds>();
        removeAds.GetComponent<Button>().onClick.AddListener(removeAds.PurchaseRemoveAds);
        gm.removeAdsButton = removeAds.gameObject;
        Node("Shine", removeAds.transform).AddComponent<ShineAnimate>();
        ButtonNode("Restore", canvas, 150, 1600, removeAds.RestoreTransactions);

        // Settings and the rate prompt.
        ButtonNode("Settings", canvas, 950, 1750, settings.ToggleSettings);
        settings.settingsGroup = Node("SettingsGroup", canvas, 950, 1600);
        settings.hapticButton = ButtonNode("Haptic", settings.settingsGroup.transform, 0, 0, settings.ToggleHaptic);
        settings.hapticOn = Resources.Load<Sprite>("UI/HapticOn");
        settings.hapticOff = Resources.Load<Sprite>("UI/HapticOff");
        rate.popup = Node("RatePopup", canvas, 540, 960);
        Label("RateTitle", rate.popup.transform, 0, 200, "Enjoying the game? Rate us!");
        ButtonNode("RateYes", rate.popup.transform, -200, 0, rate.Yes);
        ButtonNode("RateNo", rate.popup.transform, 200, 0, rate.No);

        // The skin menu, its button prefab and the unlock popup.
        Button skinsButton = ButtonNode("Skins", canvas, 540, 200, skins.Show);
        skins.skinButtonImg = Node("SkinProgress", skinsButton.transform).AddComponent<Image>();
        skins.skinButtonNotification = Node("SkinNotification", skinsButton.transform, 60, 60);
        skins.skinButtonNotification.AddComponent<ShakeAnimateNotify>();
        // The skin menu sits at the canvas origin, so its children's positions are screen pixels.
        // Its CanvasGroup goes to SkinMenuController, and the dump prints its alpha when below 1.
        GameObject menu = Node("SkinMenu", canvas);
        skins.menuGroup = menu.AddComponent<CanvasGroup>();
        skins.ballButton = ButtonNode("BallTab", menu.transform, 240, 1500, skins.ChangeToBallsMenu);
        skins.roadButton = ButtonNode("RoadTab", menu.transform, 540, 1500, skins.ChangeToRoadMenu);
        skins.gateButton = ButtonNode("GateTab", menu.transform, 840, 1500, skins.ChangeToGateMenu);
        skins.ballNotif = Node("BallNotif", skins.ballButton.transform, 60, 60);
        skins.roadNotif = Node("RoadNotif", skins.roadButton.transform, 60, 60);
        skins.gateNotif = Node("GateNotif", skins.gateButton.transform, 60, 60);
        skins.scrollContent = (RectTransform)Node("ScrollContent", menu.transform, 0, 960).transform;
        // ScrollContent carries the only HorizontalLayoutGroup built here, with 40 pixels between
        // items. Program.Scroll takes the first active one and moves this content to centre a skin
        // button.
        skins.scrollContent.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 40;
        skins.descriptionText = Label("Description", menu.transform, 540, 700, "");
        skins.useButton = ButtonNode("Use", menu.transform, 540, 500, skins.Use).gameObject;
        skins.buyButton = ButtonNode("Buy", menu.transform, 540, 500, skins.Buy).gameObject;
        skins.buyButtonText = Label("BuyText", skins.buyButton.transform, 0, 0, "");
        skins.coinText = Label("Coins", menu.transform, 900, 1750, "0");
        ButtonNode("CloseSkins", menu.transform, 100, 1750, skins.Hide);
        skins.popup = Node("SkinPopup", canvas, 540, 960);
        skins.popup.AddComponent<CanvasGroup>();
        skins.popupTitleText = Label("PopupTitle", skins.popup.transform, 0, 400, "");
        skins.popupImg = Node("PopupImage", skins.popup.transform, 0, 150).AddComponent<Image>();
        skins.popupChallengeText = Label("PopupChallenge", skins.popup.transform, 0, -100, "");
        skins.popupUseButton = ButtonNode("PopupUse", skins.popup.transform, -200, -350, skins.PopupUse);
        skins.popupOkButton = ButtonNode("PopupOk", skins.popup.transform, 200, -350, skins.HidePopup);
        // The popup is deactivated only after its children are built. They keep activeSelf true
        // and reappear with it, while the dump skips the whole popup.
        skins.popup.SetActive(false);

        // The level button exists only if TestingLevels is already true when PlayScene is built,
        // for example after "--ab Levels" on the player's command line.
        if (ABTestManager.TestingLevels)
        {
            LevelButton level = ButtonNode("LevelButton", canvas, 540, 400, null).gameObject.AddComponent<LevelButton>();
            level.completedSprite = Resources.Load<Sprite>("UI/LevelCompleted");
            level.notCompletedSprite = Resources.Load<Sprite>("UI/LevelNotCompleted");
            level.leveNumberText = Label("LevelNumber", level.transform, 0, 0, "");
            level.newImg = Node("New", level.transform, 80, 80);
            level.completedImg = Node("Completed", level.transform, -80, 80);
        }

        // The skin button prefab is a root object of 300 by 300 pixels whose Button gets no
        // listener here. Program.Scroll prints an item's id from its SkinButton.
        GameObject skinButton = Node("SkinButton", null);
        ((RectTransform)skinButton.transform).sizeDelta = new Vector2(300, 300);
        skinButton.AddComponent<Image>();
        skinButton.AddComponent<Button>();
        SkinButton sb = skinButton.AddComponent<SkinButton>();
        sb.selectedImg = Node("Selected", skinButton.transform);
        sb.notificationIcon = Node("Notification", skinButton.transform, 120, 120);
        Engine.Prefab(skinButton);
        skins.skinButtonPrefab = skinButton;
    }
}
