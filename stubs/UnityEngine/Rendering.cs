// Stand-in for what Unity draws, kept as state only (there is no rendering): renderers, cameras, canvases,
// canvas groups, particle systems, animators and gizmos (Gizmos write what they draw to the console).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Engine.SceneObjects().Where(o => o.activeInHierarchy && o.CompareTag("MainCamera"))
                .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private MainModule m_Main = new MainModule();

        public MainModule main => m_Main;

        [Serializable]
        public class MainModule
        {
            public float duration = 5f;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public float constant => constantMax;
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"[Gizmos] DrawLine {from} -> {to} {color}");
        public static void DrawSphere(Vector3 center, float radius) => Console.WriteLine($"[Gizmos] DrawSphere {center} r={radius} {color}");
    }
}
