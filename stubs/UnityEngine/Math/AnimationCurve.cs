// Stand-in for Unity's AnimationCurve (UnityEngine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys = new Keyframe[0];
        WrapMode m_PreWrapMode = WrapMode.ClampForever;
        WrapMode m_PostWrapMode = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                for (int i = 1; i < k.Length; i++)
                {
                    Keyframe cur = k[i];
                    int j = i - 1;
                    while (j >= 0 && k[j].time > cur.time) { k[j + 1] = k[j]; j--; }
                    k[j + 1] = cur;
                }
                m_Keys = k;
            }
        }

        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public WrapMode preWrapMode { get { return m_PreWrapMode; } set { m_PreWrapMode = value; } }
        public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0 || m_Keys.Length < 2) return index;
            float slope;
            if (index == 0) slope = Slope(m_Keys[0], m_Keys[1]);
            else if (index == m_Keys.Length - 1) slope = Slope(m_Keys[index - 1], m_Keys[index]);
            else slope = 0.5f * (Slope(m_Keys[index - 1], m_Keys[index]) + Slope(m_Keys[index], m_Keys[index + 1]));
            m_Keys[index].inTangent = slope;
            m_Keys[index].outTangent = slope;
            return index;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt == 0f ? 0f : (b.value - a.value) / dt;
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Length; i++) if (m_Keys[i].time == key.time) return -1;
            return Insert(key);
        }

        int Insert(Keyframe key)
        {
            var list = new List<Keyframe>(m_Keys);
            int index = 0;
            while (index < list.Count && list[index].time < key.time) index++;
            list.Insert(index, key);
            m_Keys = list.ToArray();
            return index;
        }

        public int MoveKey(int index, Keyframe key)
        {
            if (index < 0 || index >= m_Keys.Length) throw new ArgumentOutOfRangeException("index");
            float oldTime = m_Keys[index].time;
            RemoveKey(index);
            for (int i = 0; i < m_Keys.Length; i++) if (m_Keys[i].time == key.time) { key.time = oldTime; break; }
            return Insert(key);
        }

        public void RemoveKey(int index)
        {
            if (index < 0 || index >= m_Keys.Length) throw new ArgumentOutOfRangeException("index");
            var list = new List<Keyframe>(m_Keys);
            list.RemoveAt(index);
            m_Keys = list.ToArray();
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float first = m_Keys[0].time, last = m_Keys[n - 1].time, range = last - first;
            if (range > 0f && (time < first || time > last))
            {
                WrapMode mode = time < first ? m_PreWrapMode : m_PostWrapMode;
                if (mode == WrapMode.Loop) time = first + Mathf.Repeat(time - first, range);
                else if (mode == WrapMode.PingPong) time = first + Mathf.PingPong(time - first, range);
            }
            if (time <= first) return m_Keys[0].value;
            if (time >= last) return m_Keys[n - 1].value;
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time) lo = mid; else hi = mid;
            }
            Keyframe k0 = m_Keys[lo], k1 = m_Keys[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            // Plain cubic Hermite interpolation from the two tangents alone; Unity also takes the
            // keys' in and out weights into account when a key is weighted, which this stub never
            // reads.
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
        }
    }
}
