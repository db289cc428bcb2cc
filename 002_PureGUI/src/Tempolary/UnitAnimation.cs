/*
 * Runs a looping animation test on a unit. A coroutine plays the idle, move, attack and move
 * groups in turn, forever. Each group is an optional start clip, a loop clip repeated LoopPlayTime
 * times and an optional end clip. Meanwhile the unit walks forward and turns, scaled by MoveSpeed.
 * It also executes in edit mode, where Start only finds the Animation component.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Tempolary
{
    [Serializable]
    public class UnitAnimationGroup
    {
        public string Start;
        public string Loop;
        public string LoopAlternate;
        public string End;
        /// <summary>
        /// MoveSpeed scales both walking and turning, and AnimationSpeed applies to every clip in
        /// the group. LoopPlayTime is the number of loop passes; zero or less skips the loop.
        /// </summary>
        public float MoveSpeed = 1.0f;
        public float AnimationSpeed = 1.0f;
        public int LoopPlayTime = 1;
    }

    [ExecuteInEditMode]
    public class UnitAnimationTest : MonoBehaviour
    {
        public Animation AnimationComponent;
        public UnitAnimationGroup IdleAnimationGroup;
        public UnitAnimationGroup MoveAnimationGroup;
        public UnitAnimationGroup AttackAnimationGroup;
        public float RotateSpeed = 1.0f;

        void Start()
        {
            if (AnimationComponent == null)
                AnimationComponent = gameObject.GetComponent<Animation>();

            if (!Application.isPlaying)
                return;

            StartCoroutine(TestRoutine());
        }

        /// <summary>
        /// TestRoutine waits on this to chain groups one after another.
        /// </summary>
        bool isPlaying;

        IEnumerator TestRoutine()
        {
            while (true)
            {
                StartCoroutine(AnimateRoutine(IdleAnimationGroup));
                // StartCoroutine runs the routine up to its first yield at once, so isPlaying is
                // already true here. A group with no clips finishes immediately and the wait is
                // skipped.
                while (isPlaying)
                    yield return null;

                StartCoroutine(AnimateRoutine(MoveAnimationGroup));
                while (isPlaying)
                    yield return null;

                StartCoroutine(AnimateRoutine(AttackAnimationGroup));
                while (isPlaying)
                    yield return null;

                StartCoroutine(AnimateRoutine(MoveAnimationGroup));
                while (isPlaying)
                    yield return null;

                // Yields once per cycle so groups with no clips cannot spin forever within one
                // frame.
                yield return null;
            }
        }

        IEnumerator AnimateRoutine(UnitAnimationGroup group)
        {
            isPlaying = true;
            if (!string.IsNullOrEmpty(group.Start))
            {
                AnimationComponent[group.Start].speed = group.AnimationSpeed;
                AnimationComponent[group.Start].wrapMode = WrapMode.Once;
                AnimationComponent.Play(group.Start);
                while (AnimationComponent.IsPlaying(group.Start))
                {
                    // Motion is per second through deltaTime. With MoveSpeed 2 and RotateSpeed 90,
                    // the unit moves 2 units and turns 180 degrees each second.
                    transform.Translate(Vector3.forward * group.MoveSpeed * Time.deltaTime);
                    transform.Rotate(0, RotateSpeed * group.MoveSpeed * Time.deltaTime, 0);
                    yield return null;
                }
            }

            // With LoopAlternate set, Loop or LoopAlternate is picked with equal chance once per
            // group run, and every pass uses that choice.
            string loopAnim = string.IsNullOrEmpty(group.LoopAlternate)
                ? group.Loop : (UnityEngine.Random.Range(0f, 1f) < .5f ? group.Loop : group.LoopAlternate);
            if (!string.IsNullOrEmpty(loopAnim))
            {
                AnimationComponent[loopAnim].speed = group.AnimationSpeed;
                // WrapMode.Once lets IsPlaying turn false at the end of each pass, so the loop can
                // replay the clip.
                AnimationComponent[loopAnim].wrapMode = WrapMode.Once;
                for (int i = 0; i < group.LoopPlayTime; i++)
                {
                    AnimationComponent.Play(loopAnim);
                    while (AnimationComponent.IsPlaying(loopAnim))
                    {
                        transform.Translate(Vector3.forward * group.MoveSpeed * Time.deltaTime);
                        transform.Rotate(0, RotateSpeed * group.MoveSpeed * Time.deltaTime, 0);
                        yield return null;
                    }
                }
            }

            if (!string.IsNullOrEmpty(group.End))
            {
                AnimationComponent[group.End].speed = group.AnimationSpeed;
                AnimationComponent[group.End].wrapMode = WrapMode.Once;
                AnimationComponent.Play(group.End);
                while (AnimationComponent.IsPlaying(group.End))
                {
                    transform.Translate(Vector3.forward * group.MoveSpeed * Time.deltaTime);
                    transform.Rotate(0, RotateSpeed * group.MoveSpeed * Time.deltaTime, 0);
                    yield return null;
                }
            }

            isPlaying = false;
        }
    }
}
