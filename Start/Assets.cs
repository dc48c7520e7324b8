/*
 * Registers objects built in code under the names the game scripts load them by. Register runs the
 * builders in turn: DataInfo with its numbers, particle prefabs and materials; the Colors table
 * built with Rgb; the region icons and bot names; an English locale filled from JSON by
 * reflection; and the raw gde_data text. It then fills ClipMap. Files are read from a Resources
 * folder beside the application's base directory, so a missing file makes Register fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FIX.Zendano;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The assets the scripts load by name from Resources, and the ones the scenes hand them. Art
    /// and sound are blank named placeholders; text and tables come from the files in Resources/.
    /// </summary>
    static class Assets
    {
        /// <summary>
        /// Resolves against AppContext.BaseDirectory rather than the working directory, so
        /// i18n/en.json becomes Resources/i18n/en.json under the base directory.
        /// </summary>
        static string ResourceFile(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);

        /// <summary>
        /// Creates an empty object whose only content is its name.
        /// </summary>
        static T Named<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };

        /// <summary>
        /// Splits a 0xRRGGBB integer into three channels from 0 to 1. For example, Rgb(0x808080,
        /// 0.5f) takes 128 from each byte and gives about (0.502, 0.502, 0.502, 0.5). Any bits
        /// above the low 24 are masked off.
        /// </summary>
        static Color Rgb(int rgb, float a = 1f) => new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, a);

        public static AudioClipMap ClipMap { get; private set; }

        /// <summary>
        /// This has to run before anything loads these names. The English locale is loaded before
        /// the i18n config that refers to it, and ClipMap is set last.
        /// </summary>
        public static void Register()
        {
            Application.productName = "Zendano";
            Resources.Register("DataInfo", MakeDataInfo());
            Resources.Register("Colors", MakeColors());
            Resources.Register("AmazonRegionIcons", new AmazonRegionIconMap {
                name = "AmazonRegionIcons",
                RepublicOfKorea = Named<Sprite>("RepublicOfKorea"),
                USA = Named<Sprite>("USA"),
                Europe = Named<Sprite>("Europe"),
            });
            var english = LoadLocale("i18n/en.json");
            // The one locale serves both as the fallback and as the whole locale list.
            Resources.Register("i18n/config", new I18NConfig {
                name = "config", OverrideCode = "", FallbackLocale = english, LocaleList = new[] { english },
            });
            Resources.Register("BotNames", new BotNames {
                name = "BotNames",
                Names = new[] { "Ace", "Blip", "Cobalt", "Dash", "Echo", "Flint", "Gizmo", "Hex", "Ion", "Jolt", "Kite", "Lumen" },
            });
            // The GDE data is handed over as raw JSON text inside a TextAsset.
            Resources.Register("gde_data", new TextAsset(File.ReadAllText(ResourceFile("gde_data.json"))) { name = "gde_data" });
            ClipMap = MakeClipMap();
        }

        /// <summary>
        /// Every JSON key must name a public field of I18NLocale; a key with no such field makes
        /// GetField return null, and the SetValue call then throws. Fields absent from the file
        /// keep their defaults. The locale is named after its file, so i18n/en.json gives en.
        /// </summary>
        static I18NLocale LoadLocale(string path)
        {
            var locale = new I18NLocale { name = Path.GetFileNameWithoutExtension(path) };
            var strings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ResourceFile(path)));
            foreach (var kv in strings) typeof(I18NLocale).GetField(kv.Key).SetValue(locale, kv.Value);
            return locale;
        }

        static DataInfo MakeDataInfo()
        {
            // Builds eleven materials per shape, numbered 0 to 10, for example TriangleInline0 to
            // TriangleInline10.
            Material[] Inline(string shape) => Enumerable.Range(0, 11).Select(i => Named<Material>(shape + "Inline" + i)).ToArray();
            return new DataInfo {
                name = "DataInfo",
                maxLevel = 50,
                arrHitExpPoint = new[] { 1, 2, 3, 5 },
                arrDieExpPoint = new[] { 10, 20, 40, 60 },
                appearParticle = Particle("AppearParticle"),
                takeDamageParticle = Particle("TakeDamageParticle"),
                eatParticle = Particle("EatParticle"),
                drawParticle = Particle("DrawParticle"),
                dieParticle = Particle("DieParticle"),
                empDeadParticle = Particle("EmpDeadParticle"),
                arrTriangleInlineMaterial = Inline("Triangle"),
                arrSquareInlineMaterial = Inline("Square"),
                arrPentagonInlineMaterial = Inline("Pentagon"),
                halfFieldScale = new Vector2(105, 105),
            };
        }

        /// <summary>
        /// The builder passed to Player.Prefab creates an object carrying a ParticleSystem and a
        /// SelfDespawn.
        /// </summary>
        static Transform Particle(string name) => Player.Prefab(() =>
        {
            var go = Build.Obj(name);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<SelfDespawn>();
            return go.transform;
        });

        static Colors MakeColors() => new Colors {
            name = "Colors",
            dummyColor = Rgb(0x808080), whiteColor = Color.white,
            UIEnableColor = Color.white, UIDisableColor = Rgb(0x808080, 0.5f),
            UIRankNormal = Color.white, UIRankPlayer = Rgb(0xFFD54F), UITextLocalPlayer = Rgb(0x4FC3F7),
            UISummaryPlayerRow = Color.white, UISummaryLocalPlayerRow = Rgb(0x4FC3F7),
            UISummaryKillerPlayerName = Rgb(0xE57373), UISummaryKillerMagic = Rgb(0xBA68C8),
            attackColor = Rgb(0xE53935), healthColor = Rgb(0x43A047), speedColor = Rgb(0x1E88E5), noneColor = Rgb(0x9E9E9E),
            normalPunchScaleColor = Color.white, eatPunchScaleColor = Rgb(0x66BB6A), enemyPunchScaleColor = Rgb(0xEF5350),
            playerNormalColor = Color.white, playerEatColor = Rgb(0x66BB6A), playerEnemyColor = Rgb(0xEF5350),
            usingBoostColor = Rgb(0xFFCA28), hpUpColor = Rgb(0x66BB6A), hpDownColor = Rgb(0xEF5350),
            stopColor = Rgb(0x90CAF9), playerDangerColor = Rgb(0xFF1744, 0.5f), playerHPSliderColor = Rgb(0x66BB6A),
        };

        /// <summary>
        /// Every public AudioClip field gets a clip named after that field. BGM_GameScene is an
        /// array rather than an AudioClip, so the filter skips it and it is filled by hand with two
        /// clips.
        /// </summary>
        static AudioClipMap MakeClipMap()
        {
            var map = new AudioClipMap { name = "AudioClipMap" };
            foreach (var f in typeof(AudioClipMap).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
                f.SetValue(map, Named<AudioClip>(f.Name));
            map.BGM_GameScene = new[] { Named<AudioClip>("BGM_GameScene0"), Named<AudioClip>("BGM_GameScene1") };
            return map;
        }
    }
}
