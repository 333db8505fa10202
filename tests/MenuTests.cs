/*
 * Tests each job through the plugin as the example host starts it, then the error paths. One
 * class, so the tests run one at a time over the plugin's static state.
 */
namespace DaldaNor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using BepInEx;
    using DaldaNor.Example;
    using HarmonyLib;
    using Jotunn.Configs;
    using Jotunn.Entities;
    using Jotunn.Managers;
    using TorneLia;
    using UnityEngine;
    using Xunit;

    public class MenuTests
    {
        /// <summary>
        /// Starts the plugin on fresh managers with its config file, runs before, then lets the
        /// game load its prefabs. Returns the writer that collects every log line.
        /// </summary>
        private static StringWriter Run(bool minions = false, bool verbose = false, string location = null, Action before = null)
        {
            PrefabManager.Instance = new PrefabManager();
            ItemManager.Instance = new ItemManager();
            PieceManager.Instance = new PieceManager();
            LocalizationManager.Instance = new LocalizationManager();
            new Harmony(MenuPlugin.Guid).UnpatchAll(MenuPlugin.Guid);
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(Paths.ConfigPath, MenuPlugin.Guid + ".cfg"), "[Debug]\nVerboseLog = " + verbose + "\n");
            var log = new StringWriter();
            Console.SetOut(log);
            Program.Start(minions, location ?? typeof(MenuPlugin).Assembly.Location);
            before?.Invoke();
            new GameObject("_GameMain").AddComponent<ZNetScene>();
            return log;
        }

        private static float Span(GameObject root)
        {
            Vector3 size = MenuVisuals.LocalBounds(root.transform, root.transform).size;
            return Math.Max(size.x, Math.Max(size.y, size.z));
        }

        private static List<KeyValuePair<GameObject, int>> Drops(string creature) =>
            UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab(creature)).GetComponent<CharacterDrop>().GenerateDropList();

        [Fact]
        public void StartLogsCountsRegistersTextsAndBuildsOnVanillaPrefabs()
        {
            string log = Run().ToString();
            Assert.Contains("DaldaNor 0.2.1: 7 items, 5 recipes, 1 crops, 2 drop rules; Minions not installed.", log);
            Assert.Contains("Menu card donor Pickable_Carrot/carrot", log);
            Assert.Contains("DaldaNor registered 6 items, 1 placeable, 1 crops, 2 recipes, 2 station conversions.", log);
            Assert.True(Harmony.HasAnyPatches(MenuPlugin.Guid));
            Assert.Equal("Onion soup", LocalizationManager.Instance.GetLocalization().GetTranslations("English")["item_OnionSoup"]);
        }

        [Fact]
        public void MissingBundleLogsOneErrorAndRegistersNothing()
        {
            string log = Run(location: Path.Combine(Directory.CreateTempSubdirectory().FullName, "DaldaNor.dll")).ToString();
            Assert.Contains("[Error  :  DaldaNor] DaldaNor: asset bundle not found at", Assert.Single(log.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
            Assert.Empty(ItemManager.Instance.Items);
            Assert.Empty(LocalizationManager.Instance.GetLocalization().GetTranslations("English"));
            Assert.False(Harmony.HasAnyPatches(MenuPlugin.Guid));
        }

        [Fact]
        public void BuildFailureEndsTheBuild()
        {
            string log = Run(before: () => MenuData.Items.Insert(0, new ItemRow { Id = "Lost", Base = "NoSuchPrefab" })).ToString();
            Assert.Contains("DaldaNor build failed: System.NullReferenceException", log);
            Assert.DoesNotContain("registered", log);
            Assert.Empty(ItemManager.Instance.Items);
        }

        [Fact]
        public void MinionsFlagPassesOnlyWithMinionsAndOtherFlagsNever()
        {
            Assert.Contains("registered 7 items, 1 placeable, 1 crops, 3 recipes", Run(minions: true).ToString());
            Assert.NotNull(ItemManager.Instance.GetItem("MinionRation"));
            Assert.False(MenuKit.FlagOk("winter"));
            Run();
            Assert.Null(ItemManager.Instance.GetItem("MinionRation"));
            Assert.False(MenuKit.FlagOk("minions"));
        }

        [Fact]
        public void VerboseLogFromTheConfigFileLogsEachRegistration()
        {
            string log = Run(verbose: true).ToString();
            Assert.Contains("Menu item OnionSoup", log);
            Assert.Contains("Menu size OnionSoup (table): x0.35", log);
            Assert.Contains("Menu recipe OnionSoup at piece_cauldron", log);
            Assert.DoesNotContain("Menu item", Run().ToString());
        }

        [Fact]
        public void ItemIsClonedWithItsFoodValuesAndOwnFittedVisual()
        {
            Run();
            GameObject soup = ItemManager.Instance.GetItem("OnionSoup").ItemPrefab;
            ItemDrop.ItemData.SharedData shared = soup.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(("$item_OnionSoup", 30f, 25f, 1500f), (shared.m_name, shared.m_food, shared.m_foodStamina, shared.m_foodBurnTime));
            Assert.Equal(0.5f, Span(soup), 3);
            Assert.All(soup.GetComponentsInChildren<MeshRenderer>(true), r => Assert.StartsWith("Menu_", r.sharedMaterials[0].name));
        }

        [Fact]
        public void PlaceableDishIsAHammerPieceSizedToItsTable()
        {
            Run();
            CustomPiece piece = PieceManager.Instance.GetPiece("piece_OnionSoup");
            Assert.Equal("Hammer", piece.PieceTable);
            Assert.Equal(0.35f, Span(piece.PiecePrefab), 3);
        }

        [Fact]
        public void CropSaplingGrowsIntoPickableOfItsItemWithSoftCardNormals()
        {
            Run();
            CustomPiece sapling = PieceManager.Instance.GetPiece("sapling_Onion");
            GameObject grown = sapling.PiecePrefab.GetComponent<Plant>().m_grownPrefabs[0];
            Assert.Equal("Cultivator", sapling.PieceTable);
            Assert.Same(PrefabManager.Instance.GetPrefab("Pickable_Onion"), grown);
            Assert.Same(ItemManager.Instance.GetItem("Onion").ItemPrefab, grown.GetComponent<Pickable>().m_itemPrefab);

            MeshFilter leaves = grown.GetComponentsInChildren<MeshFilter>(true).First(f => f.gameObject.name == "Leaves");
            Assert.EndsWith("|crop", leaves.GetComponent<MeshRenderer>().sharedMaterials[1].name);
            Vector3[] soft = leaves.sharedMesh.normals;
            Vector3[] own = MenuKit.Bundle.LoadAsset<GameObject>("Leaf").GetComponentsInChildren<MeshFilter>(true)[0].sharedMesh.normals;
            Assert.All(leaves.sharedMesh.GetTriangles(0), i => Assert.True(soft[i].y > 0.9f));
            Assert.All(leaves.sharedMesh.GetTriangles(1), i => Assert.Equal(own[i], soft[i]));
        }

        [Fact]
        public void StationRowsBecomeConversionsAndOtherRowsRecipes()
        {
            Run();
            RecipeConfig soup = ItemManager.Instance.Recipes.Single(r => r.Recipe.Item == "OnionSoup").Recipe;
            Assert.Equal(("piece_cauldron", 2), (soup.CraftingStation, soup.Requirements.Single(q => q.Item == "Onion").Amount));
            List<ConversionConfig> conversions = ItemManager.Instance.ItemConversions.Select(c => c.Config).ToList();
            Assert.IsType<CookingConversionConfig>(conversions.Single(c => c.FromItem == "Sausage" && c.ToItem == "GrilledSausage"));
            Assert.IsType<FermenterConversionConfig>(conversions.Single(c => c.FromItem == "Onion" && c.ToItem == "PickledOnion"));
        }

        [Fact]
        public void RecolouredTextureTintsTheBaseAndKeepsItsNormalMap()
        {
            Run();
            Texture2D red = MenuRecolour.Make("Stew~FF0000");
            Assert.Equal("Stew~FF0000", red.name);
            Assert.All(red.GetPixels(), p => Assert.Equal(new Color(1f, 0f, 0f), p));
            Assert.Equal("Stew_normal", MenuVisuals.Mat("Stew~FF0000", Color.white).GetTexture("_BumpMap").name);
        }

        [Fact]
        public void MissingArtIsWarnedOnceAndSkipped()
        {
            StringWriter log = Run();
            var host = new GameObject("host");
            GameObject vis = MenuVisuals.Build(host.transform, "Gone|x|0|0|0|1|0;Sausage|Lost|0|0|0|1|0", "v", Color.white);
            MenuVisuals.Build(host.transform, "Sausage|Lost|0|0|0|1|0", "v", Color.white);
            Assert.Null(MenuRecolour.Make("Absent~FF0000"));
            Assert.Equal("Sausage", Assert.Single(vis.GetComponentsInChildren<MeshFilter>(true)).sharedMesh.name);
            Assert.Single(Regex.Matches(log.ToString(), "missing model Gone"));
            Assert.Single(Regex.Matches(log.ToString(), "missing texture Lost"));
            Assert.Contains("missing texture Absent", log.ToString());
        }

        [Fact]
        public void DropRulesRollForTheirCreatureWithTheirChanceAndFlag()
        {
            foreach (bool minions in new[] { false, true })
            {
                StringWriter log = Run(minions, verbose: true);
                MenuData.Drops = new List<DropRow>
                {
                    new DropRow { Creature = "Boar", Item = "Onion", Chance = 1f, Min = 2, Max = 3, Flag = "" },
                    new DropRow { Creature = "Boar", Item = "Sausage", Chance = 0f, Min = 1, Max = 1, Flag = "" },
                    new DropRow { Creature = "Boar", Item = "CookedMeat", Chance = 1f, Min = 1, Max = 1, Flag = "minions" },
                };
                for (int i = 0; i < 20; i++)
                {
                    List<KeyValuePair<GameObject, int>> boar = Drops("Boar");
                    Assert.InRange(boar.Single(d => d.Key.name == "Onion").Value, 2, 3);
                    Assert.DoesNotContain(boar, d => d.Key.name == "Sausage");
                    Assert.Equal(minions, boar.Any(d => d.Key.name == "CookedMeat"));
                    Assert.All(Drops("Neck"), d => Assert.Equal("RawMeat", d.Key.name));
                }
                Assert.Contains("Menu drop Boar Sausage: miss", log.ToString());
            }
        }
    }
}
