/*
 * Plays a short reaction on a seated character: TriggerReact stores a kind and a start time, and
 * each Update then offsets the pose saved by ResetBase along a half sine. Once ReactSeconds have
 * passed, it restores that exact pose. "win" and "self-draw" make a tall hop with a side rock; any
 * other kind makes a low bob with a forward nod.
 */
using UnityEngine;

namespace SelvoTec.Cast
{
    /// <summary>A seated character's reactions: a short hop or nod from its rest pose, and back.</summary>
    public class CharacterAnim : MonoBehaviour
    {
        public const float ReactSeconds = .8f;
        private Vector3 basePosition;
        private Quaternion baseRotation = Quaternion.identity;
        private string reaction;
        private float reactStart;

        /// <summary>Records the current pose as the one reactions return to.</summary>
        public void ResetBase()
        {
            basePosition = transform.localPosition;
            baseRotation = transform.localRotation;
            reaction = null;
        }

        /// <summary>
        /// Call ResetBase first: until then the rest pose is the origin with no rotation.
        /// </summary>
        public void TriggerReact(string kind)
        {
            reaction = kind;
            reactStart = Time.time;
        }

        private void Update()
        {
            if (reaction == null) { return; }
            var t = (Time.time - reactStart) / ReactSeconds;
            if (t >= 1f)
            {
                transform.localPosition = basePosition;
                transform.localRotation = baseRotation;
                reaction = null;
                return;
            }
            var wave = Mathf.Sin(t * Mathf.PI);
            var win = reaction == "win" || reaction == "self-draw";
            transform.localPosition = basePosition + Vector3.up * wave * (win ? .45f : .15f);
            transform.localRotation = baseRotation * Quaternion.Euler(win ? 0f : wave * 12f, 0f, win ? Mathf.Sin(t * Mathf.PI * 4f) * 6f : 0f);
        }
    }
}
