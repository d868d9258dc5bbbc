// Stand-in for spine-unity (namespace Spine.Unity): the SkeletonDataAsset holding a SkeletonData built in code,
// the SkeletonAnimation component that advances its AnimationState each frame, and WaitForSpineAnimationComplete.
// Only the members the game, the example and the tests call.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public SkeletonData skeletonData;

        private AnimationStateData stateData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null && !quiet)
            {
                Debug.LogError($"[SkeletonDataAsset] {name}: no SkeletonData.");
            }
            return skeletonData;
        }

        // One AnimationStateData per asset, made on first use.
        public AnimationStateData GetAnimationStateData()
        {
            if (skeletonData == null)
            {
                return null;
            }
            if (stateData == null || stateData.SkeletonData != skeletonData)
            {
                stateData = new AnimationStateData(skeletonData);
            }
            return stateData;
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        // Animation set on track 0 at initialization (empty: none).
        public string AnimationName;
        public bool loop;

        // Not serialized: each clone builds its own.
        private Skeleton skeleton;
        private AnimationState animationState;

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }

        public Skeleton Skeleton
        {
            get
            {
                EnsureInitialized();
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                EnsureInitialized();
                return animationState;
            }
        }

        public AnimationState state
        {
            get { return AnimationState; }
        }

        public bool valid
        {
            get
            {
                EnsureInitialized();
                return skeleton != null;
            }
        }

        public void Initialize(bool overwrite)
        {
            Initialize(overwrite, false);
        }

        private void Initialize(bool overwrite, bool quiet)
        {
            if (skeleton != null && !overwrite)
            {
                return;
            }
            skeleton = null;
            animationState = null;
            if (skeletonDataAsset == null)
            {
                return;
            }
            var data = skeletonDataAsset.GetSkeletonData(quiet);
            if (data == null)
            {
                return;
            }
            skeleton = new Skeleton(data);
            animationState = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(AnimationName))
            {
                animationState.SetAnimation(0, AnimationName, loop);
            }
        }

        private void EnsureInitialized()
        {
            if (skeleton == null)
            {
                Initialize(false, true);
            }
        }

        private void Awake()
        {
            Initialize(false);
        }

        private void Update()
        {
            EnsureInitialized();
            if (skeleton == null)
            {
                return;
            }
            animationState.Update(Time.deltaTime);
            animationState.Apply(skeleton);
        }
    }

    public class WaitForSpineAnimationComplete : CustomYieldInstruction
    {
        private readonly TrackEntry trackEntry;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry)
        {
            this.trackEntry = trackEntry;
        }

        public override bool keepWaiting
        {
            get { return trackEntry != null && !trackEntry.IsComplete; }
        }
    }
}
