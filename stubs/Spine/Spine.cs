// Stand-in for the Spine runtime (esotericsoftware, namespace Spine): skeleton data built in code
// (animations with their events, slots, skins of bounding boxes), skeletons, and an AnimationState that
// advances tracks and fires Start / Event / Complete. There are no bones and nothing is posed or drawn.
// Only the members the game, the example and the tests call.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class EventData
    {
        public string Name { get; }

        public EventData(string name)
        {
            Name = name;
        }
    }

    public class Event
    {
        public EventData Data { get; }
        public float Time { get; }

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }
    }

    public class Animation
    {
        public string Name { get; }
        public float Duration { get; set; }
        public List<Event> Events { get; } = new List<Event>();

        public Animation(string name, float duration, params Event[] events)
        {
            Name = name;
            Duration = duration;
            Events.AddRange(events);
            Events.Sort((a, b) => a.Time.CompareTo(b.Time));
        }
    }

    public class SlotData
    {
        public int Index { get; }
        public string Name { get; }
        // The setup attachment (null: none).
        public string AttachmentName { get; set; }

        public SlotData(int index, string name, string attachmentName = null)
        {
            Index = index;
            Name = name;
            AttachmentName = attachmentName;
        }
    }

    public abstract class Attachment
    {
        public string Name { get; }

        protected Attachment(string name)
        {
            Name = name;
        }
    }

    public class BoundingBoxAttachment : Attachment
    {
        // x, y pairs in skeleton space
        public float[] Vertices { get; set; }

        public int WorldVerticesLength
        {
            get { return Vertices != null ? Vertices.Length : 0; }
        }

        public BoundingBoxAttachment(string name, params float[] vertices) : base(name)
        {
            Vertices = vertices ?? new float[0];
        }

        // No bones: the polygon stays in skeleton space.
        public void ComputeWorldVertices(Slot slot, float[] worldVertices)
        {
            Array.Copy(Vertices, worldVertices, Math.Min(Vertices.Length, worldVertices.Length));
        }
    }

    public class Skin
    {
        private readonly Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();

        public string Name { get; }

        public Skin(string name)
        {
            Name = name;
        }

        public void SetAttachment(int slotIndex, string name, Attachment attachment)
        {
            attachments[(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            return attachments.TryGetValue((slotIndex, name), out attachment) ? attachment : null;
        }

        public void AddSkin(Skin skin)
        {
            foreach (var pair in skin.attachments)
            {
                attachments[pair.Key] = pair.Value;
            }
        }

        // Slots showing an attachment of the old skin take this skin's attachment of the same name.
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (var slot in skeleton.Slots)
            {
                if (slot.Attachment == null)
                {
                    continue;
                }
                var key = (slot.Data.Index, slot.Attachment.Name);
                Attachment old;
                if (oldSkin.attachments.TryGetValue(key, out old) && old == slot.Attachment)
                {
                    var replacement = GetAttachment(key.Item1, key.Item2);
                    if (replacement != null)
                    {
                        slot.Attachment = replacement;
                    }
                }
            }
        }
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public List<SlotData> Slots { get; } = new List<SlotData>();
        public List<Skin> Skins { get; } = new List<Skin>();
        public Skin DefaultSkin { get; set; }
        public List<Animation> Animations { get; } = new List<Animation>();

        public SkeletonData(string name = null)
        {
            Name = name;
        }

        public SlotData AddSlot(string name, string attachmentName = null)
        {
            var slot = new SlotData(Slots.Count, name, attachmentName);
            Slots.Add(slot);
            return slot;
        }

        public SlotData FindSlot(string slotName)
        {
            return Slots.Find(s => s.Name == slotName);
        }

        public Skin FindSkin(string skinName)
        {
            var skin = Skins.Find(s => s.Name == skinName);
            if (skin == null && DefaultSkin != null && DefaultSkin.Name == skinName)
            {
                skin = DefaultSkin;
            }
            return skin;
        }

        public Animation FindAnimation(string animationName)
        {
            return Animations.Find(a => a.Name == animationName);
        }
    }

    public class Slot
    {
        public SlotData Data { get; }
        public Skeleton Skeleton { get; }
        public Attachment Attachment { get; set; }

        public Slot(SlotData data, Skeleton skeleton)
        {
            Data = data;
            Skeleton = skeleton;
        }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public List<Slot> Slots { get; } = new List<Slot>();
        // null: only the data's DefaultSkin is used.
        public Skin Skin { get; private set; }

        public Skeleton(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            Data = data;
            foreach (var slotData in data.Slots)
            {
                Slots.Add(new Slot(slotData, this));
            }
            SetSlotsToSetupPose();
        }

        public Slot FindSlot(string slotName)
        {
            return Slots.Find(s => s.Data.Name == slotName);
        }

        public void SetSkin(Skin newSkin)
        {
            if (newSkin == Skin)
            {
                return;
            }
            if (newSkin != null)
            {
                if (Skin != null)
                {
                    newSkin.AttachAll(this, Skin);
                }
                else
                {
                    foreach (var slot in Slots)
                    {
                        string name = slot.Data.AttachmentName;
                        if (name != null)
                        {
                            var attachment = newSkin.GetAttachment(slot.Data.Index, name);
                            if (attachment != null)
                            {
                                slot.Attachment = attachment;
                            }
                        }
                    }
                }
            }
            Skin = newSkin;
        }

        public void SetSkin(string skinName)
        {
            var skin = Data.FindSkin(skinName);
            if (skin == null)
            {
                throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            }
            SetSkin(skin);
        }

        public void SetSlotsToSetupPose()
        {
            // Only attachments are reset here; the Spine runtime's SetSlotsToSetupPose also
            // restores the draw order and each slot's setup color.
            foreach (var slot in Slots)
            {
                string name = slot.Data.AttachmentName;
                slot.Attachment = name == null ? null : GetAttachment(slot.Data.Index, name);
            }
        }

        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            Attachment attachment = null;
            if (Skin != null)
            {
                attachment = Skin.GetAttachment(slotIndex, attachmentName);
            }
            if (attachment == null && Data.DefaultSkin != null)
            {
                attachment = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
            }
            return attachment;
        }
    }

    public class AnimationStateData
    {
        private readonly Dictionary<(Animation, Animation), float> mixes = new Dictionary<(Animation, Animation), float>();

        public SkeletonData SkeletonData { get; }
        public float DefaultMix { get; set; }

        public AnimationStateData(SkeletonData skeletonData)
        {
            if (skeletonData == null)
            {
                throw new ArgumentNullException(nameof(skeletonData));
            }
            SkeletonData = skeletonData;
        }

        public void SetMix(string fromName, string toName, float duration)
        {
            var from = SkeletonData.FindAnimation(fromName);
            if (from == null)
            {
                throw new ArgumentException("Animation not found: " + fromName, nameof(fromName));
            }
            var to = SkeletonData.FindAnimation(toName);
            if (to == null)
            {
                throw new ArgumentException("Animation not found: " + toName, nameof(toName));
            }
            mixes[(from, to)] = duration;
        }

        public float GetMix(Animation from, Animation to)
        {
            float duration;
            if (from != null && to != null && mixes.TryGetValue((from, to), out duration))
            {
                return duration;
            }
            return DefaultMix;
        }
    }


    public class TrackEntry
    {
        // For a queued entry: the entry before it must complete this many loops (delay <= 0).
        internal int loopsToWait = 1;
        // Loops completed so far (Complete fired).
        internal int completions;
        // Real seconds since it became current.
        internal float elapsed;

        public Animation Animation { get; }
        public int TrackIndex { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float MixDuration { get; set; }
        public TrackEntry Next { get; internal set; }

        public TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
            AnimationEnd = animation.Duration;
        }

        // Played through AnimationStart..AnimationEnd at least once.
        public bool IsComplete
        {
            get { return completions > 0 || TrackTime >= AnimationEnd - AnimationStart; }
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        /// <summary>
        /// Only these three track events exist; the runtime's Interrupt, End and Dispose events are
        /// never raised in this stub.
        /// </summary>
        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        private const float BoundarySnap = 1e-4f;

        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationStateData Data { get; }

        public AnimationState(AnimationStateData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            Data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = FindAnimation(animationName);
            var current = GetCurrent(trackIndex);
            var entry = new TrackEntry(trackIndex, animation, loop);
            entry.MixDuration = current != null ? Data.GetMix(current.Animation, animation) : 0f;
            // The old entry is simply replaced and MixDuration is only stored: nothing blends from
            // the previous animation, unlike the Spine runtime, which mixes out the old entry over
            // that duration.
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = FindAnimation(animationName);
            var entry = new TrackEntry(trackIndex, animation, loop);
            entry.Delay = delay;
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                // An entry queued on an empty track becomes current at once and its Delay is not
                // waited for; the Spine runtime holds such an entry until Delay has passed.
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.Next != null)
            {
                last = last.Next;
            }
            entry.MixDuration = Data.GetMix(last.Animation, animation);
            // Without a positive Delay, the queued entry becomes current at the end of the last
            // entry's current loop; the Spine runtime also subtracts the mix duration from that
            // start so the mix ends at the loop end, which this stub does not.
            entry.loopsToWait = last.Loop ? last.completions + 1 : 1;
            last.Next = entry;
            return entry;
        }

        /// <summary>
        /// Complete and Event are raised here during Update; in the Spine runtime they are queued
        /// and raised while Apply runs.
        /// </summary>
        public void Update(float delta)
        {
            // An entry set by a handler during this update waits for the next one.
            var snapshot = tracks.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                if (snapshot[i] != null && GetCurrent(i) == snapshot[i])
                {
                    UpdateTrack(i, delta);
                }
            }
        }

        // No bones to pose.
        public bool Apply(Skeleton skeleton)
        {
            // Returns true even when no track has a current entry; the Spine runtime returns false
            // when no track was applied.
            return true;
        }

        private Animation FindAnimation(string animationName)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            }
            return animation;
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            tracks[trackIndex] = entry;
            if (Start != null)
            {
                Start(entry);
            }
        }

        private void UpdateTrack(int trackIndex, float delta)
        {
            var current = tracks[trackIndex];
            while (true)
            {
                var next = current.Next;
                float dueIn = next != null ? TimeUntilDue(current, next) : float.PositiveInfinity;
                if (dueIn > delta)
                {
                    Advance(trackIndex, current, delta, current.TrackTime + delta * current.TimeScale);
                    return;
                }
                dueIn = Math.Max(dueIn, 0f);
                float target = current.TrackTime + dueIn * current.TimeScale;
                float length = current.AnimationEnd - current.AnimationStart;
                float boundary = (current.completions + 1) * length;
                if (length > 0f && target < boundary && boundary - target < BoundarySnap)
                {
                    // Due at the end of a loop: let it complete first.
                    target = boundary;
                }
                if (!Advance(trackIndex, current, dueIn, target))
                {
                    return;
                }
                current.Next = null;
                SetCurrent(trackIndex, next);
                if (tracks[trackIndex] != next)
                {
                    return;
                }
                delta -= dueIn;
                current = next;
            }
        }

        // Real seconds until the queued entry is due.
        private static float TimeUntilDue(TrackEntry current, TrackEntry next)
        {
            if (next.Delay > 0f)
            {
                return next.Delay - current.elapsed;
            }
            float length = Math.Max(current.AnimationEnd - current.AnimationStart, 0f);
            float remaining = next.loopsToWait * length - current.TrackTime;
            if (remaining > 0f)
            {
                if (current.TimeScale <= 0f)
                {
                    return float.PositiveInfinity;
                }
                remaining /= current.TimeScale;
            }
            return remaining + next.Delay;
        }

        // Moves the entry to track time newTime, firing the events passed and Complete at each end.
        // False when a handler replaced the track's entry.
        private bool Advance(int trackIndex, TrackEntry entry, float delta, float newTime)
        {
            float oldTime = entry.TrackTime;
            entry.elapsed += delta;
            entry.TrackTime = newTime;

            float length = entry.AnimationEnd - entry.AnimationStart;
            if (length <= 0f)
            {
                // An empty part completes once.
                if (entry.completions > 0)
                {
                    return true;
                }
                entry.completions++;
                return FireEvents(trackIndex, entry, 0f, 0f, true) && FireComplete(trackIndex, entry);
            }
            while (entry.Loop || entry.completions == 0)
            {
                float loopStart = entry.completions * length;
                float from = Math.Max(oldTime - loopStart, 0f);
                bool reachedEnd = newTime >= loopStart + length;
                float to = reachedEnd ? length : newTime - loopStart;
                if (!FireEvents(trackIndex, entry, from, to, reachedEnd))
                {
                    return false;
                }
                if (!reachedEnd)
                {
                    return true;
                }
                entry.completions++;
                if (!FireComplete(trackIndex, entry))
                {
                    return false;
                }
            }
            return true;
        }

        // Fires the events at part times in [from, to), or [from, to] when includeTo.
        private bool FireEvents(int trackIndex, TrackEntry entry, float from, float to, bool includeTo)
        {
            foreach (var e in entry.Animation.Events.ToArray())
            {
                if (e.Time < entry.AnimationStart || e.Time > entry.AnimationEnd)
                {
                    continue;
                }
                float t = e.Time - entry.AnimationStart;
                if (t >= from && (t < to || (includeTo && t == to)))
                {
                    if (Event != null)
                    {
                        Event(entry, e);
                    }
                    if (tracks[trackIndex] != entry)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool FireComplete(int trackIndex, TrackEntry entry)
        {
            if (Complete != null)
            {
                Complete(entry);
            }
            return tracks[trackIndex] == entry;
        }
    }
}
