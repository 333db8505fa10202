/*
 * Tests each feature through the plugin as the example host starts it, then the error paths.
 */
namespace DaldaNor.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using BepInEx;
    using DaldaNor.Example;
    using HarmonyLib;
    using Jotunn.Configs;
    using Jotunn.Managers;
    using TorneLia;
    using UnityEngine;
    using Xunit;

    public class MenuTests
    {
        /// <summary>
        /// Starts the plugin on fresh managers, then lets the game load its prefabs.
        /// </summary>
        private static StringWriter Run(bool minions = false, bool verbose = false, string location = null, Action before = null)
        {
            // Each manager singleton is replaced so registrations from an earlier test cannot add
            // to this run's counts or lookups.
            PrefabManager.Instance = new PrefabManager();
            ItemManager.Instance = new ItemManager();
            PieceManager.Instance = new PieceManager();
            LocalizationManager.Instance = new LocalizationManager();
            // Patches left by an earlier run are removed, so HasAnyPatches reflects only this
            // start; the missing-bundle test relies on it being false.
            new Harmony(MenuPlugin.Guid).UnpatchAll(MenuPlugin.Guid);
            // Each run gets its own temporary config folder, so the config file written next is
            // the only one the plugin reads.
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            // The bool is concatenated as "True" or "False", which becomes the VerboseLog setting
            // in the Debug section.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, MenuPlugin.Guid + ".cfg"), "[Debug]\nVerboseLog = " + verbose + "\n");
            var log = new StringWriter();
            // Console output is redirected into the returned writer, and the tests assert on that
            // text.
            Console.SetOut(log);
            // With no location given, the plugin assembly's own path is used, so the asset bundle
            // is looked up beside it.
            Program.Start(minions, location ?? typeof(MenuPlugin).Assembly.Location);
            // The hook runs after Start but before the ZNetScene exists, so a test can change
            // MenuData before the game loads its prefabs.
            before?.Invoke();
            new GameObject("_GameMain").AddComponent<ZNetScene>();
            return log;
        }

        /// <summary>
        /// Width along local x of the bounds of root and its children, measured in root's own
        /// space.
        /// </summary>
        private static float Span(GameObject root) => MenuVisuals.LocalBounds(root.transform, root.transform).size.x;

        [Fact]
        public void StartLogsCountsRegistersTextsAndBuildsOnVanillaPrefabs()
        {
            string log = Run().ToString();
            Assert.Contains("DaldaNor 0.2.1: 7 items, 5 recipes, 1 crops, 2 drop rules; Minions not installed.", log);
            Assert.Contains("Menu card donor Pickable_Carrot/carrot", log);
            Assert.Contains("DaldaNor registered 6 items, 1 placeable, 1 crops, 2 recipes, 2 station conversions.", log);
            Assert.True(Harmony.HasAnyPatches(MenuPlugin.Guid));
            MenuText.Register("Norwegian");
            var texts = LocalizationManager.Instance.GetLocalization();
            Assert.Equal("Onion soup", texts.GetTranslations("English")["item_OnionSoup"]);
            Assert.Equal("Onion", texts.GetTranslations("Norwegian")["crop_Onion"]);
        }

        [Fact]
        public void MissingBundleLogsOneErrorAndRegistersNothing()
        {
            // The folder is new and empty, so no bundle sits beside the given dll, and the log
            // must hold exactly one non-empty line.
            string log = Run(location: Path.Combine(Directory.CreateTempSubdirectory().FullName, "DaldaNor.dll")).ToString();
            Assert.Contains("DaldaNor: asset bundle not found at", Assert.Single(log.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
            Assert.Empty(ItemManager.Instance.Items);
            Assert.False(Harmony.HasAnyPatches(MenuPlugin.Guid));
        }

        [Fact]
        public void BuildFailureEndsTheBuild()
        {
            // An item based on a prefab that does not exist is put first. Its lookup fails with a
            // NullReferenceException that ends the whole build, so nothing reaches the
            // "registered" message.
            string log = Run(before: () => MenuData.Items.Insert(0, new ItemRow { Id = "Lost", Base = "NoSuchPrefab" })).ToString();
            Assert.Contains("DaldaNor build failed: System.NullReferenceException", log);
            Assert.DoesNotContain("registered", log);
        }

        [Fact]
        public void MinionsFlagPassesOnlyWithMinionsAndOtherFlagsNever()
        {
            Assert.Contains("registered 7 items, 1 placeable, 1 crops, 3 recipes", Run(minions: true).ToString());
            // Only the minions flag can pass, and only with Minions installed; any other name is
            // false.
            Assert.False(MenuKit.FlagOk("winter"));
        }

        [Fact]
        public void VerboseLogFromTheConfigFileLogsEachRegistration()
        {
            string log = Run(verbose: true).ToString();
            Assert.Contains("Menu item OnionSoup", log);
            // A second run writes VerboseLog = False into a fresh folder, so no per-item lines
            // appear.
            Assert.DoesNotContain("Menu item", Run().ToString());
        }

        [Fact]
        public void ItemIsClonedWithItsFoodValuesAndOwnFittedVisual()
        {
            Run();
            GameObject soup = ItemManager.Instance.GetItem("OnionSoup").ItemPrefab;
            ItemDrop.ItemData.SharedData shared = soup.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(("$item_OnionSoup", 30f, 25f, 1500f), (shared.m_name, shared.m_food, shared.m_foodStamina, shared.m_foodBurnTime));
            // Compared to three decimal places.
            Assert.Equal(0.5f, Span(soup), 3);
        }

        [Fact]
        public void PlaceableDishIsAHammerPieceSizedToItsTable()
        {
            Run();
            var piece = PieceManager.Instance.GetPiece("piece_OnionSoup");
            Assert.Equal("Hammer", piece.PieceTable);
            Assert.Equal(0.35f, Span(piece.PiecePrefab), 3);
        }

        [Fact]
        public void CropSaplingGrowsIntoPickableOfItsItemWithSoftCardNormals()
        {
            Run();
            var sapling = PieceManager.Instance.GetPiece("sapling_Onion");
            GameObject grown = sapling.PiecePrefab.GetComponent<Plant>().m_grownPrefabs[0];
            Assert.Equal("Cultivator", sapling.PieceTable);
            Assert.Same(ItemManager.Instance.GetItem("Onion").ItemPrefab, grown.GetComponent<Pickable>().m_itemPrefab);
            // Inactive children are included, so the Leaves mesh is found even if the grown prefab
            // hides it.
            Mesh leaves = grown.GetComponentsInChildren<MeshFilter>(true).First(f => f.gameObject.name == "Leaves").sharedMesh;
            // Sub-mesh 0 must point straight up everywhere (normal y above 0.9), while sub-mesh 1
            // must hold at least one near-horizontal normal.
            Assert.All(leaves.GetTriangles(0), i => Assert.True(leaves.normals[i].y > 0.9f));
            Assert.Contains(leaves.GetTriangles(1), i => leaves.normals[i].y < 0.1f);
        }

        [Fact]
        public void StationRowsBecomeConversionsAndOtherRowsRecipes()
        {
            Run();
            RecipeConfig soup = ItemManager.Instance.Recipes.Single(r => r.Recipe.Item == "OnionSoup").Recipe;
            Assert.Equal(("piece_cauldron", 2), (soup.CraftingStation, soup.Requirements[0].Amount));
            var conversions = ItemManager.Instance.ItemConversions.Select(c => c.Config).ToList();
            Assert.IsType<CookingConversionConfig>(conversions.Single(c => c.FromItem == "Sausage" && c.ToItem == "GrilledSausage"));
            Assert.IsType<FermenterConversionConfig>(conversions.Single(c => c.FromItem == "Onion" && c.ToItem == "PickledOnion"));
        }

        [Fact]
        public void RecolouredTextureTintsTheBaseAndKeepsItsNormalMap()
        {
            Run();
            // The part after "~" is a hex colour. Every pixel of the Stew texture comes out pure
            // red, and the material still takes its normal map from Stew_normal.
            Assert.All(MenuRecolour.Make("Stew~FF0000").GetPixels(), p => Assert.Equal(new Color(1f, 0f, 0f), p));
            Assert.Equal("Stew_normal", MenuVisuals.Mat("Stew~FF0000", Color.white).GetTexture("_BumpMap").name);
        }

        [Fact]
        public void MissingArtIsWarnedOnceAndSkipped()
        {
            StringWriter log = Run();
            var host = new GameObject("host").transform;
            // Parts are separated by ";" and fields by "|". Here the model Gone is missing and so
            // is the texture Lost for Sausage.
            GameObject vis = MenuVisuals.Build(host, "Gone|x|0|0|0|1|0;Sausage|Lost|0|0|0|1|0", "v", Color.white);
            MenuVisuals.Build(host, "Sausage|Lost|0|0|0|1|0", "v", Color.white);
            Assert.Null(MenuRecolour.Make("Absent~FF0000"));
            Assert.Single(vis.GetComponentsInChildren<MeshFilter>(true));
            Assert.Equal(3, Regex.Matches(log.ToString(), "missing model Gone|missing texture (Lost|Absent)").Count);
        }

        [Fact]
        public void DropRulesRollForTheirCreatureWithTheirChanceAndFlag()
        {
            StringWriter log = Run(verbose: true);
            // All rules target Boar. A chance of 1 always drops, a chance of 0 never does, and the
            // minions flag fails without Minions, so only Onion should drop.
            MenuData.Drops = new[] { ("Onion", 1f, ""), ("Sausage", 0f, ""), ("CookedMeat", 1f, "minions") }
                .Select(d => new DropRow { Creature = "Boar", Item = d.Item1, Chance = d.Item2, Flag = d.Item3, Min = 2, Max = 3 }).ToList();
            // Twenty rolls check that chances 1 and 0 hold on every roll, not just once.
            for (int i = 0; i < 20; i++)
            {
                var boar = PrefabManager.Instance.GetPrefab("Boar").GetComponent<CharacterDrop>().GenerateDropList();
                // RawMeat is the boar's own drop and comes before the added Onion.
                Assert.Equal("RawMeat Onion", string.Join(" ", boar.Select(d => d.Key.name)));
                Assert.InRange(boar[1].Value, 2, 3);
                // Neck gets no rule, so it keeps its single drop.
                Assert.Single(PrefabManager.Instance.GetPrefab("Neck").GetComponent<CharacterDrop>().GenerateDropList());
            }
            // With verbose logging on, a failed roll is logged as a miss.
            Assert.Contains("Menu drop Boar Sausage: miss", log.ToString());
        }
    }
}
