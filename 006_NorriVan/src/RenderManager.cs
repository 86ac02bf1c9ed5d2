/*
 * Converts materials on a model's renderers from the built-in Standard shaders to URP Lit at
 * runtime, and attaches LineRendererScaler to line renderers. A caller passes a root transform,
 * whose renderers are queued in a shared list. A coroutine walks that list, and for each material
 * the shader name picks a converter. The converter copies textures and colour to URP property
 * names and sets keywords and blend or surface settings. Materials with any other shader are only
 * logged. The last instance to run Awake is exposed as Instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace NorriVan
{
    public class RenderManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. A later RenderManager replaces an earlier one here; the earlier component
        /// is not destroyed.
        /// </summary>
        public static RenderManager Instance;
        private Shader urpLitShader;

        /// <summary>
        /// 当前场景中的非URP的材质集合(从场景的其他引用处共享)
        /// </summary>
        private System.Collections.Generic.List<Renderer> nonURPrenderersList = new System.Collections.Generic.List<Renderer>();

        /// <summary>
        /// Handle to the last conversion coroutine, so a new request can stop it before starting
        /// another.
        /// </summary>
        private Coroutine coroutineUpdatingNonUrpMat2URPMat;

        private void Awake()
        {
            if(Instance != null)
            {
                Instance = null;
            }

            Instance = this;
            // Looked up by name once and then assigned by both converters.
            urpLitShader = Shader.Find("Universal Render Pipeline/Lit");
        }

        /// <summary>
        /// 判断是否当前场景为URP材质
        /// </summary>
        /// <returns></returns>
        public static bool IsURPMaterial(Transform rootTran)
        {
            // Walks every descendant depth-first, active or not, but does not check rootTran's own
            // renderer. Only each renderer's first material counts, and reading renderer.material
            // gives that renderer its own material instance.
            for (int i = 0, len = rootTran.childCount; i < len; i++)
            {
                Transform tran = rootTran.GetChild(i);
                Renderer renderer = tran.GetComponent<Renderer>();
                // 任一子孙的材质为 URP 即是；否则继续查看其余的子节点
                if (renderer != null && renderer.material.shader.name.StartsWith("Universal Render Pipeline"))
                {
                    return true;
                }
                // The recursion runs before the loop moves to the next sibling, so the first URP
                // match anywhere in a subtree ends the whole search.
                if (IsURPMaterial(tran))
                {
                    return true;
                }
            }

            // This is also the result for a root with no children.
            return false;
        }

        /// <summary>
        /// 实时升级非URP材质到URP材质
        /// </summary>
        /// <param name="rootTran">父节点</param>
        public void UpdateChildrenRendererToURPMaterial(Transform rootTran)
        {
            // Includes inactive objects and any renderer on rootTran itself.
            Renderer[] tempRenders = rootTran.GetComponentsInChildren<Renderer>(true);

            // Appended to the shared list that the coroutine empties once it has converted
            // everything.
            nonURPrenderersList.AddRange(tempRenders);

            if (coroutineUpdatingNonUrpMat2URPMat != null) StopCoroutine(coroutineUpdatingNonUrpMat2URPMat);
          
            // StartCoroutine runs a coroutine up to its first yield at once.
            // UpdateNonUrpMat2URPMat does all its work before that yield, so the conversion
            // finishes inside this call, and stopping the previous run only ends one still waiting
            // on its final yield.
            coroutineUpdatingNonUrpMat2URPMat = StartCoroutine(UpdateNonUrpMat2URPMat());
        }


        IEnumerator UpdateNonUrpMat2URPMat()
        {
            foreach (var item in nonURPrenderersList)
            {
                // Renderers destroyed after being queued compare equal to null and are skipped.
                if (item != null)
                {
                    UpdateRendererToURPMat(item);
                }
            }
            // Cleared so the next request starts from an empty list.
            nonURPrenderersList.Clear();
            yield return 0;
        }

        /// <summary>
        /// 升级子节点上所有的renderer
        /// </summary>
        /// <param name="render"></param>
        private void UpdateRendererToURPMat(Renderer render)
        {
            if (render != null)
            {
                // Each index is read through render.materials, which works on per-renderer
                // material instances, so the shared material assets stay as they are.
                for (int i = 0, len = render.materials.Length; i < len; i++)
                {
                    MaterialUpdatingSwitcherByShader(render, i);
                }
            }
        }

        /// <summary>
        /// 根据shader类型去寻找对应的URP材质并赋值
        /// </summary>
        /// <param name="_render"></param>
        /// <param name="matNum"></param>
        private void MaterialUpdatingSwitcherByShader(Renderer _render, int matNum)
        {
            // Only the two built-in Standard variants match, by exact shader name; any other name
            // is logged and that material is left unchanged.
            switch (_render.materials[matNum].shader.name)
            {
                case "Standard":
                    // Standard always gets overrideRenderQueue true, so its render queue is reset
                    // to the mode's default whatever its current value.
                    UpdateStandardToURPLit(_render, matNum, true);
                    break;
                case "Standard (Specular setup)":
                    UpdateStandardSpecToURPLit(_render, matNum);
                    break;
                default:
                    Debug.Log("暂时未提供该Shader的实时升级方法");
                    break;
            }
        }

        /// <summary>
        /// 非URP的standard材质实时升级到URP材质
        /// </summary>
        /// <param name="_render"></param>
        /// <param name="matNum"></param>
        private void UpdateStandardToURPLit(Renderer _render, int matNum, bool overrideRenderQueue)
        {
            // These are the queue bounds and default for the chosen mode; a renderQueue of -1
            // makes the material use its shader's own queue.
            int minQueue = -1;
            int maxQueue = 5000;
            int defaultQueue = -1;

            // Albedo, emission and colour are read before the shader swap and then written back
            // under URP Lit's names, _BaseMap and _BaseColor.
            Material mat = _render.materials[matNum];

            //记录当前材质的基本信息
            Texture albedo = _render.materials[matNum].GetTexture("_MainTex");
            Texture emission = mat.GetTexture("_EmissionMap");
            Color albedoColor = mat.GetColor("_Color");

            //替换成URP材质
            _render.materials[matNum].shader = urpLitShader;
            // Both metallic-map keywords are enabled whether or not the source had a metallic map.
            _render.materials[matNum].EnableKeyword("_METALLICSPECGLOSSMAP");
            _render.materials[matNum].EnableKeyword("_METALLICGLOSSMAP");

            // Every Standard transparency mode, Fade and Transparent included, is mapped to alpha
            // clipping rather than a transparent surface: blending is One/Zero with depth writes
            // on and the default queue is 2450.
            if (mat.IsKeywordEnabled("_ALPHABLEND_ON") || mat.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON") || mat.IsKeywordEnabled("_ALPHATEST_ON"))
            {
                //Cutout mode
                _render.materials[matNum].SetFloat("_AlphaClip", 1f);
                _render.materials[matNum].SetInt("_SrcBlend", (int)BlendMode.One);
                _render.materials[matNum].SetInt("_DstBlend", (int)BlendMode.Zero);
                _render.materials[matNum].SetInt("_ZWrite", 1);
                _render.materials[matNum].EnableKeyword("_ALPHATEST_ON");
                _render.materials[matNum].DisableKeyword("_ALPHABLEND_ON");
                _render.materials[matNum].DisableKeyword("_ALPHAPREMULTIPLY_ON");
                minQueue = (int)RenderQueue.AlphaTest;
                // The cutout range runs from AlphaTest (2450) to GeometryLast (2500).
                maxQueue = (int)RenderQueue.GeometryLast;
                defaultQueue = (int)RenderQueue.AlphaTest;
            }
            else
            {
                //Opaque mode
                _render.materials[matNum].SetInt("_SrcBlend", (int)BlendMode.One);
                _render.materials[matNum].SetInt("_DstBlend", (int)BlendMode.Zero);
                _render.materials[matNum].SetInt("_ZWrite", 1);
                _render.materials[matNum].DisableKeyword("_ALPHATEST_ON");
                _render.materials[matNum].DisableKeyword("_ALPHABLEND_ON");
                _render.materials[matNum].DisableKeyword("_ALPHAPREMULTIPLY_ON");
                minQueue = -1;
                // The opaque range runs from -1 to 2449, with a default of -1.
                maxQueue = (int)RenderQueue.AlphaTest - 1; //2449
                defaultQueue = -1;
            }

            // _Blend is set to 0 in both modes.
            _render.materials[matNum].SetInt("_Blend", 0);

            // A missing albedo leaves _BaseMap as it was, while the colour is always copied.
            if (albedo != null) _render.materials[matNum].SetTexture("_BaseMap", albedo);
            _render.materials[matNum].SetColor("_BaseColor", albedoColor);
            if (emission != null)
            {
                _render.materials[matNum].SetTexture("_EmissionMap", emission);
            }

            // With overrideRenderQueue false, the queue is reset only when it falls outside the
            // range. For example, a cutout material at 3000 exceeds 2500 and drops to 2450, while
            // 2475 is kept.
            if (overrideRenderQueue || _render.materials[matNum].renderQueue < minQueue || _render.materials[matNum].renderQueue > maxQueue)
            {
                if (!overrideRenderQueue) Debug.LogFormat(LogType.Log, LogOption.NoStacktrace, null, "Render queue value outside of the allowed range ({0} - {1}) for selected Blend mode, resetting render queue to default", minQueue, maxQueue);
                _render.materials[matNum].renderQueue = defaultQueue;
            }
        }

        /// <summary>
        /// 非URP的标准高光材质实时升级到URP材质
        /// </summary>
        /// <param name="_render"></param>
        /// <param name="matNum"></param>
        private void UpdateStandardSpecToURPLit(Renderer _render, int matNum)
        {
            // Unlike the Standard path, this one sets no blend factors, depth write or render
            // queue; it only maps the mode onto _Surface or _AlphaClip.
            Material mat = _render.materials[matNum];

            //记录当前材质的基本信息
            Texture albedo = _render.materials[matNum].GetTexture("_MainTex");
            Texture spec = _render.materials[matNum].GetTexture("_SpecGlossMap");
            Texture emission = mat.GetTexture("_EmissionMap");
            Color albedoColor = mat.GetColor("_Color");

            //替换成URP材质
            _render.materials[matNum].shader = urpLitShader;
            // _SPECULAR_SETUP switches URP Lit to its specular workflow, matching the source
            // shader.
            _render.materials[matNum].EnableKeyword("_SPECULAR_SETUP");

            // Modes are checked in the order Fade, Transparent, Cutoff, and the first keyword
            // found wins; Fade and Transparent both set _Surface to 1.
            if (mat.IsKeywordEnabled("_ALPHABLEND_ON"))
            {
                Debug.Log("我的渲染模式是Fade");
                _render.materials[matNum].SetFloat("_Surface", 1);
            }
            else if (mat.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"))
            {
                Debug.Log("我的渲染模式是Transparent");
                _render.materials[matNum].SetFloat("_Surface", 1);
            }
            else if (mat.IsKeywordEnabled("_ALPHATEST_ON"))
            {
                Debug.Log("我的渲染模式是Cutoff");
                _render.materials[matNum].SetFloat("_AlphaClip", 1);
            }
            else
            {
                Debug.Log("我的渲染模式是Opaque");
            }
            if (albedo != null) _render.materials[matNum].SetTexture("_BaseMap", albedo);
            _render.materials[matNum].SetColor("_BaseColor", albedoColor);
            // The specular map is written back under the same property name, and only when the
            // source had one.
            if (spec != null) _render.materials[matNum].SetTexture("_SpecGlossMap", spec);
            if (emission != null)
            {
                _render.materials[matNum].SetTexture("_EmissionMap", emission);
            }

        }

        /// <summary>
        /// 模型生成工具生成线段时，带入LineRendererScale组件
        /// </summary>
        public void InitializeLineRenderInfo(GameObject gObj)
        {
            // Inactive children are included. Each call adds another LineRendererScaler, so
            // calling it twice on one object gives two scalers per line.
            foreach(var lineRenderer in gObj.GetComponentsInChildren<LineRenderer>(true))
            {
                // The scaler takes its baseline scale and width in Awake, which Unity runs during
                // AddComponent for an active object and otherwise on its first activation.
                lineRenderer.gameObject.AddComponent<LineRendererScaler>();
            }
        }
    }
}
