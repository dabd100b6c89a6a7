// The match scenes: the built-in maps ("Factory", "Cemetery"), "CustomLevel" (the map comes from a level file),
// "Reload" (between two matches) and "Tests" (the test and demo scripts), and the prefab templates a match loads
// from Resources: the player, the bot player "BoxPlayerAI", the falling crate and the batcher demo's floor tile.
using Devdog.LosPro;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WhatTheBox;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The same name is the player's Resources key, the player root's name and the key
        /// MatchBase loads the player by.
        /// </summary>
        public const string PlayerPrefabName = "BoxPlayer";
        /// <summary>Ground, walls and props are on the Default layer; triggers on "Ignore Raycast".</summary>
        const int GroundMask = 1 << 0, PlayerMask = 1 << PlayerLayer, TriggerLayer = 2;

        static void RegisterMatchPrefabs()
        {
            // The player and the bot come from one builder; the flag decides which references
            // PlayerTemplate clears.
            Resources.Register(PlayerPrefabName, () => PlayerTemplate(false));
            Resources.Register("BoxPlayerAI", () => PlayerTemplate(true));
            Resources.Register("EnvFallingBox", FallingBoxPrefab);
            // A 6 by 0.5 by 6 floor tile tagged Ground, built at the origin with no parent.
            Resources.Register("RMBPrefabs/StoneFloor", () => Block("StoneFloor", null, Vector3.zero, new Vector3(6f, 0.5f, 6f), "Ground"));
        }

        // ---- the maps ----

        static void Factory()
        {
            // The camera, game manager and HUD come before the map, so every match scene starts
            // from the same base.
            MatchBase(false);
            Transform map = Go("Factory").transform;
            Arena(map, 40f);
            Add<Pathfinder>("Pathfinder", map);
            // Team 1 is blue at x = -17, team 2 red at x = 17. With the 40-wide arena the walls'
            // inner faces are at ±20, so both bases stay inside.
            foreach (int team in new[] { 1, 2 })
            {
                float x = team == 1 ? -17f : 17f;
                FlagBase fb = Add<FlagBase>((team == 1 ? "Blue" : "Red") + " base", map);
                fb.Team = team;
                fb.transform.position = new Vector3(x, 0.5f, 0f);
                Go("Glow", fb.transform, typeof(ParticleSystem));
                FlagScript flag = Go((team == 1 ? "Blue" : "Red") + " tape", map, typeof(PhotonView), typeof(FlagScript)).GetComponent<FlagScript>();
                // Team numbers are 1 and 2 here, so the byte cast loses nothing.
                flag.TeamSide = (byte)team;
                // Each flag starts on its own base.
                flag.transform.position = fb.transform.position;
                Add<Breathe>("Tape", flag.transform);
            }
            // One king point at the centre and two on the diagonal, 10 units out on each axis.
            foreach (Vector3 p in new[] { new Vector3(0f, 1f, 0f), new Vector3(-10f, 1f, 10f), new Vector3(10f, 1f, -10f) })
                Point("King point", map, p, Vector3.zero).gameObject.AddComponent<KingOfBoxPossiblePoint>();
            BoxRandomizer crates = Add<BoxRandomizer>("Crates", map);
            crates.ID = 1;
            // Both crate options sit at z = 17, inside the north wall, whose inner face is at z =
            // 20.
            crates.Options = new[] { Block("Crates A", crates.transform, new Vector3(-6f, 0.5f, 17f), Vector3.one, "EnvBox"),
                Block("Crates B", crates.transform, new Vector3(6f, 0.5f, 17f), Vector3.one, "EnvBox") };
            TVScreenController tv = Add<TVScreenController>("TV", map);
            tv.screen = new[] { Go("Screen", tv.transform) };
            ProximityGate gate = Add<ProximityGate>("Gate", map);
            gate.transform.position = new Vector3(0f, 1f, -17f);
            // Layer 2 is the trigger layer, so the gate's zone stays on the layer the layer
            // summary gives to triggers.
            gate.gameObject.layer = TriggerLayer;
            gate.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            gate.transform.localScale = new Vector3(4f, 2f, 4f);
            // The door is 3 high. At y = 1.5 it spans 0 to 3 and blocks the way. At OpenY 4.5 it
            // spans 3 to 6, lifted by its full height.
            gate.GateObject = Block("Gate door", map, new Vector3(0f, 1.5f, -19.5f), new Vector3(4f, 3f, 0.5f), "EnvBox").transform;
            gate.ClosedY = 1.5f;
            gate.OpenY = 4.5f;
            // This is a layer mask, 1 << 8 = 256, not the layer number.
            gate.playerLayer = PlayerMask;
            Go("Lamp", map, typeof(Light), typeof(DisableLightIfLow)).transform.position = new Vector3(0f, 6f, 0f);
        }

        static void Cemetery()
        {
            MatchBase(false);
            Transform map = Go("Cemetery").transform;
            // Size 36 puts the walls' inner faces at ±18, so the grave at z = -15 and the ghost at
            // z = 15 are inside.
            Arena(map, 36f);
            Add<Pathfinder>("Pathfinder", map);
            GameObject grave = Go("Open grave", map, typeof(BoxCollider), typeof(KillOnTouch));
            grave.layer = TriggerLayer;
            // A trigger, so KillOnTouch gets touches without the grave blocking movement.
            grave.GetComponent<BoxCollider>().isTrigger = true;
            grave.transform.position = new Vector3(0f, 0.5f, -15f);
            grave.transform.localScale = new Vector3(3f, 1f, 2f);
            AnimateBasedOnServerTime ghost = Add<AnimateBasedOnServerTime>("Ghost", map);
            ghost.transform.position = new Vector3(0f, 4f, 15f);
            ghost.animateMovement = true;
            ghost.movementAmount = new Vector3(0f, 2f, 0f);
            // The curve is 0 at time 0, 1 at time 30 and 0 again at time 60. The ghost's full
            // offset of 2 up comes midway and then falls back.
            ghost.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(30f, 1f), new Keyframe(60f, 0f));
            ghost.animationSpeed = 1f;
            Go("Moon", map, typeof(Light), typeof(DisableLightIfLow)).transform.position = new Vector3(0f, 10f, 0f);
        }

        /// <summary>A level made in the editor: the game manager loads its file, so no map is placed here.</summary>
        static void CustomLevel()
        {
            MatchBase(true);
            // Only this marker sets isMin. The second keeps the default and stands for the
            // maximum.
            Go("Map min", null, typeof(MapMinMax)).GetComponent<MapMinMax>().isMin = true;
            Go("Map max", null, typeof(MapMinMax));
            Go("Highest point", null, typeof(HighestPoint));
            Add<Pathfinder>("Pathfinder");
            // With no map object, the spawn markers sit at the scene root.
            SpawnPoints(null);
        }

        static void Reload()
        {
            // Between matches only a camera and the reload manager exist, with no game manager or
            // HUD.
            Go("Main Camera", null, typeof(Camera)).tag = "MainCamera";
            Add<ReloadManager>("Reload");
        }

        /// <summary>"Tests": the test and demo scripts with what each reads: a ground, a wall ahead of TestVisible's
        /// probe, a target for TestForTheKnife, and the mesh batcher's controller (the demo lays the floor tiles).</summary>
        static void Tests()
        {
            // The ground's top face is at y = 0. The wall sits 3 ahead of the probe on z, both at
            // height 1.
            Block("Ground", null, new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f), "Ground");
            Block("Wall", null, new Vector3(0f, 1f, 3f), new Vector3(3f, 3f, 1f), "EnvBox");
            Go("Probe", null, typeof(TestVisible)).transform.position = new Vector3(0f, 1f, 0f);
            Add<TestBoxPercent>("Box percent");
            Add<TestForTheKnife>("Knife target");
            Go("Mesh batcher", null, typeof(RuntimeMeshBatcherController), typeof(RuntimeMeshBatcherDemo));
        }

        /// <summary>What every match holds: the camera, the game manager with its HUD, chat and dialogs.</summary>
        static CGameManager MatchBase(bool customLevel)
        {
            Go("Main Camera", null, typeof(Camera)).tag = "MainCamera";
            Add<EventSystem>("EventSystem");

            CGameManager gm = Add<CGameManager>("Game Manager");
            gm.CustomLevel = customLevel;
            gm.matchDuration = 300f;
            // Loads by the key RegisterMatchPrefabs registered. That happens in Register, before
            // any scene is built.
            gm.playerPrefab = Resources.Load<CPlayerManager>(PlayerPrefabName);
            gm.fallingBoxPrefab = Resources.Load<EnvFallingBox>("EnvFallingBox");
            // The solo bot is built directly rather than through a Resources key.
            gm.boxBotPrefab = Engine.BuildTemplate(BoxBotPrefab).GetComponent<BoxBot>();
            gm.groundMask = GroundMask;
            // Ground and environment share the Default layer, so both masks are the same.
            gm.envMask = GroundMask;
            // Three puns, one per line.
            gm.boxPunsFile = new TextAsset("Think outside the box.\nIt's hip to be square.\nBox clever.") { name = "BoxPuns" };

            Transform hud = Go("HUD", gm.transform, typeof(Canvas)).transform;
            gm.mCanvas = hud.GetComponent<Canvas>();
            gm.ScoreListNames = new[] { Label("Score names", hud) };
            gm.ScoreListScores = new[] { Label("Score points", hud) };
            gm.StatsPanel = Panel("Stats", hud);
            gm.ModeExplain = Panel("Mode explanation", hud);
            gm.InGameMenu = Panel("In-game menu", hud);
            gm.PickTeamMenu = Panel("Team picker", hud);
            gm.AimUICanvasGroup = Panel("Aim", hud);
            gm.weaponButtons = new[] { Add<Button>("Knife", hud), Add<Button>("Gun", hud) };
            gm.pInputField = Add<PlayerNameInputField>("Player name", gm.InGameMenu.transform);
            gm.pInputField._inputField = gm.pInputField.gameObject.AddComponent<InputField>();
            gm.statsLevelSlider = Add<LevelSlider>("Level", gm.StatsPanel.transform);
            gm.statsLevelSlider.gameObject.SetActive(false);

            // The sphere sits at the scene root, not under the game manager. It is scaled 15 on
            // every axis and starts inactive.
            GameObject sphere = Go("King of the boxes", null, typeof(MeshRenderer), typeof(KingOfTheBoxSphere));
            sphere.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sphere")) { name = "Kingdom" };
            sphere.transform.localScale = Vector3.one * 15f;
            sphere.SetActive(false);
            gm.kingOfBoxSphere = sphere.GetComponent<KingOfTheBoxSphere>();

            CChat chat = Add<CChat>("Chat", hud);
            Go("Chat panel", chat.transform, typeof(CanvasGroup));
            // The command handler lives on the chat's own object and must be in commandsContainers
            // to be used.
            chat.commandsContainers.Add(chat.gameObject.AddComponent<ChatCommands>());
            Add<HealthUI>("Health", hud);
            Add<AmmoUI>("Ammo", hud);
            // A child of the aim group, so it shows and hides with that group.
            Add<AimUI>("Aim bar", gm.AimUICanvasGroup.transform);
            AlertManager alerts = Add<AlertManager>("Alerts", hud);
            alerts.top = Label("Top", alerts.transform);
            alerts.topSmall = Label("Top small", alerts.transform);
            alerts.middle = Label("Middle", alerts.transform);
            alerts.bottom = Label("Bottom", alerts.transform);
            Add<DialogManager>("Dialog", hud);
            return gm;
        }

        static TextMeshProUGUI Label(string name, Transform parent) { return Add<TextMeshProUGUI>(name, parent); }

        /// <summary>A hidden panel, as a scene starts with it.</summary>
        static CanvasGroup Panel(string name, Transform parent)
        {
            // Besides being invisible, the panel neither takes input nor blocks raycasts, so a
            // hidden panel does not swallow clicks.
            CanvasGroup group = Add<CanvasGroup>(name, parent);
            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;
            return group;
        }

        static GameObject Block(string name, Transform parent, Vector3 position, Vector3 size, string tag)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.tag = tag;
            // Parenting comes first and keeps local values. The position set after it is in world
            // space, while size is the local scale.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.transform.localScale = size;
            return go;
        }

        /// <summary>The placeholder map: a square floor with walls, spawn points, and spawn areas for all (in the
        /// middle), team blue (west) and team red (east).</summary>
        static void Arena(Transform map, float size)
        {
            // For size 40, h = 20. Each wall is 1 thick, centred at ±20.5, so its inner face meets
            // the floor edge at ±20, and it spans y 0 to 4.
            float h = size / 2f;
            Block("Ground", map, new Vector3(0f, -0.5f, 0f), new Vector3(size, 1f, size), "Ground");
            Block("North wall", map, new Vector3(0f, 2f, h + 0.5f), new Vector3(size, 4f, 1f), "EnvBox");
            Block("South wall", map, new Vector3(0f, 2f, -h - 0.5f), new Vector3(size, 4f, 1f), "EnvBox");
            Block("East wall", map, new Vector3(h + 0.5f, 2f, 0f), new Vector3(1f, 4f, size), "EnvBox");
            Block("West wall", map, new Vector3(-h - 0.5f, 2f, 0f), new Vector3(1f, 4f, size), "EnvBox");
            SpawnPoints(map);
            // Team 0 (all) spans -8 to 8 on x and z for size 40. Team 1 (blue, west) is centred at
            // x = -14 and spans -17 to -11 on x and -12 to 12 on z. Team 2 mirrors it east.
            SpawnArea(map, 0, new Vector3(0f, 2f, 0f), new Vector3(h * 0.8f, 1f, h * 0.8f));
            SpawnArea(map, 1, new Vector3(-h * 0.7f, 2f, 0f), new Vector3(h * 0.3f, 1f, h * 0.6f));
            SpawnArea(map, 2, new Vector3(h * 0.7f, 2f, 0f), new Vector3(h * 0.3f, 1f, h * 0.6f));
        }

        /// <summary>The spawn markers, which the game moves to sampled floor spots of the spawn areas.</summary>
        static void SpawnPoints(Transform parent)
        {
            // Six markers, whatever the number of spawn areas.
            for (int i = 0; i < 6; i++)
                Add<SpawnPoint>("Spawn point " + i, parent).EnvironmentLayer = GroundMask;
        }

        static void SpawnArea(Transform map, int team, Vector3 position, Vector3 size)
        {
            GameObject area = GameObject.CreatePrimitive(PrimitiveType.Cube);
            area.name = "Spawn area " + team;
            // Layer 9, named "SpawnArea" in Register.
            area.layer = SpawnAreaLayer;
            area.transform.SetParent(map, false);
            area.transform.position = position;
            area.transform.localScale = size;
            area.AddComponent<SpawnArea>().TeamNumber = team;
        }

        // ---- prefab templates ----

        /// <summary>A pooled effect that goes back to its pool after a while.</summary>
        static Transform Effect(string name, float seconds)
        {
            return Engine.BuildTemplate(() =>
            {
                // timedRecycle gets its lifetime from the seconds given, for example 0.2 for the
                // muzzle flash.
                GameObject go = Go(name, null, typeof(ParticleSystem), typeof(timedRecycle));
                go.GetComponent<timedRecycle>().timeToRecycle = seconds;
                return go;
            }).transform;
        }

        /// <summary>The player: a box with a character controller, its camera work and its gun; the bot player is
        /// the same box driven by EnemyAI and a sight sensor.</summary>
        static GameObject PlayerPrefab(bool bot)
        {
            GameObject root = Go(bot ? "BoxPlayerAI" : PlayerPrefabName, null, typeof(CharacterController), typeof(PhotonView), typeof(CPlayerManager),
                typeof(CameraManager), typeof(Shake), typeof(SightTarget));
            root.layer = PlayerLayer;
            root.tag = "Player";
            CharacterController body = root.GetComponent<CharacterController>();
            body.height = 1f;
            // A height equal to twice the radius makes the capsule a sphere 1 across.
            body.radius = 0.5f;

            CPlayerManager p = root.GetComponent<CPlayerManager>();
            p.MaxHealth = 3;
            p.Health = 3;
            p.vel = 7f;
            p.canJump = true;
            p.groundLayers = GroundMask;
            // 1 | 256 = 257: bullets stop at ground and hit players.
            p.shootableLayers = GroundMask | PlayerMask;
            p.enemyLayers = PlayerMask;
            p.liveBox = Go("Live box", root.transform, typeof(Animator));
            p.liveBoxRenderer = Go("Box", p.liveBox.transform, typeof(MeshRenderer));
            p.deadBox = Go("Dead box", root.transform);
            // Only the live box shows at first.
            p.deadBox.SetActive(false);
            p.BoxCutterAnim = Go("Box cutter", root.transform, typeof(Animator), typeof(MeshRenderer)).GetComponent<Animator>();
            p.BoxCutterAnim.transform.localPosition = new Vector3(0.4f, 0f, 0.6f);
            // Point sets world values. These offsets come out right only because the root is still
            // at the origin while the template is built.
            p.GunSpawnPoint = Point("Gun", root.transform, new Vector3(0.3f, 0.2f, 0.7f), Vector3.zero);
            p.muzzleFlashPoint = p.GunSpawnPoint;
            p.KnifeCheckDmgPoint = p.BoxCutterAnim.transform;
            root.GetComponent<Shake>().targetTransform = p.liveBox.transform;
            root.GetComponent<CameraManager>().collisionLayers = GroundMask;

            p.BulletPrefab = Engine.BuildTemplate(() =>
            {
                CBullet bullet = Add<CBullet>("Bullet");
                bullet.bulletSpeed = 50f;
                bullet.WallMask = GroundMask;
                return bullet.gameObject;
            }).GetComponent<CBullet>();
            // The template fill put objects into owner and Owner. They are destroyed, as
            // PlayerTemplate does with the references a scene leaves empty.
            Object.DestroyImmediate(p.BulletPrefab.owner.gameObject);
            Object.DestroyImmediate(p.BulletPrefab.Owner.gameObject);
            p.EffectDeath = Effect("Box explosion", 2f);
            p.EffectHurt = Effect("Box hurt", 1f);
            p.MuzzleFlashPrefab = Effect("Muzzle flash", 0.2f);
            p.ExclamationPrefab = Effect("Exclamation", 1f);
            p.nameShowerPrefab = Engine.BuildTemplate(() => Go("Name", null, typeof(TextMeshPro), typeof(NameShower))).GetComponent<NameShower>();

            if (bot)
            {
                p.isEnemyAI = true;
                root.AddComponent<NavMeshAgent>();
                root.AddComponent<Observer>();
                EnemyAI ai = root.AddComponent<EnemyAI>();
                // The AI drives the same CharacterController as the player code.
                ai.charControl = body;
                ai.canMove = true;
                ai.canJump = true;
                ai.groundLayers = GroundMask;
                p.enemyAI = ai;
            }
            return root;
        }

        /// <summary>The player template, built and filled, without the references a scene leaves empty: a player
        /// has no bot brain, a bot no target yet.</summary>
        static GameObject PlayerTemplate(bool bot)
        {
            GameObject root = Engine.BuildTemplate(() => PlayerPrefab(bot));
            CPlayerManager p = root.GetComponent<CPlayerManager>();
            if (!bot)
            {
                // For a player, enemyAI was never set in PlayerPrefab, so what it holds came from
                // the template fill. That object is destroyed and the field cleared.
                Object.DestroyImmediate(p.enemyAI.gameObject);
                p.enemyAI = null;
            }
            else
            {
                // For a bot, enemyAI lives on the root itself, so only its target's object may be
                // destroyed, never enemyAI's own object.
                Object.DestroyImmediate(p.enemyAI.target.gameObject);
                p.enemyAI.target = null;
            }
            return root;
        }

        /// <summary>A crate that falls from above onto the map.</summary>
        static GameObject FallingBoxPrefab()
        {
            GameObject box = Go("EnvFallingBox", null, typeof(CharacterController), typeof(PhotonView), typeof(MeshRenderer), typeof(EnvFallingBox));
            box.tag = "EnvBox";
            CharacterController body = box.GetComponent<CharacterController>();
            body.height = 1f;
            // The same one-unit sphere as the player's controller.
            body.radius = 0.5f;
            EnvFallingBox crate = box.GetComponent<EnvFallingBox>();
            crate.groundLayers = GroundMask;
            crate.playerLayers = PlayerMask;
            return box;
        }

        /// <summary>The solo minigame's bot: a box on the player layer, so bullets hit it.</summary>
        static GameObject BoxBotPrefab()
        {
            GameObject bot = Go("BoxBot", null, typeof(BoxCollider), typeof(MeshRenderer), typeof(BoxBot));
            bot.layer = PlayerLayer;
            return bot;
        }
    }
}
