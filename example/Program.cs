// The start: does the host's part, the mod loader's and the game's, and no more. It loads the
// plug-in as the loader does, prints the registered survivor, then plays from typed commands, one
// a line, printing what each changed. The game is the stand-in in stubs/, as a single-player host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

public class Host : IDisposable
{
    public const string Usage = "usage: spawn | enemy X Y Z [boss] | aim X Y Z | wait SECONDS | special 1-4 | press primary|secondary|utility|special|jump | hurt AMOUNT [fire|trail] | burn | give ITEM | doppel X Y Z | status";
    private static List<BepInPlugin> plugins;
    private readonly TextWriter output;
    private readonly List<(string label, CharacterBody body)> bodies = new List<(string, CharacterBody)>();
    private readonly List<GameObject> spawned = new List<GameObject>();
    public CharacterBody natsu;
    public SurvivorDef survivor;

    public Host(TextWriter output)
    {
        this.output = output;
        NetworkServer.active = true;
        Loadout.chosenVariants.Clear();
        if (plugins == null) LoadPlugins();
        foreach (var plugin in plugins) output.WriteLine($"loaded plug-in {plugin.GUID} {plugin.Name} {plugin.Version}");
        PrintSurvivors();
        survivor = ContentManager.survivorDefs.First(s => s.cachedName == "NATSU_NAME");
    }

    public IEnumerable<CharacterBody> enemies => bodies.Where(b => b.body != natsu).Select(b => b.body);

    /// <summary>As the loader does, once: each [BepInPlugin] class of Natsu.dll goes on a live GameObject, so its Awake runs.</summary>
    private static void LoadPlugins()
    {
        plugins = new List<BepInPlugin>();
        foreach (var type in typeof(Natsu.Natsu).Assembly.GetTypes())
        {
            var plugin = type.GetCustomAttribute<BepInPlugin>();
            if (plugin == null) continue;
            new GameObject(plugin.Name).AddComponent(type);
            plugins.Add(plugin);
        }
    }

    private void PrintSurvivors()
    {
        foreach (var s in ContentManager.survivorDefs)
        {
            output.WriteLine($"survivor {Language.GetString(s.cachedName)}: {Language.GetString(s.descriptionToken)}");
            var skills = s.bodyPrefab.GetComponent<SkillLocator>();
            output.WriteLine($"  passive: {Language.GetString(skills.passiveSkill.skillNameToken)}");
            foreach (var (slot, skill) in new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) })
                output.WriteLine($"  {slot}: {string.Join(" / ", skill.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)))}");
        }
    }

    public void Run(string line)
    {
        var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        var before = bodies.ToDictionary(b => b.label, b => Describe(b.label, b.body, false));
        if (!Execute(words))
        {
            output.WriteLine(Usage);
            return;
        }
        foreach (var (label, body) in bodies)
        {
            var now = Describe(label, body, words[0] == "status");
            if (words[0] == "status" || !before.TryGetValue(label, out var old) || old != now) output.WriteLine(now);
        }
    }

    private bool Execute(string[] w)
    {
        float[] n = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        bool Numbers(int count) => n.Length >= count && n.Take(count).All(f => !float.IsNaN(f));
        Vector3 Point() => new Vector3(n[0], n[1], n[2]);
        switch (w[0])
        {
            case "spawn":
                if (natsu) UnityEngine.Object.Destroy(natsu.gameObject);
                bodies.RemoveAll(b => b.label == "Natsu");
                natsu = Spawn("Natsu", survivor.bodyPrefab, Vector3.zero, TeamIndex.Player);
                return true;
            case "enemy" when Numbers(3):
                var enemy = Spawn("enemy" + bodies.Count, LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/BeetleBody"), Point(), TeamIndex.Monster);
                if (w.Length > 4 && w[4] == "boss")
                {
                    enemy.isBoss = true;
                    UnityEngine.Object.Destroy(enemy.GetComponent<SetStateOnHurt>());
                }
                return true;
            case "doppel" when Numbers(3):
                var master = UnityEngine.Object.Instantiate(ContentManager.masterPrefabs.First(m => m.name == "NatsuMaster")).GetComponent<CharacterMaster>();
                spawned.Add(master.gameObject);
                master.teamIndex = TeamIndex.Monster;
                Track("doppel" + bodies.Count, master.SpawnBody(Point(), Quaternion.identity));
                return true;
            case "aim" when Numbers(3) && natsu && Point().sqrMagnitude > 0f:
                natsu.inputBank.aimDirection = Point().normalized;
                return true;
            case "wait" when Numbers(1) && n[0] >= 0f:
                for (int i = 0; i < Math.Round(n[0] / Time.fixedDeltaTime); i++) Engine.FixedStep();
                return true;
            case "special" when Numbers(1) && n[0] >= 1 && n[0] <= 4 && n[0] % 1 == 0:
                var family = survivor.bodyPrefab.GetComponent<SkillLocator>().special.skillFamily;
                Loadout.chosenVariants[family] = (int)n[0] - 1;
                output.WriteLine($"special: {Language.GetString(family.variants[(int)n[0] - 1].skillDef.skillNameToken)} (from the next spawn)");
                return true;
            case "press" when w.Length == 2 && natsu:
                return Press(w[1]);
            case "hurt" when Numbers(1) && natsu && enemies.Any(e => e.healthComponent.alive):
                return Hurt(n[0], w.Length > 2 ? w[2] : "");
            case "burn" when natsu:
                natsu.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f);
                return true;
            case "give" when w.Length == 2 && natsu && ContentManager.itemDefs.Any(i => i.name == w[1]):
                natsu.inventory.GiveItem(ContentManager.itemDefs.First(i => i.name == w[1]));
                return true;
            case "status":
                return true;
        }
        return false;
    }

    private CharacterBody Spawn(string label, GameObject prefab, Vector3 position, TeamIndex team)
    {
        var gameObject = UnityEngine.Object.Instantiate(prefab);
        gameObject.transform.position = position;
        gameObject.GetComponent<TeamComponent>().teamIndex = team;
        return Track(label, gameObject.GetComponent<CharacterBody>());
    }

    private CharacterBody Track(string label, CharacterBody body)
    {
        spawned.Add(body.gameObject);
        bodies.Add((label, body));
        return body;
    }

    /// <summary>Holds the button for one fixed step.</summary>
    private bool Press(string button)
    {
        var input = natsu.inputBank;
        var buttons = new[] { "primary", "secondary", "utility", "special", "jump" };
        if (!buttons.Contains(button)) return false;
        void Set(bool down)
        {
            if (button == "primary") input.skill1.down = down;
            if (button == "secondary") input.skill2.down = down;
            if (button == "utility") input.skill3.down = down;
            if (button == "special") input.skill4.down = down;
            if (button == "jump") input.jump.down = down;
        }
        Set(true);
        Engine.FixedStep();
        Set(false);
        return true;
    }

    /// <summary>The nearest enemy hits Natsu: plain, with fire (IgniteOnHit), or with its fire trail.</summary>
    private bool Hurt(float amount, string kind)
    {
        if (kind != "" && kind != "fire" && kind != "trail") return false;
        var attacker = enemies.Where(e => e.healthComponent.alive).OrderBy(e => Vector3.Distance(e.transform.position, natsu.transform.position)).First();
        var damageInfo = new DamageInfo { attacker = attacker.gameObject, damage = amount, position = natsu.transform.position };
        if (kind == "fire") damageInfo.damageType = DamageType.IgniteOnHit;
        if (kind == "trail")
        {
            if (!attacker.HasBuff(RoR2Content.Buffs.AffixRed)) attacker.AddBuff(RoR2Content.Buffs.AffixRed);
            (damageInfo.crit, damageInfo.damageColorIndex, damageInfo.procCoefficient) = (false, DamageColorIndex.Bleed, 0f);
        }
        natsu.healthComponent.TakeDamage(damageInfo);
        GlobalEventManager.instance.OnHitEnemy(damageInfo, natsu.gameObject);
        return true;
    }

    public static string Describe(string label, CharacterBody body, bool full)
    {
        if (!body) return label + " gone";
        var s = new StringBuilder($"{label} ({body.teamComponent.teamIndex}) at {body.transform.position} health {body.healthComponent.health:0.##}/{body.maxHealth:0.##}");
        var buffs = ContentManager.buffDefs.Where(body.HasBuff).Select(d =>
        {
            var timed = body.timedBuffs.Where(t => t.buffDef == d).Select(t => t.timer).DefaultIfEmpty(0f).Max();
            return (string.IsNullOrEmpty(d.name) ? "buff" + (int)d.buffIndex : d.name) + (timed > 0f ? $" {timed:0.0}s" : "");
        });
        s.Append($" buffs [{string.Join(", ", buffs)}]");
        var machines = body.GetComponents<EntityStateMachine>();
        if (machines.Any(m => (m.nextState ?? m.state) is EntityStates.StunState)) s.Append(" STUNNED");
        var input = body.inputBank;
        if (input) s.Append($" aim {input.aimDirection}");
        var model = body.modelLocator.modelTransform;
        var characterModel = model.GetComponent<CharacterModel>();
        var displays = characterModel ? characterModel.itemDisplays.Where(d => d).Select(d => $"{d.name} on {d.transform.parent.name}").ToList() : new List<string>();
        if (displays.Count > 0) s.Append($" item displays [{string.Join(", ", displays)}]");
        if (!full) return s.ToString();
        s.Append($"\n  attack speed {body.attackSpeed:0.##} move speed {body.moveSpeed:0.##} armor {body.armor:0.##}");
        s.Append($"\n  machines {string.Join(", ", machines.Select(m => $"{m.customName}={m.state?.GetType().Name ?? "-"}"))}");
        var locator = model.GetComponent<ChildLocator>();
        var animator = model.GetComponent<Animator>();
        if (animator) s.Append($"\n  animations [{string.Join(", ", animator.layerStates.Select(l => l.Key + ": " + l.Value))}]");
        if (characterModel)
            s.Append($"\n  overlays [{string.Join(", ", characterModel.temporaryOverlays.Select(o => $"{o.originalMaterial?.name} {o.duration - o.stopwatch:0.0}s"))}]");
        if (locator && locator.FindChild("ENDArm"))
            s.Append($"\n  ENDArm {(locator.FindChild("ENDArm").gameObject.activeSelf ? "shown" : "hidden")}, ENDEyes {(locator.FindChild("ENDEyes").gameObject.activeSelf ? "shown" : "hidden")}");
        return s.ToString();
    }

    public void Dispose()
    {
        foreach (var gameObject in spawned) UnityEngine.Object.Destroy(gameObject);
    }

    public static void Main()
    {
        using (var host = new Host(Console.Out))
        {
            string line;
            while ((line = Console.ReadLine()) != null) host.Run(line);
        }
    }
}
