/*
 * Plays a full-screen transition in which tilted stripes sweep across the view, a runner crosses
 * it, and a medal and game-name headline fade, all driven by routines started through
 * RoutineManager. The first instance becomes the static core, and later ones destroy their own
 * GameObject. Transition, TransitionIn and TransitionOut each fire the start event and any pending
 * start callback, then replace the running stripe routine. That routine fires the mid callback and
 * event at half the duration, and the end callback and event when it finishes. TransitionIn stops
 * once the screen is covered, and TransitionOut resumes from that halfway point to uncover it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
  public class TransitionScreen : MonoBehaviour
  {
    public static TransitionScreen core;
    public Transform screen;
    /// <summary>
    /// Tilt in degrees, picked in [-30, 30] before ChikicaTween is called, so the stripe panel and
    /// the runner share the same slant; TransitionOut without reset reuses the last value.
    /// </summary>
    public float screenAngle;

    /// <summary>
    /// Per-stripe state: delay is the number of seconds after the routine starts before the stripe
    /// moves, done stops further updates once its two-second sweep ends, and defaultPos is the rest
    /// position captured by Init.
    /// </summary>
    [System.Serializable]
    public class Stripe
    {
      public RectTransform rectTransform;
      public float delay;
      public bool done;
      public Vector3 defaultPos;
    }

    [Header("UI")]
    public RectTransform canvas;
    public RectTransform stripePanel;
    public Stripe[] stripes = new Stripe[0];

    public AnimationCurve stripeTranslationEase;

    /// <summary>
    /// Handle of the running stripe routine, or null when none; each stripe routine sets it to null
    /// when it ends.
    /// </summary>
    private Routine stripeTween;
    private Routine chikicaRoutine;

    public AnimationCurve headlineEase;
    public Image medal;
    public Image gameName;

    /// <summary>
    /// Colors read in Init; the routines replace only their alpha, so the editor tint is kept.
    /// </summary>
    private Color defaultMedalColor;
    private Color defaultGameNameColor;

    [Header("3D")]
    public Transform runningChikica;
    public AnimationCurve chikicaTranslateEase;
    private Vector3 chikicaDefaultPos;
    public ParticleSystem pixelFire;

    /// <summary>
    /// One-shot callbacks set by Transition; each is cleared right after it is invoked, so it fires
    /// at most once. TransitionIn and TransitionOut do not set them, but they still invoke any that
    /// are pending.
    /// </summary>
    private VoidDelegate onScreenStart;
    private VoidDelegate onScreenMid;
    private VoidDelegate onScreenEnd;

    private void Awake()
    {
      if (core == null)
      {
        core = this;
      }
      else
      {
        Destroy(gameObject);
      }
    }

    // Use this for initialization
    void Start()
    {
      Init();
    }

    // Update is called once per frame
    void Update()
    {
      // Keyboard shortcuts: Q runs a full transition, W covers, E uncovers keeping the last angle,
      // and R uncovers with a new angle.
      if (Input.GetKeyDown(KeyCode.Q))
      {
        Transition();
      }

      if (Input.GetKeyDown(KeyCode.W))
      {
        TransitionIn();
      }

      if (Input.GetKeyDown(KeyCode.E))
      {
        TransitionOut();
      }

      if (Input.GetKeyDown(KeyCode.R))
      {
        TransitionOut(true);
      }
    }

    /// <summary>
    /// Flushes both routines and drops their handles, so the next transition starts new ones; Hide
    /// does the same but deactivates the screen.
    /// </summary>
    public void Show()
    {
      screen.gameObject.SetActive(true);

      if (stripeTween != null)
      {
        RoutineManager.Core.flushRoutine(stripeTween);
      }

      if (chikicaRoutine != null)
      {
        RoutineManager.Core.flushRoutine(chikicaRoutine);
      }

      chikicaRoutine = null;
      stripeTween = null;
    }

    public void Hide()
    {
      screen.gameObject.SetActive(false);

      if (stripeTween != null)
      {
        RoutineManager.Core.flushRoutine(stripeTween);
      }

      if (chikicaRoutine != null)
      {
        RoutineManager.Core.flushRoutine(chikicaRoutine);
      }

      chikicaRoutine = null;
      stripeTween = null;
    }

    public void TransitionIn()
    {
      StripeInTween(2.5f);
    }
    public void TransitionOut(bool reset = false)
    {
      StripeOutTween(2.5f, reset);
    }

    /// <summary>
    /// These callbacks replace any that an earlier call set and that have not fired yet; pass null
    /// to skip one.
    /// </summary>
    public void Transition(VoidDelegate onStart = null, VoidDelegate onMid = null, VoidDelegate onEnd = null, bool clearEventManager = false)
    {
      onScreenStart = onStart;
      onScreenMid = onMid;
      onScreenEnd = onEnd;

      StripeTween(2.5f);
    }

    public void UnsubscribeOnStart()
    {
      onScreenStart = null;
    }

    public void UnsubscribeOnMid()
    {
      onScreenMid = null;
    }

    public void UnsubscribeOnEnd()
    {
      onScreenEnd = null;
    }

    /// <summary>
    /// While chikicaRoutine is set, the call goes to replayRoutine, and the new duration and x are
    /// not passed on.
    /// </summary>
    private void ChikicaTween(float duration, float x = 0.0f)
    {
      if (chikicaRoutine != null)
      {
        RoutineManager.Core.replayRoutine(ref chikicaRoutine);
      }
      else
      {
        chikicaRoutine = RoutineManager.Core.startRoutine(ChikicaTweenRoutine(duration, x));
      }
    }

    /// <summary>
    /// Moves the runner 9 units along its own tilted right axis, from 4.5 left of its rest position
    /// to 4.5 right, following chikicaTranslateEase. x is the fraction already elapsed at start:
    /// with duration 2.5 and x 0.3 the counter starts at 0.75, so the first frame reads the curve
    /// at 0.3.
    /// </summary>
    private IEnumerable ChikicaTweenRoutine(float duration, float x = 0.0f)
    {
      runningChikica.localPosition = chikicaDefaultPos;
      // The rotation is set before runningChikica.right is read below, so the offsets follow the
      // new tilt.
      runningChikica.localRotation = Quaternion.Euler(Vector3.forward * screenAngle);

      Vector3 chikicaStartPos = chikicaDefaultPos - runningChikica.right * 4.5f;
      Vector3 chikicaDeltaPos = runningChikica.right * 9.0f;

      float counter = duration * x;

      while (counter <= duration)
      {
        float t = counter / duration;
        runningChikica.localPosition = chikicaStartPos + chikicaDeltaPos * chikicaTranslateEase.Evaluate(t);

        yield return null;

        counter += Time.deltaTime;
      }
      // The run is over, so the next ChikicaTween starts a fresh one with its own duration and x.
      chikicaRoutine = null;
    }

    /// <summary>
    /// Order: the start event, then the pending start callback, then any running stripe routine is
    /// destroyed, so only the new routine drives the stripes.
    /// </summary>
    private void StripeTween(float duration, float t = 0.0f, float x = 1.0f)
    {
      EventManager.Events.transitionScreenStart.Invoke();

      if (onScreenStart != null)
      {
        onScreenStart();
        onScreenStart = null;
      }

      if (stripeTween != null)
      {
        RoutineManager.Core.destroyRoutine(stripeTween);
      }

      stripeTween = RoutineManager.Core.startRoutineAsap(StripeTweenRoutine(duration, t, x));
    }
    /// <summary>
    /// Full transition: t and x are the fractions of duration at which the counter starts and
    /// stops; the defaults 0 and 1 run the whole transition and then hide the screen.
    /// </summary>
    private IEnumerable StripeTweenRoutine(float duration, float t = 0.0f, float x = 1.0f)
    {
      screen.gameObject.SetActive(true);
      screenAngle = Random.Range(-30.0f, 30.0f);
      ChikicaTween(duration);
      stripePanel.localRotation = Quaternion.Euler(Vector3.forward * screenAngle);

      int length = stripes.Length;
      // Delays spread outward from a random stripe, alternating right then left, each 0.07 s after
      // the previous; e.g. 5 stripes with seed 2 give 2:0, 3:0.07, 1:0.14, 4:0.21, 0:0.28. The seed
      // stripe itself starts at once.
      int rndSeed = Random.Range(0, length);
      stripes[rndSeed].delay = 0.0f;

      float delay = 0.0f;
      for (int k = 0, left = rndSeed, right = rndSeed; k < length; ++k)
      {
        if (left < 0 && right > right)
        {
          break;
        }

        right += 1;
        if (right < length)
        {
          delay += 0.07f;
          stripes[right].delay = delay;
        }

        left -= 1;
        if (left >= 0)
        {
          delay += 0.07f;
          stripes[left].delay = delay;
        }
      }

      // Each stripe starts 1500 units left of its rest position and travels 3000 to the right, so
      // it sits at rest where the ease curve reads 0.5 and ends 1500 to the right.
      Vector3[] startPos = new Vector3[length];
      Vector3 deltaPos = Vector3.right * 3000.0f;

      for (int k = 0; k < length; ++k)
      {
        stripes[k].rectTransform.localPosition = stripes[k].defaultPos - Vector3.right * 1500.0f;

        stripes[k].done = false;

        startPos[k] = stripes[k].rectTransform.localPosition;
      }

      float a = 0.0f;
      Color medalDeltaCol = defaultMedalColor;
      Color headlineDeltaCol = defaultGameNameColor;

      // A non-looping burst, stopped and cleared first so each transition restarts it from empty.
      pixelFire.loop = false;
      pixelFire.Stop();
      pixelFire.Clear();
      pixelFire.Play();

      bool calledFullShowed = false;

      float fullShowedTime = duration * 0.5f;
      float counter = duration * t;
      while (counter <= duration * x)
      {
        for (int k = 0; k < length; ++k)
        {
          if (stripes[k].done)
          {
            continue;
          }

          if (counter >= stripes[k].delay)
          {
            // The ease input runs from 0 to 1 over the two seconds after the stripe's delay; e.g.
            // with delay 0.14, at counter 1.14 the curve is read at 0.5.
            stripes[k].rectTransform.localPosition = startPos[k] + deltaPos * stripeTranslationEase.Evaluate((counter - stripes[k].delay) / 2.0f);
          }

          if (counter >= 2.0f + stripes[k].delay)
          {
            stripes[k].done = true;
          }
        }

        // The headline alpha follows headlineEase over the whole duration, independent of the
        // stripe delays.
        t = counter / duration;

        a = headlineEase.Evaluate(t);
        medalDeltaCol.a = a;
        medal.color = medalDeltaCol;

        headlineDeltaCol.a = a;
        gameName.color = headlineDeltaCol;

        // Fires once, on the first frame whose counter reaches half the duration (1.25 s for the
        // 2.5 s used here); the callback is cleared before the event is raised.
        if (!calledFullShowed && counter >= fullShowedTime)
        {
          calledFullShowed = true;

          if (onScreenMid != null)
          {
            onScreenMid();
            onScreenMid = null;
          }

          EventManager.Events.transitionScreenMid.Invoke();
        }

        yield return null;

        counter += Time.deltaTime;
      }

      // Only a run that reaches its end (x at least 1) hides the screen; a partial run leaves it
      // showing.
      if (x >= 1.0f)
      {
        screen.gameObject.SetActive(false);
      }

      if (onScreenEnd != null)
      {
        onScreenEnd();
        onScreenEnd = null;
      }

      EventManager.Events.transitionScreenEnd.Invoke();

      stripeTween = null;
    }

    private void StripeInTween(float duration)
    {
      EventManager.Events.transitionScreenStart.Invoke();

      if (onScreenStart != null)
      {
        onScreenStart();
        onScreenStart = null;
      }
      
      if (stripeTween != null)
      {
        RoutineManager.Core.destroyRoutine(stripeTween);
      }

      stripeTween = RoutineManager.Core.startRoutineAsap(StripeTweenInRoutine(duration));
    }
    /// <summary>
    /// Covering half: same setup as StripeTweenRoutine, but the particles loop, the stripes and
    /// headline stop updating after half the duration, and the screen stays active at the end so
    /// TransitionOut can take over.
    /// </summary>
    private IEnumerable StripeTweenInRoutine(float duration)
    {
      screen.gameObject.SetActive(true);
      screenAngle = Random.Range(-30.0f, 30.0f);
      ChikicaTween(duration);
      stripePanel.localRotation = Quaternion.Euler(Vector3.forward * screenAngle);

      int length = stripes.Length;
      int rndSeed = Random.Range(0, length);
      stripes[rndSeed].delay = 0.0f;

      float delay = 0.0f;
      for (int k = 0, left = rndSeed, right = rndSeed; k < length; ++k)
      {
        if (left < 0 && right > right)
        {
          break;
        }

        right += 1;
        if (right < length)
        {
          delay += 0.07f;
          stripes[right].delay = delay;
        }

        left -= 1;
        if (left >= 0)
        {
          delay += 0.07f;
          stripes[left].delay = delay;
        }
      }

      Vector3[] startPos = new Vector3[length];
      Vector3 deltaPos = Vector3.right * 3000.0f;

      for (int k = 0; k < length; ++k)
      {
        stripes[k].rectTransform.localPosition = stripes[k].defaultPos - Vector3.right * 1500.0f;

        stripes[k].done = false;

        startPos[k] = stripes[k].rectTransform.localPosition;
      }

      float a = 0.0f;
      Color medalDeltaCol = defaultMedalColor;
      Color headlineDeltaCol = defaultGameNameColor;

      pixelFire.loop = true;
      pixelFire.Stop();
      pixelFire.Clear();
      pixelFire.Play();

      bool calledFullShowed = false;

      float halfDur = duration * 0.5f;
      float counter = 0.0f;
      while (counter <= duration)
      {
        float t = counter / duration;

        // After halfDur the stripes hold their positions, so with 2.5 s the second 1.25 s only
        // waits and fires mid.
        if (counter <= halfDur)
        {
          for (int k = 0; k < length; ++k)
          {
            if (stripes[k].done)
            {
              continue;
            }

            if (counter >= stripes[k].delay)
            {
              stripes[k].rectTransform.localPosition = startPos[k] + deltaPos * stripeTranslationEase.Evaluate((counter - stripes[k].delay) / 2.0f);
            }

            if (counter >= 2.0f + stripes[k].delay)
            {
              stripes[k].done = true;
            }
          }

          a = headlineEase.Evaluate(t);
          medalDeltaCol.a = a;
          medal.color = medalDeltaCol;

          headlineDeltaCol.a = a;
          gameName.color = headlineDeltaCol;
        }

        if (!calledFullShowed && counter >= halfDur)
        {
          calledFullShowed = true;

          if (onScreenMid != null)
          {
            onScreenMid();
            onScreenMid = null;
          }

          EventManager.Events.transitionScreenMid.Invoke();
        }

        yield return null;

        counter += Time.deltaTime;
      }

      if (onScreenEnd != null)
      {
        onScreenEnd();
        onScreenEnd = null;
      }

      EventManager.Events.transitionScreenEnd.Invoke();

      stripeTween = null;
    }
    private void StripeOutTween(float duration, bool reset)
    {
      EventManager.Events.transitionScreenStart.Invoke();

      if (onScreenStart != null)
      {
        onScreenStart();
        onScreenStart = null;
      }

      if (stripeTween != null)
      {
        RoutineManager.Core.destroyRoutine(stripeTween);
      }

      stripeTween = RoutineManager.Core.startRoutineAsap(StripeTweenOutRoutine(duration, reset));
    }
    /// <summary>
    /// Uncovering half: the counter starts at halfDur, so the stripes jump to where the curve
    /// stands 1.25 s in (e.g. delay 0 reads it at 0.625). Mid fires on the first frame, and the
    /// screen is deactivated at the end.
    /// </summary>
    private IEnumerable StripeTweenOutRoutine(float duration, bool reset)
    {
      screen.gameObject.SetActive(true);
      // Without reset, the angle from the previous transition is kept, so the stripes leave along
      // the same slant they arrived on.
      if (reset)
      {
        screenAngle = Random.Range(-30.0f, 30.0f);
      }
      // The runner uses a fixed 2.5 s rather than duration, and starts 30% along its path.
      ChikicaTween(2.5f, 0.3f);
      stripePanel.localRotation = Quaternion.Euler(Vector3.forward * screenAngle);

      int length = stripes.Length;
      int rndSeed = Random.Range(0, length);
      stripes[rndSeed].delay = 0.0f;

      float delay = 0.0f;
      for (int k = 0, left = rndSeed, right = rndSeed; k < length; ++k)
      {
        if (left < 0 && right > right)
        {
          break;
        }

        right += 1;
        if (right < length)
        {
          delay += 0.07f;
          stripes[right].delay = delay;
        }

        left -= 1;
        if (left >= 0)
        {
          delay += 0.07f;
          stripes[left].delay = delay;
        }
      }

      Vector3[] startPos = new Vector3[length];
      Vector3 deltaPos = Vector3.right * 3000.0f;

      for (int k = 0; k < length; ++k)
      {
        stripes[k].rectTransform.localPosition = stripes[k].defaultPos - Vector3.right * 1500.0f;

        stripes[k].done = false;

        startPos[k] = stripes[k].rectTransform.localPosition;
      }

      float a = 0.0f;
      Color medalDeltaCol = defaultMedalColor;
      Color headlineDeltaCol = defaultGameNameColor;

      pixelFire.loop = false;
      pixelFire.Stop();
      if (!pixelFire.isPlaying)
      {
        pixelFire.Clear();
        pixelFire.Play();
      }

      bool calledFullShowed = false;

      float halfDur = duration * 0.5f;
      float counter = halfDur;
      while (counter <= duration)
      {
        float t = counter / duration;

        for (int k = 0; k < length; ++k)
        {
          if (stripes[k].done)
          {
            continue;
          }

          if (counter >= stripes[k].delay)
          {
            stripes[k].rectTransform.localPosition = startPos[k] + deltaPos * stripeTranslationEase.Evaluate((counter - stripes[k].delay) / 2.0f);
          }

          if (counter >= 2.0f + stripes[k].delay)
          {
            stripes[k].done = true;
          }
        }

        a = headlineEase.Evaluate(t);
        medalDeltaCol.a = a;
        medal.color = medalDeltaCol;

        headlineDeltaCol.a = a;
        gameName.color = headlineDeltaCol;

        if (!calledFullShowed && counter >= halfDur)
        {
          calledFullShowed = true;

          if (onScreenMid != null)
          {
            onScreenMid();
            onScreenMid = null;
          }

          EventManager.Events.transitionScreenMid.Invoke();
        }

        yield return null;

        counter += Time.deltaTime;
      }

      screen.gameObject.SetActive(false);

      if (onScreenEnd != null)
      {
        onScreenEnd();
        onScreenEnd = null;
      }

      EventManager.Events.transitionScreenEnd.Invoke();

      stripeTween = null;
    }

    /// <summary>
    /// Must run before any transition: the routines reset the stripes, the runner and the headline
    /// colors from the values captured here.
    /// </summary>
    private void Init()
    {
      defaultMedalColor = medal.color;

      defaultGameNameColor = gameName.color;

      chikicaDefaultPos = runningChikica.localPosition;

      for (int k = 0; k < stripes.Length; ++k)
      {
        stripes[k].defaultPos = stripes[k].rectTransform.localPosition;
      }
    }
  }
}
