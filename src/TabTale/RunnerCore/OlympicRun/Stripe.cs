/*
 * Animates a UI stripe. The slider moves from 1500 units below its rest position, along its own up
 * axis, back to rest, while the line grows from 30% of its size to full, each eased by its own
 * curve. Init must run before Play because it records the rest values the tween starts from and
 * ends at. Start hides the object until it is played.
 */
namespace TabTale.RunnerCore.OlympicRun
{
    using UnityEngine;
    using System.Collections;

    public class Stripe : MonoBehaviour, IInitializable
    {
        public RectTransform slider;
        public RectTransform line;
        public ParticleSystem sfx;

        public AnimationCurve posEase;
        public AnimationCurve scaleEase;

        Vector3 defaultPos;
        Vector3 fromPos;
        Vector3 toPos;

        Vector2 defaultSize;
        Vector2 fromSize;

        Routine tweenRoutine;

        void Start()
        {
            gameObject.SetActive(false);
        }

        public void Init()
        {
            defaultPos = slider.localPosition;
            fromPos = defaultPos - slider.up * 1500;
            toPos = defaultPos + slider.up * 1500;

            defaultSize = line.sizeDelta;
            fromSize = line.sizeDelta * 0.3f;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.X))
                Play();
        }

        public void Play(float duration = 1, float delay = 0)
        {
            // Stopping the running tween first makes a replay restart from the beginning instead
            // of overlapping the old one.
            if (tweenRoutine != null) RoutineManager.Core.destroyRoutine(tweenRoutine);
            tweenRoutine = RoutineManager.Core.startRoutine(TweenAnimation(duration, delay));
        }

        IEnumerable TweenAnimation(float duration = 1, float delay = 0)
        {
            gameObject.SetActive(false);

            if (delay >= 0) yield return delay;

            gameObject.SetActive(true);

            slider.localPosition = fromPos;
            Vector3 deltaPos = defaultPos - fromPos;

            line.sizeDelta = fromSize;
            Vector2 deltaSize = defaultSize - fromSize;

            float t = 0, counter = 0;
            while (counter <= duration)
            {
                // t runs from 0 toward 1; with duration 1, 0.25 s in gives t 0.25. The loop ends
                // once counter exceeds duration, so the last t applied is at most 1.
                t = counter / duration;

                slider.localPosition = fromPos + deltaPos * posEase.Evaluate(t);
                line.sizeDelta = fromSize + deltaSize * scaleEase.Evaluate(t);

                yield return null;
                counter += Time.deltaTime;
            }
        }
    }
}
