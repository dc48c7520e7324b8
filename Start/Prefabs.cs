/*
 * Builds every network prefab in code. Register first writes the layer names into
 * LayerMask.Layers, because the builders and Mask look layers up by name. It then hands each
 * builder to Player.Prefab and keeps the result in the public fields, which stay null until
 * Register has run. The player and the AI bot share MakePlayer and differ in their root name,
 * their behaviour and network components, and the bot's watch mask; blocks and items have their
 * own builders. Renderer and Trigger wrap Add with the settings every renderer and trigger here
 * needs, and Serialized fills private fields by reflection.
 */
using System.Linq;
using System.Reflection;
using FIX;
using FIX.Zendano;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static Start.Build;

namespace Start
{
    /// <summary>
    /// The game's prefabs, built once out of every scene and copied in by Instantiate: the player
    /// and the AI bot, one block per shape, the two items; and the layer table their masks name.
    /// Each carries its network components, as the online game spawns the same prefabs.
    /// </summary>
    static class Prefabs
    {
        /// <summary>
        /// Register casts each index to EShapeType, so this order must match that enum's numbering:
        /// Triangle as 0, Square as 1, Pentagon as 2.
        /// </summary>
        static readonly string[] Shapes = { "Triangle", "Square", "Pentagon" };

        /// <summary>
        /// Null until Register has run; the start menu's network manager reads PlayerPrefab.
        /// </summary>
        public static GameObject PlayerPrefab, AIBotPrefab, HealthPackPrefab, ExperiencePointPrefab;
        public static GameObject[] BlockPrefabs;

        /// <summary>
        /// GetMask resolves names through the layer table, so any name used here must already be
        /// written by Register.
        /// </summary>
        public static int Mask(params string[] layers) => LayerMask.GetMask(layers);

        public static void Register()
        {
            // Select alone assigns nothing until it is enumerated; ToList forces every assignment.
            // This gives Block 8, Player 9, PlayerTriangle 10, PlayerSquare 11, PlayerPentagon 12
            // and Item 13.
            new[] { "Block", "Player", "PlayerTriangle", "PlayerSquare", "PlayerPentagon", "Item" }
                .Select((name, i) => LayerMask.Layers[8 + i] = name).ToList();
            LayerMask.Layers[0] = "Default";
            // The layer names must be in place before any builder runs, since each builder sets
            // its root's layer with NameToLayer.
            PlayerPrefab = Player.Prefab(() => MakePlayer("Player", false));
            AIBotPrefab = Player.Prefab(() => MakePlayer("AIBot", true));
            // Each shape's index becomes its block type; for example "Square" at index 1 gives
            // (EShapeType)1.
            BlockPrefabs = Shapes.Select((shape, i) => Player.Prefab(() => MakeBlock(shape, (EShapeType)i))).ToArray();
            // The last argument ends up in BaseItem's private value field: 0.3 for the health
            // pack, 20 for the experience point.
            HealthPackPrefab = Player.Prefab(() => MakeItem("HealthPack", EItemType.HealthPack, 0.3f));
            ExperiencePointPrefab = Player.Prefab(() => MakeItem("ExperiencePoint", EItemType.ExperiencePoint, 20f));
        }

        // What the inspector writes into a private serialized field.
        static void Serialized<T>(T target, string field, object value)
            => typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Every renderer built here gets a sharedMaterial. Without one from the caller, it gets a
        /// fresh material named after the object, so no two renderers share a default material.
        /// </summary>
        static T Renderer<T>(string name, Transform parent, Material material = null) where T : UnityEngine.Renderer
        {
            var r = Add<T>(name, parent);
            r.sharedMaterial = material ?? new Material { name = name };
            return r;
        }

        /// <summary>
        /// The trigger sits on the Player layer (9), apart from the root's shape layer, so the
        /// attack mask (Block and the three shape layers) does not include these triggers.
        /// </summary>
        static CircleCollider2D Trigger(string name, Transform parent, float radius)
        {
            var trigger = Add<CircleCollider2D>(name, parent);
            trigger.isTrigger = true;
            trigger.radius = radius;
            trigger.gameObject.layer = LayerMask.NameToLayer("Player");
            return trigger;
        }

        // One model a shape: the inline, twinkle and colour-changer meshes and the part that pulses.
        static GameObject Model(string shape, Transform rotator, out MeshRenderer inline, out MeshRenderer twinkle, out MeshRenderer changer)
        {
            // The three renderers go straight into the caller's fields through the out parameters;
            // the model object itself is returned for the Model fields.
            var model = Obj("Model" + shape, rotator);
            // The inline material is named shape + "Inline0", and the changer is named "Player" +
            // shape + "ColorChanger", which keeps it apart from a block's shape +
            // "BlockColorChanger".
            inline = Renderer<MeshRenderer>("Inline", model.transform, new Material { name = shape + "Inline0" });
            twinkle = Renderer<MeshRenderer>("Twinkle", model.transform);
            changer = Renderer<MeshRenderer>("ColorChanger", model.transform, new Material { name = "Player" + shape + "ColorChanger" });
            Add<PunchScale>("PunchScale", model.transform);
            return model;
        }

        static GameObject MakePlayer(string name, bool bot)
        {
            var root = Obj(name);
            // Each player root starts on the PlayerTriangle layer (10).
            root.layer = LayerMask.NameToLayer("PlayerTriangle");
            root.AddComponent<Rigidbody2D>().drag = 1f;
            var main = root.AddComponent<CircleCollider2D>();
            root.AddComponent<NetworkIdentity>();
            // Both branches store into the one player variable, and the bot branch still holds a
            // BaseAIBot, which the cast near the end relies on.
            var player = bot ? root.AddComponent<BaseAIBot>() : root.AddComponent<BasePlayer>();
            player.defaultMaxHP = 100;
            player.mainCollider = main;
            player.experience = root.AddComponent<BaseExperience>();
            player.rewardData = root.AddComponent<RewardData>();
            // The network component matches the behaviour chosen above: NetworkAIBot for a bot,
            // NetworkPlayer otherwise.
            if (bot) root.AddComponent<NetworkAIBot>(); else root.AddComponent<NetworkPlayer>();
            root.AddComponent<NetworkExperience>();
            root.AddComponent<NetworkSkill>();
            root.AddComponent<NetworkVisibilityChecker>();

            // The hierarchy runs root, Scaler, Rotator, then the three shape models, so scaling
            // and rotating act on all three models at once.
            player.scaler = Obj("Scaler", root.transform).transform;
            player.rotator = Obj("Rotator", player.scaler).transform;
            player.ModelTriangle = Model("Triangle", player.rotator, out player.InlineTriangleRenderer, out player.TwinkleTriangleRenderer, out player.ColorChangerTriangleRenderer);
            player.ModelSquare = Model("Square", player.rotator, out player.InlineSquareRenderer, out player.TwinkleSquareRenderer, out player.ColorChangerSquareRenderer);
            player.ModelPentagon = Model("Pentagon", player.rotator, out player.InlinePentagonRenderer, out player.TwinklePentagonRenderer, out player.ColorChangerPentagonRenderer);
            player.markerRenderer = Renderer<MeshRenderer>("Marker", root.transform);
            // The marker renderer is built but starts hidden.
            player.markerRenderer.enabled = false;
            player.trail = Renderer<TrailRenderer>("Trail", root.transform);

            // The attack range is a trigger of radius 1.2 on its own child. BaseAttackCtrl is
            // added to that child, so it shares the object with its collider.
            player.attackRangeTrigger = Trigger("AttackRange", root.transform, 1.2f);
            player.attack = player.attackRangeTrigger.gameObject.AddComponent<BaseAttackCtrl>();
            // The mask covers blocks and the three player shape layers, but not Player or Item.
            player.attack.mask = Mask("Block", "PlayerTriangle", "PlayerSquare", "PlayerPentagon");

            // The skill sits on the body, where the network skill finds it; its trigger's messages reach it there.
            var empTrigger = Trigger("EMP", root.transform, 0.5f);
            // At zero scale the EMP trigger's 0.5 radius covers nothing until its scale is raised.
            empTrigger.transform.localScale = Vector3.zero;
            var emp = root.AddComponent<BaseSkillEMP>();
            emp.trigger = empTrigger;
            // The chained assignment gives the skill and the player one shared particle system.
            emp.empParticle = player.empParticle = Add<ParticleSystem>("EmpParticle", root.transform);
            player.skill = emp;

            player.boostParticle = Add<ParticleSystem>("BoostParticle", root.transform);
            player.firstRankerParticle = Add<ParticleSystem>("FirstRankerParticle", root.transform);
            player.stopParticle = Add<ParticleSystem>("StopParticle", root.transform);
            player.levelUpParticle = Add<ParticleSystem>("LevelUpParticle", root.transform);

            // The name, HP bar and pop-up texts over the shape.
            var canvas = Add<Canvas>("Canvas", root.transform).transform;
            player.textName = Add<Text>("TextName", canvas);
            player.sliderHP = Add<Slider>("SliderHP", canvas, false);
            // The HP bar starts full.
            player.sliderHP.value = 1f;
            // The Fill image sits under a "Fill Area" child of the slider.
            Add<Image>("Fill", Obj("Fill Area", player.sliderHP.transform).transform);
            player.interpolatorHP = player.sliderHP.gameObject.AddComponent<LerpValueInterpolator>();
            player.interpolatorHP.Slider = player.sliderHP;
            // HP changes on the bar are interpolated over 0.3.
            player.interpolatorHP.Duration = 0.3;
            player.textLevelUpAnimation = Add<Animation>("TextLevelUp", canvas, false);
            // Builds three pop-ups, TextHPChanged0 to TextHPChanged2, each an Animation with a
            // TextMeshProUGUI on the same object.
            player.arrTextHPChangedAnimation = Enumerable.Range(0, 3).Select(i =>
            {
                var popup = Add<Animation>("TextHPChanged" + i, canvas, false);
                popup.gameObject.AddComponent<TextMeshProUGUI>();
                return popup;
            }).ToArray();

            if (bot)
            {
                var ai = (BaseAIBot)player;
                // The bot watches the attack layers plus Item, so it also sees health packs and
                // experience points.
                ai.watchMask = Mask("Block", "PlayerTriangle", "PlayerSquare", "PlayerPentagon", "Item");
            }
            return root;
        }

        static GameObject MakeBlock(string shape, EShapeType type)
        {
            var root = Obj("Block" + shape);
            // Blocks go on layer 8, which both masks above include.
            root.layer = LayerMask.NameToLayer("Block");
            root.AddComponent<Rigidbody2D>().drag = 1f;
            var main = root.AddComponent<CircleCollider2D>();
            root.AddComponent<NetworkIdentity>();
            var block = root.AddComponent<BaseBlock>();
            root.AddComponent<NetworkBlock>();
            // The name must match BaseBlock's private field exactly. GetField returns null for an
            // unknown name, and SetValue on that null throws a NullReferenceException.
            Serialized<BaseBlock>(block, "shapeType", type);
            // Blocks start at 20 HP, against 100 for players and bots.
            block.defaultMaxHP = 20;
            block.mainCollider = main;
            block.scaler = Obj("Scaler", root.transform).transform;
            block.rotator = Obj("Rotator", block.scaler).transform;
            block.Model = Obj("Model", block.rotator);
            // The block's inline renderer is not stored, and its material is named plainly
            // "Inline".
            Renderer<MeshRenderer>("Inline", block.Model.transform);
            block.ColorChangerRenderer = Renderer<MeshRenderer>("ColorChanger", block.Model.transform, new Material { name = shape + "BlockColorChanger" });
            block.PunchScale = Add<PunchScale>("PunchScale", block.Model.transform);
            return root;
        }

        static GameObject MakeItem(string name, EItemType type, float value)
        {
            var root = Obj(name);
            root.layer = LayerMask.NameToLayer("Item");
            var body = root.AddComponent<Rigidbody2D>();
            // Items get a drag of 2, twice that of players and blocks, so they slow sooner.
            body.drag = 2f;
            root.AddComponent<CircleCollider2D>().radius = 0.3f;
            root.AddComponent<NetworkIdentity>();
            var item = root.AddComponent<BaseItem>();
            root.AddComponent<NetworkItem>();
            item.itemType = type;
            item.rigidbody = body;
            // The boxed float must suit BaseItem's value field; FieldInfo.SetValue throws an
            // ArgumentException if the types don't fit.
            Serialized<BaseItem>(item, "value", value);
            Renderer<MeshRenderer>("Model", root.transform);
            return root;
        }
    }
}
