/*
 * Builds the mod's item visuals. Init picks two donor materials from vanilla prefabs, and Mat
 * clones one of them per texture, tint and kind, strips the donor's own maps, and applies the
 * mod's texture and an optional normal map. Build instantiates bundle models from a spec string
 * and gives each submesh one of those materials. Textures, materials, normal maps and softened
 * meshes are cached in static dictionaries, so a repeated key returns the same object. Init must
 * run before Mat, because Mat clones from the donor fields. FitTo and LocalBounds size a finished
 * display, and StripVisuals removes render components while keeping the transforms.
 */
namespace TorneLia
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Procedural visuals shared by menu items, stews and food garnish:
    /// materials cloned from vanilla donors, with textures and models taken
    /// from the mod's asset bundle. Built pieces take their parent's layer.
    /// </summary>
    internal static class MenuVisuals
    {
        /// <summary>
        /// Keyed by texture name, tint hex and a kind suffix, as built in Mat.
        /// </summary>
        private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();
        /// <summary>
        /// Null results are stored as well, so a missing texture is warned about only once per
        /// name.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> Texs = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keyed by source mesh. An unreadable source is stored mapped to itself.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh> SoftMeshes = new Dictionary<Mesh, Mesh>();
        private static Material _solidDonor;
        private static Material _cardDonor;
        /// <summary>
        /// Stays "none" until Init runs, then holds "prefab/material" for the vegetation donor or
        /// "fallback"; it is only used in log lines here.
        /// </summary>
        internal static string CardDonorName = "none";

        /// <summary>
        /// Searches renderers, including inactive ones, in order and each renderer's slots in
        /// order. Returns the first material whose shader name contains shaderHint (any shader when
        /// it is null) and, when cutout is set, that has a _Cutoff property. Returns null if the
        /// prefab is missing or nothing matches.
        /// </summary>
        private static Material FirstMat(string prefab, string shaderHint, bool cutout = false)
        {
            GameObject p = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefab);
            if (p == null) return null;
            foreach (Renderer r in p.GetComponentsInChildren<Renderer>(true))
                foreach (Material m in r.sharedMaterials)
                    if (m != null && m.shader != null
                        && (shaderHint == null || m.shader.name.Contains(shaderHint))
                        && (!cutout || m.HasProperty("_Cutoff")))
                        return m;
            return null;
        }
        /// <summary>
        /// Texture slots cleared on every clone so no vanilla map shows through.
        /// </summary>
        private static readonly string[] VanillaMaps = { "_BumpMap", "_MetallicGlossMap",
            "_EmissionMap", "_OcclusionMap", "_DetailAlbedoMap", "_DetailNormalMap",
            "_SpecGlossMap", "_ParallaxMap" };
        /// <summary>
        /// Keywords disabled on every clone so shader variants for the cleared maps are not
        /// selected.
        /// </summary>
        private static readonly string[] MapKeywords = { "_NORMALMAP", "_METALLICGLOSSMAP",
            "_EMISSION", "_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A", "_SPECGLOSSMAP",
            "_DETAIL_MULX2", "_PARALLAXMAP" };

        /// <summary>
        /// Returns early once a solid donor exists, so it effectively runs once; if no solid donor
        /// was found, a later call repeats every lookup.
        /// </summary>
        public static void Init()
        {
            // One donor per shader: solid pieces take a food or weapon
            // material, cutout cards a vegetation material with a cutoff.
            if (_solidDonor != null) return;
            // Candidates are tried in order, and the first whose shader name lacks "Vegetation"
            // wins.
            _solidDonor = new[] { "CookedMeat", "RawMeat", "SwordIron", "Club" }
                .Select(n => FirstMat(n, null)).FirstOrDefault(m => m != null
                    && !m.shader.name.Contains("Vegetation"));
            foreach (string n in new[] { "Pickable_Dandelion", "Pickable_Carrot",
                         "sapling_carrot", "Pickable_Thistle" })
            {
                // Only a vegetation-shader material with a _Cutoff property qualifies; the loop
                // stops at the first hit.
                _cardDonor = FirstMat(n, "Vegetation", true);
                if (_cardDonor != null) { CardDonorName = n + "/" + _cardDonor.name; break; }
            }
            if (_cardDonor == null)
            {
                // Fallback is any material on sapling_carrot, else the solid donor, so card
                // materials may lack cutout properties.
                _cardDonor = FirstMat("sapling_carrot", null) ?? _solidDonor;
                CardDonorName = "fallback";
            }

            if (_cardDonor != null)
            {
                var sb = new System.Text.StringBuilder();
                // Logs the donor's value for each card-related float, or "-" when the shader lacks
                // it.
                foreach (string p in new[] { "_Cull", "_TwoSidedNormals", "_Cutoff",
                             "_SwayDistance", "_SwaySpeed", "_Glossiness", "_Metallic" })
                    sb.Append(p + "=" + (_cardDonor.HasProperty(p) ? _cardDonor.GetFloat(p).ToString("0.##") : "-") + " ");
                MenuKit.Log.LogInfo(MenuKit.ModName + " card donor " + CardDonorName + " props: "
                    + sb.ToString());
            }
            MenuKit.Log.LogInfo(MenuKit.ModName + " materials: solid shader "
                + (_solidDonor ? _solidDonor.shader.name : "none")
                + ", plant shader " + (_cardDonor ? _cardDonor.shader.name : "none"));
        }

        /// <summary>
        /// Counts materials that received a normal map; it rises only when a material is created,
        /// not on cache hits.
        /// </summary>
        internal static int NormalsBound;

        public static Texture2D Tex(string name)
        {
            Texture2D t;
            if (!Texs.TryGetValue(name, out t))
            {
                // Names containing "~" are generated by MenuRecolour.Make rather than loaded, and
                // are cached on the same terms.
                if (name.Contains("~")) { t = MenuRecolour.Make(name); Texs[name] = t; return t; }
                t = MenuKit.Bundle.LoadAsset<Texture2D>(name);
                if (t == null) MenuKit.Log.LogWarning(MenuKit.ModName + ": missing texture " + name);
                Texs[name] = t;
            }
            return t;
        }

        /// <summary>
        /// True for textures drawn as alpha-cutout cards.
        /// </summary>
        internal static bool IsCardTex(string tex)
        {
            // Matches a name that starts with "CP_" or contains "HearthLea" anywhere.
            return tex.Contains("HearthLea") || tex.StartsWith("CP_");
        }

        /// <summary>
        /// Cache keyed by "&lt;base&gt;_normal". Null entries stop a missing map from being looked
        /// up again.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> Normals = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Returns a shared cached material, so callers must not modify it. For a tint of pure red,
        /// texture "t" gives key "t|FF0000". A card texture appends "|veg", and plant on a non-card
        /// appends "|crop"; veg wins when both apply. Alpha is left out of the key, so tints that
        /// differ only in alpha share one material.
        /// </summary>
        public static Material Mat(string tex, Color tint, bool plant = false)
        {
            bool cutout = IsCardTex(tex);
            string key = tex + "|" + ColorUtility.ToHtmlStringRGB(tint)
                + (cutout ? "|veg" : plant ? "|crop" : "");
            Material m;
            if (Mats.TryGetValue(key, out m)) return m;
            // Card textures clone the vegetation donor and all others the solid donor.
            m = new Material(cutout ? _cardDonor : _solidDonor);
            m.name = MenuKit.ModName + "_" + key;
            Texture2D t = Tex(tex);
            if (t != null)
            {
                m.mainTexture = t;
                // mainTexture follows the shader's designated main texture, which need not be
                // _MainTex, so both are set.
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", t);
            }
            if (m.HasProperty("_Color")) m.SetColor("_Color", tint);

            // Strip the donor's vanilla maps so only our art shows.
            foreach (string map in VanillaMaps)
                if (m.HasProperty(map)) m.SetTexture(map, null);
            foreach (string kw in MapKeywords) m.DisableKeyword(kw);
            // Emission is zeroed to match the dropped emission map and keyword.
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);

            if (!cutout && m.HasProperty("_BumpMap"))
            {
                // The base name before any "~" is used, so "b~x" looks up "b_normal" and
                // recoloured variants share the base normal map. Only non-card materials whose
                // shader has _BumpMap get one.
                string nname = tex.Split('~')[0] + "_normal";
                Texture2D n;
                if (!Normals.TryGetValue(nname, out n))
                    Normals[nname] = n = MenuKit.Bundle != null ? MenuKit.Bundle.LoadAsset<Texture2D>(nname) : null;
                if (n != null)
                {
                    NormalsBound++;
                    m.SetTexture("_BumpMap", n);
                    if (m.HasProperty("_BumpScale")) m.SetFloat("_BumpScale", 1f);
                    m.EnableKeyword("_NORMALMAP");
                }
            }
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            // Gloss is 0 for cards, 0.08 for crop plants and 0.15 for other solids.
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", cutout ? 0f : plant ? 0.08f : 0.15f);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0f);
            if (cutout)
            {
                // Culling off so both faces render, with two-sided normals off.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                if (m.HasProperty("_CullMode")) m.SetFloat("_CullMode", (float)UnityEngine.Rendering.CullMode.Off);
                if (m.HasProperty("_TwoSidedNormals")) m.SetFloat("_TwoSidedNormals", 0f);
                m.DisableKeyword("_TWOSIDEDNORMALS_ON");
                // Hard alpha cutout.
                if (m.HasProperty("_Cutoff")) m.SetFloat("_Cutoff", 0.45f);
                // Covers shaders that name the threshold _AlphaCutoff, using the same 0.45.
                if (m.HasProperty("_AlphaCutoff")) m.SetFloat("_AlphaCutoff", 0.45f);
                m.EnableKeyword("_ALPHATEST_ON");
                // Lets global illumination treat both faces of the card.
                m.doubleSidedGI = true;
            }
            // Stored only after full setup, so cache hits return finished materials.
            Mats[key] = m;
            return m;
        }

        /// <summary>
        /// Points the normals of a mesh's card vertices mostly up, tilted
        /// slightly outward from the mesh centre, while the vertices keep
        /// their position. Returns the original when it cannot be read.
        /// </summary>
        private static Mesh SoftNormals(Mesh src, bool[] cardSub)
        {
            if (src == null) return null;
            Mesh soft;
            // The cache ignores cardSub, so a later call for the same mesh with a different mask
            // returns the first result.
            if (SoftMeshes.TryGetValue(src, out soft)) return soft;
            Mesh m = src;
            // Vertex data of an unreadable mesh can't be read on the CPU, so the source itself is
            // used unchanged.
            if (src.isReadable)
            {
                m = Object.Instantiate(src);
                m.name = src.name + "_soft";
                var verts = m.vertices;
                var norms = m.normals;
                // Missing or mismatched normals are replaced by zero vectors, and unmasked
                // vertices then keep those zeros.
                if (norms == null || norms.Length != verts.Length) norms = new Vector3[verts.Length];
                var centre = m.bounds.center;
                var mask = new bool[verts.Length];
                // Marks every vertex used by a card submesh's triangles. Submeshes beyond
                // cardSub's length count as non-card.
                for (int s = 0; s < m.subMeshCount && s < cardSub.Length; s++)
                    if (cardSub[s])
                        foreach (int i in m.GetTriangles(s)) mask[i] = true;
                for (int i = 0; i < verts.Length; i++)
                {
                    if (!mask[i]) continue;
                    // Only the horizontal offset from the centre matters.
                    Vector3 d = verts[i] - centre; d.y = 0f;
                    // A vertex one unit along +x gives (0.25, 0.8, 0), normalised to about (0.30,
                    // 0.95, 0), roughly 17° from vertical. A vertex on the centre's vertical axis
                    // points straight up.
                    norms[i] = (Vector3.up * 0.8f + (d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.zero) * 0.25f).normalized;
                }
                m.normals = norms;
            }
            SoftMeshes[src] = m;
            return m;
        }

        /// <summary>
        /// spec holds ';'-separated pieces, each with seven '|' fields: model, slot-0 texture
        /// override, x, y, z, scale (one number or "x/y/z"), and yaw in degrees.
        /// "m|t|0|0.1|0|1.5|90" places model m at (0, 0.1, 0), scaled 1.5 on every axis and turned
        /// 90° about Y. A piece with fewer fields throws. An empty spec returns an empty container.
        /// </summary>
        public static GameObject Build(Transform parent, string spec, string name, Color tint, bool plant = false)
        {
            var go = new GameObject(name);
            // The parent's layer is set here and copied to every instantiated child below.
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            if (string.IsNullOrEmpty(spec)) return go;
            foreach (string piece in spec.Split(';'))
            {
                string[] f = piece.Split('|');
                string modelName = f[0], tex0 = f[1];
                GameObject model = MenuKit.Bundle.LoadAsset<GameObject>(modelName);
                // A missing model skips only that piece.
                if (model == null) { MenuKit.Log.LogWarning(MenuKit.ModName + ": missing model " + modelName); continue; }
                var inst = Object.Instantiate(model, go.transform, false);
                inst.name = modelName;
                inst.transform.localPosition = new Vector3(F(f[2]), F(f[3]), F(f[4]));
                string[] sc = f[5].Split('/');
                inst.transform.localScale = sc.Length == 3
                    ? new Vector3(F(sc[0]), F(sc[1]), F(sc[2])) : Vector3.one * F(f[5]);
                inst.transform.localRotation = Quaternion.Euler(0f, F(f[6]), 0f);

                Dictionary<string, string[]> map;
                // With no entry for the model, map stays null and every renderer keeps the model's
                // own materials.
                MenuData.ModelTex.TryGetValue(modelName, out map);
                foreach (var t in inst.GetComponentsInChildren<Transform>(true))
                    t.gameObject.layer = go.layer;
                foreach (var mr in inst.GetComponentsInChildren<MeshRenderer>(true))
                {
                    string[] maps = null;
                    // Texture list lookup order: the child's name without "(Clone)", then the
                    // model name, then whichever entry the dictionary yields first.
                    string childName = mr.gameObject.name.Replace("(Clone)", "");
                    if (map != null && !map.TryGetValue(childName, out maps))
                        map.TryGetValue(modelName, out maps);
                    if (maps == null && map != null)
                        foreach (var anyMaps in map.Values) { maps = anyMaps; break; }
                    if (maps == null) continue;
                    // Always at least one slot, even for a renderer with no materials.
                    int n = Mathf.Max(1, mr.sharedMaterials.Length);
                    var mats = new Material[n];
                    var cardSub = new bool[n];
                    for (int s = 0; s < n; s++)
                    {
                        // Slots past the list's end reuse its last texture. Maps {a, b} on three
                        // slots give a, b, b; override c gives c, b, b.
                        string tex = maps[Mathf.Min(s, maps.Length - 1)];
                        if (s == 0 && !string.IsNullOrEmpty(tex0)) tex = tex0;
                        mats[s] = Mat(tex, tint, plant);
                        cardSub[s] = IsCardTex(tex);
                    }
                    mr.sharedMaterials = mats;
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    // Only plant builds with at least one card slot get softened normals. The
                    // filter then points at the cached copy.
                    if (plant && cardSub.Any(x => x))
                    {
                        var mf = mr.GetComponent<MeshFilter>();
                        if (mf != null && mf.sharedMesh != null) mf.sharedMesh = SoftNormals(mf.sharedMesh, cardSub);
                    }
                }
            }
            return go;
        }

        private static float F(string s)
        {
            // Invariant culture, so decimals always use a dot; malformed text throws.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Scales a display so its longest side, measured in its root's
        /// space, spans <paramref name="target"/>. Returns the factor used.
        /// </summary>
        public static float FitTo(GameObject vis, float target)
        {
            if (vis == null || target <= 0f) return 1f;
            // Reset first so the measurement excludes an earlier fit and repeated calls don't
            // compound.
            vis.transform.localScale = Vector3.one;
            var b = LocalBounds(vis.transform, vis.transform.root);
            float span = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
            // Empty or degenerate bounds leave the scale at one and return 1.
            if (span < 0.0001f) return 1f;
            // A span of 0.5 with target 0.3 gives k = 0.6.
            float k = target / span;
            vis.transform.localScale = Vector3.one * k;
            return k;
        }

        public static float FitTo(GameObject vis, string id, bool table = false)
        {
            ScaleRow r;
            // An unknown id leaves the scale untouched and returns 1. Otherwise the row's Table
            // size is used when table is set, and Drop otherwise.
            if (!MenuData.Scales.TryGetValue(id, out r)) return 1f;
            float k = FitTo(vis, table ? r.Table : r.Drop);
            if (MenuKit.Verbose())
                MenuKit.Log.LogInfo(MenuKit.ModName + " size " + id + (table ? " (table)" : "")
                    + ": x" + k.ToString("0.00"));
            return k;
        }

        /// <summary>Local bounds of every mesh under <paramref name="root"/>,
        /// expressed in <paramref name="space"/>'s coordinates.</summary>
        public static Bounds LocalBounds(Transform root, Transform space)
        {
            // With no meshes, the result is a zero-size box at the origin.
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            bool first = true;
            foreach (MeshFilter mf in root.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null) continue;
                Bounds mb = mf.sharedMesh.bounds;
                // All eight corners: a model whose transform carries a
                // rotation normally would give the wrong box from two.
                for (int c = 0; c < 8; c++)
                {
                    // Bits 0, 1 and 2 of c choose the sign on x, y and z, so c = 0..7 visits every
                    // corner.
                    Vector3 p = mb.center + Vector3.Scale(mb.extents, new Vector3(
                        (c & 1) == 0 ? -1 : 1, (c & 2) == 0 ? -1 : 1, (c & 4) == 0 ? -1 : 1));
                    // Mesh-local to world through the filter's transform, then into space's
                    // coordinates.
                    Vector3 pl = space.InverseTransformPoint(mf.transform.TransformPoint(p));
                    if (first) { b = new Bounds(pl, Vector3.zero); first = false; }
                    else b.Encapsulate(pl);
                }
            }
            return b;
        }

        /// <summary>
        /// Removes LOD groups, renderers, mesh filters and (on request)
        /// colliders, but keeps the hierarchy.
        /// </summary>
        public static void StripVisuals(GameObject go, bool colliders)
        {
            // DestroyImmediate removes components at once, so code later in the same call no
            // longer finds them.
            foreach (var lod in go.GetComponentsInChildren<LODGroup>(true)) UnityEngine.Object.DestroyImmediate(lod);
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true)) UnityEngine.Object.DestroyImmediate(mr);
            foreach (var sk in go.GetComponentsInChildren<SkinnedMeshRenderer>(true)) UnityEngine.Object.DestroyImmediate(sk);
            foreach (var mf in go.GetComponentsInChildren<MeshFilter>(true)) UnityEngine.Object.DestroyImmediate(mf);
            if (colliders)
                foreach (var c in go.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(c);
        }
    }
}
