// Stand-in for a run of the game: one scene with node graphs, the player's master and body from the
// registered survivor, a HUD, a camera rig, other masters, and commands that drive the player's
// input and step the engine. Not the game.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using RoR2.ContentManagement;
using RoR2.Navigation;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    /// <summary>
    /// Unlike the game's Run, a networked component that holds a whole run's seed, stages and
    /// difficulty, this one is a plain object that builds one scene and drives it by text commands.
    /// </summary>
    public class Run
    {
        static readonly string[] buttons = { "primary", "secondary", "utility", "special", "jump", "sprint" };
        readonly bool[] held = new bool[buttons.Length], pressed = new bool[buttons.Length];
        Vector3 move, aim = Vector3.forward;
        public CharacterBody player;
        public HUD hud;
        public CameraRigController cameraRig;
        public GameObject display;

        public Run()
        {
            Engine.NewScene();
            var scene = new GameObject("SceneInfo").AddComponent<SceneInfo>();
            scene.groundNodes = Grid(0f);
            scene.airNodes = Grid(10f);
        }

        static NodeGraph Grid(float height)
        {
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            graph.nodes = (from x in Enumerable.Range(-5, 11) from z in Enumerable.Range(-5, 11) select new Vector3(x * 10f, height, z * 10f)).ToArray();
            return graph;
        }

        static GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

        public GameObject Select()
        {
            display = UnityEngine.Object.Instantiate(ContentManager.survivorDefs[0].displayPrefab);
            Step();
            return display;
        }

        /// <summary>Leaves character select (as spawning a master does) and starts the run as the registered survivor.</summary>
        public CharacterBody Spawn(uint skin = 0)
        {
            UnityEngine.Object.Destroy(display);
            var master = UnityEngine.Object.Instantiate(Load("RoR2/Base/Core/PlayerMaster.prefab")).GetComponent<CharacterMaster>();
            master.bodyPrefab = ContentManager.survivorDefs[0].bodyPrefab;
            player = master.SpawnBody(Vector3.zero, Quaternion.identity);
            player.skinIndex = skin;
            hud = UnityEngine.Object.Instantiate(Load("RoR2/Base/UI/HUDSimple.prefab")).GetComponent<HUD>();
            hud.targetBodyObject = player.gameObject;
            cameraRig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            cameraRig.target = player.gameObject;
            Step();
            return player;
        }

        public CharacterBody SpawnMaster(string masterName, TeamIndex team, Vector3 position)
        {
            GameObject prefab = ContentManager.masterPrefabs.FirstOrDefault(m => m.name == masterName) ?? throw new ArgumentException("no master " + masterName);
            UnityEngine.Object.Destroy(display);
            var master = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterMaster>();
            master.teamIndex = team;
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            Step();
            return body;
        }

        /// <summary>One engine step with the player's input: held buttons and this step's presses.</summary>
        public void Step()
        {
            if (player)
            {
                InputBankTest bank = player.inputBank;
                bank.moveVector = move;
                bank.aimDirection = aim;
                Push(ref bank.skill1, 0);
                Push(ref bank.skill2, 1);
                Push(ref bank.skill3, 2);
                Push(ref bank.skill4, 3);
                Push(ref bank.jump, 4);
                Push(ref bank.sprint, 5);
            }
            Array.Clear(pressed, 0, pressed.Length);
            Engine.Step();
        }

        /// <summary>A press is a fresh press even right after another one.</summary>
        void Push(ref InputButtonState button, int i)
        {
            if (pressed[i]) button.PushState(false);
            button.PushState(held[i] || pressed[i]);
        }

        public void Wait(float seconds)
        {
            for (int n = (int)Math.Round(seconds / Time.fixedDeltaTime); n > 0; n--) Step();
        }

        public void Press(string button) { pressed[Button(button)] = true; Step(); }
        public void Hold(string button) => held[Button(button)] = true;
        public void Release(string button) => held[Button(button)] = false;
        public void Move(Vector3 direction) => move = direction;
        public void Aim(Vector3 direction) => aim = direction;

        /// <summary>An enemy's hit on the player, with a knock-back of 1600 backwards.</summary>
        public void Hurt(float amount) => player.healthComponent.TakeDamage(new DamageInfo { damage = amount, position = player.transform.position, force = Vector3.back * 1600f });

        static int Button(string name) => Array.IndexOf(buttons, name) is int i && i >= 0 ? i : throw new ArgumentException("no button " + name);
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        static Vector3 Vector(string[] w, int i) => new Vector3(Number(w[i]), Number(w[i + 1]), Number(w[i + 2]));

        /// <summary>Runs one command line; returns what it prints (the status, or a short error).</summary>
        public string Command(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            try
            {
                switch (w[0])
                {
                    case "select": Select(); break;
                    case "spawn": Spawn(w.Length > 1 ? uint.Parse(w[1]) : 0); break;
                    case "enemy": case "ally": SpawnMaster(w[1], w[0] == "ally" ? TeamIndex.Player : TeamIndex.Monster, Vector(w, 2)); break;
                    case "aim": Aim(Vector(w, 1)); break;
                    case "move": Move(Vector(w, 1)); break;
                    case "press": Press(w[1]); break;
                    case "hold": Hold(w[1]); break;
                    case "release": Release(w[1]); break;
                    case "hurt": Hurt(Number(w[1])); break;
                    case "give":
                        var item = typeof(RoR2Content.Items).GetField(w[1])?.GetValue(null) as ItemDef ?? throw new ArgumentException("no item " + w[1]);
                        player.master.inventory.GiveItem(item, w.Length > 2 ? int.Parse(w[2]) : 1);
                        break;
                    case "wait": Wait(Number(w[1])); break;
                    case "status": return Status();
                    default: return "error: unknown command " + w[0];
                }
                return "";
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is NullReferenceException)
            {
                return $"error: {line.Trim()}: {(e is NullReferenceException ? "spawn first" : e is IndexOutOfRangeException ? "missing argument" : e.Message)}";
            }
        }

        public string Status()
        {
            var s = new StringBuilder($"time {Time.time:0.00}\n");
            if (display) s.AppendLine($"display {display.name}: " + string.Join(" ", display.GetComponentsInChildren<Animator>().SelectMany(a => a.states.Select(kv => $"{kv.Key}/{kv.Value}"))));
            if (player) Describe(s, player, true);
            foreach (CharacterBody body in CharacterBody.instancesList.Where(b => b != player)) Describe(s, body, false);
            return s.ToString().TrimEnd();
        }

        void Describe(StringBuilder s, CharacterBody b, bool full)
        {
            HealthComponent h = b.healthComponent;
            Transform model = b.modelLocator ? b.modelLocator.modelTransform : null;
            s.AppendLine($"{(full ? "player" : "body")} {b.name} [{b.teamComponent.teamIndex}] at {b.transform.position} health {h.health:0.##}/{h.fullHealth:0.##} shield {h.shield:0.##}/{h.fullShield:0.##}"
                + $" buffs [{string.Join(" ", b.activeBuffs.Select(x => x.name))}] overlays [{string.Join(" ", model ? model.GetComponent<CharacterModel>().temporaryOverlays.Select(o => o.originalMaterial.name) : new string[0])}]");
            if (!full) return;
            CharacterMotor motor = b.characterMotor;
            s.AppendLine($"  armor {b.armor:0.##} regen {b.regen:0.##} damage {b.damage:0.###} attack speed {b.attackSpeed:0.###} move speed {b.moveSpeed:0.###} sprinting {b.isSprinting} grounded {motor.isGrounded} flying {motor.isFlying} walk penalty {motor.walkSpeedPenaltyCoefficient}");
            s.AppendLine("  machines " + string.Join(" ", b.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}")));
            SkillLocator skills = b.skillLocator;
            foreach (var (slot, name) in new[] { (skills.primary, "primary"), (skills.secondary, "secondary"), (skills.utility, "utility"), (skills.special, "special") })
                s.AppendLine($"  {name} \"{Language.GetString(slot.skillNameToken)}\" stock {slot.stock}/{slot.maxStock} icon {(slot.icon ? slot.icon.name : "none")}");
            s.AppendLine($"  passive \"{Language.GetString(skills.passiveSkill.skillNameToken)}\" renderers [{string.Join(" ", b.modelLocator.modelBaseTransform.GetComponentsInChildren<Renderer>().Select(r => r.name))}] facing {model.forward}");
            var synced = b.GetComponents<NetworkBehaviour>().Concat(b.master ? b.master.GetComponents<NetworkBehaviour>() : new NetworkBehaviour[0])
                .SelectMany(n => n.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SyncVarAttribute))).Select(f => $"{n.GetType().Name}.{f.Name}={f.GetValue(n)}"));
            s.AppendLine($"  synced [{string.Join(" ", synced)}]");
            if (hud)
                foreach (Image bar in hud.GetComponentsInChildren<Image>().Where(i => i.type == Image.Type.Filled))
                    s.AppendLine($"  hud bar {bar.fillAmount:0.##} [{string.Join("/", bar.transform.parent.parent.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text))}]");
            if (cameraRig)
            {
                CameraTargetParams p = b.GetComponent<CameraTargetParams>();
                s.AppendLine($"  camera at {cameraRig.transform.position} override {(cameraRig.hasOverride ? cameraRig.overrideCam.GetType().Name : "none")} aim {p.aimType} pivot {p.currentCameraParamsData.pivotVerticalOffset:0.##}");
            }
        }
    }
}
